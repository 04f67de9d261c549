using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
    /// <summary>
    /// A lever that opens the doors of its flag when pulled. Such doors cannot be opened by
    /// bumping into them. A lever can be pulled once.
    /// </summary>
    public class Lever : ObjectBase
    {
        public Lever(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.Lever;
            Animation = new Animatable(0, 0, 1, 7, objectSpriteSheet, false);
        }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            if (!used_)
            {
                // The pulled lever is the next sprite.
                Animation.Change(0, 0, 1, 8, objectSpriteSheet, false);
                used_ = true;

                // Interacting without a creature opens a flagged door.
                foreach (ObjectBase o in Playfield.ObjectManager.FindObjects(ObjectType.Door))
                {
                    Door d = o as Door;

                    if (d != null && d.Flag == Flag)
                        d.Interact(null);
                }
            }
        }
    }
}
