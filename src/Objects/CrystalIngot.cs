using Battlepaths.Creatures;
using Battlepaths.Sound;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
    /// <summary>
    /// A block of crystal standing on the map. It rings when a creature bumps into it.
    /// </summary>
    public class CrystalIngot : ObjectBase
    {
        public CrystalIngot(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Animation = new Animatable(0, 0, 1, 70, objectSpriteSheet, false);
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            if (!isPoked_)
                SfxMaster.PlaySound("crystal");
        }
    }
}
