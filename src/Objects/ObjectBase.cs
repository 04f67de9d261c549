/*
 * Base for map objects, holding the flag, playfield position, blocking state, type and animation.
 * Interact records the creature and marks calls within the same game second as pokes in isPoked_.
 * Update only advances the animation with the total game time in milliseconds. TeleportDestination
 * is an object that leaves its tile passable.
 */
using Battlepaths.Creatures;
using Battlepaths.Items;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Util;
using Battlepaths.Screens.Drawers;
using System;

namespace Battlepaths.Objects
{
    public class ObjectBase : BpEngine.Component
    {
        #region Fields
        protected const string objectSpriteSheet = @"Spritesheets/objects";

        protected Creature interactingCreature_;
        protected bool isPoked_;
        protected TimeSpan lastInteractionTimePoint_;
        protected bool used_;

        #endregion

        #region Properties

        public Animatable Animation { get; set; }
        public int Flag { get; set; }
        public bool IsBlocking { get; set; }
        public Playfield Playfield { get; set; }
        public IntTupel Position { get; set; }
        public ObjectType Type { get; set; }

        #endregion

        #region Constructors & Initialization

        /// <summary>
        /// Objects block their tile by default; subclasses clear IsBlocking after this base
        /// constructor has run.
        /// </summary>
        public ObjectBase(int flag, Playfield playfield, IntTupel position)
        {
            Flag = flag;
            Playfield = playfield;
            Position = position;
            IsBlocking = true;
        }

        #endregion

        #region Methods

        public virtual void Interact(Creature c)
        {
            // Set before the throttle check, so even a poke replaces the stored creature.
            interactingCreature_ = c;

            // Check if the last interaction was a fraction of a second before.
            // This restricts it too fast to usage of an object at the same time as players.
            TimeSpan ts = new TimeSpan(GameState.GameTime.TotalGameTime.Hours, GameState.GameTime.TotalGameTime.Minutes, GameState.GameTime.TotalGameTime.Seconds);
            // Milliseconds are dropped when the time is rebuilt, so two calls inside the same game
            // second give delta 0. Because lastInteractionTimePoint_ starts at zero, a call during
            // the first game second is also treated as a poke.
            TimeSpan delta = ts - lastInteractionTimePoint_;

            if (delta.TotalSeconds < 1)
            {
                isPoked_ = true;
                return;
            }
            else
                lastInteractionTimePoint_ = ts;

            isPoked_ = false;
        }

        public override void Update()
        {
            int gameTime = (int)GameState.GameEngine.GameTime.TotalGameTime.TotalMilliseconds;

            if (Animation != null)
                Animation.Update(gameTime);
        }

        #endregion
    }

    public class TeleportDestination : ObjectBase
    {
        #region Constructors

        // Teleport destinations do not block the tile they are placed on.
        public TeleportDestination(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = ObjectType.TeleportDestination;
            IsBlocking = false;
        }
        #endregion
    }
}
