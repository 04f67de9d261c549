using System;
using Battlepaths;
using Battlepaths.Creatures;

namespace Battlepaths.Objects {
    /// <summary>
    /// A sign that displays its caption when interacted with.
    /// </summary>
    public class Sign : ObjectBase {

        /// <summary>
        /// Creates a new sign on a specified flag and location.
        /// </summary>
        /// <param name="flag">The flag of the sign.</param>
        /// <param name="playfield">The playfield of the sign.</param>
        /// <param name="position">The position of the sign (on the playfield).</param>
        public Sign(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position) {
            Type = ObjectType.Torch;
            Animation = new Battlepaths.Util.Animatable(0, 0, 1, 69, objectSpriteSheet, false, true);
        }

        /// <summary>
        /// The interaction method displays the sign caption in an ingame dialog.
        /// </summary>
        /// <param name="c">The creature interacting with the sign.</param>
        public override void Interact(Creature c) {
            base.Interact(c);
            // The caption is queued only while isPoked_ is false once base.Interact has run.
            if (!isPoked_) {
                string caption = string.Empty;
                try {
                    // Any exception from the lookup, such as a missing caption for this flag,
                    // falls back to an error text that names the flag.
                    caption = Playfield.Map.SignCaptions[Flag];
                }
                catch {
                    caption = "%%%ERROR%%%: No caption defined for sign #" + Flag.ToString();
                }
                // The caption is shown wrapped in double quotes.
                GameState.QueueGameMessage("\"" + caption + "\"");
            }
        }

    }
}
