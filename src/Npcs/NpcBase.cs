/*
 * Base for non-player characters. It loads its sprite from the NPC sheet and turns to face a
 * player who calls NotifyNeighborhood nearby. It also flags repeated interactions within the same
 * game second as pokes.
 */
using Battlepaths.Creatures;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using Battlepaths.Util;

namespace Battlepaths.Npcs
{
    public class NpcBase : CreatureBase
    {
        #region Fields
        protected const string npcSpriteSheet = @"Spritesheets/npcs";

        protected bool isPoked_;
        protected TimeSpan lastInteractionTimePoint_;

        #endregion
        #region Properties
        public NpcType Type { get; set; }
        #endregion

        #region Constructors
        public NpcBase(Playfield playfield, IntTupel position, int spriteId)
        {
            Playfield = playfield;
            Position = position;
            Animation = new Animatable(0, 0, 1, spriteId, npcSpriteSheet, false);
        }
        #endregion

        #region Methods

        public virtual void Interact(Player p)
        {
            // Check if the last interaction was a fraction of a second before.
            // This restricts it too fast to usage of an object at the same time as players.
            TimeSpan ts = new TimeSpan(GameState.GameTime.TotalGameTime.Hours, GameState.GameTime.TotalGameTime.Minutes, GameState.GameTime.TotalGameTime.Seconds);
            // The time is rebuilt from hours, minutes and seconds only, so milliseconds are
            // dropped. A call at 5.9 s after one at 5.2 s gives delta 0 and sets isPoked_, while
            // one at 6.1 s gives 1 and counts as a new interaction.
            TimeSpan delta = ts - lastInteractionTimePoint_;

            if (delta.TotalSeconds < 1.0)
            {
                isPoked_ = true;
                return;
            }
            else
                lastInteractionTimePoint_ = ts;

            isPoked_ = false;
        }

        public override void ReceiveNotification(CreatureBase c)
        {
            if (c is Player)
            {
                // A negative X difference means the player is to the right, so the NPC faces 1,
                // the same value a right step sets in Move; an equal X keeps the current facing.
                IntTupel delta = Position - c.Position;
                if (delta.X < 0)
                    orientation_ = 1;
                else if (delta.X > 0)
                    orientation_ = -1;
            }
        }
        #endregion
    }
}
