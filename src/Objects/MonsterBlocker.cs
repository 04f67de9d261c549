using Battlepaths.Creatures;

namespace Battlepaths.Objects
{
    /// <summary>
    /// An invisible marker of a tile that monsters may not enter. The tile counts as blocked,
    /// so monsters neither step on it nor path through it; a player who walks into it is
    /// moved onto it.
    /// </summary>
    public class MonsterBlocker : ObjectBase
    {
        public MonsterBlocker(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.MonsterBlocker;
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            if (c is Player)
                c.Playfield.BeamToTile(c, new IntTupel(Position.X, Position.Y));
        }
    }
}
