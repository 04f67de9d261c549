/*
 * Models a creature placed on a playfield tile, with a name, team, sprite animation and a set of
 * short-lived effect animations. Move turns a direction command into a one-tile step and asks the
 * playfield for the target tile. When the creature ends up on that tile, it calls
 * ReceiveNotification on every other creature the creature manager reports inside a square around
 * it. Effect animations are first added to a queue. Update merges that queue into the active list,
 * advances every animation and discards finished ones.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Battlepaths.Items;
using Battlepaths.Util;
using Battlepaths.Specials;

namespace Battlepaths.Creatures
{
    public abstract class CreatureBase : BpEngine.Component
    {
        #region Static fields

        /// <summary>
        /// Half the side of the square searched by NotifyNeighborhood: with 6, a creature at
        /// (10,10) queries from (4,4) to (16,16).
        /// </summary>
        public const int Notification_Radius = 6;

        #endregion

        #region Fields
        protected string name = "Unnamed";
        /// <summary>
        /// Update replaces this with a new list each cycle, so a caller holding the list from
        /// EffectAnimations keeps the old one after the next Update.
        /// </summary>
        List<Animatable> effectAnimations_ = new List<Animatable>();
        /// <summary>
        /// Becomes 1 after a right step and -1 after a left step; up and down steps keep the last
        /// value.
        /// </summary>
        protected int orientation_ = 1;
        /// <summary>
        /// Holds animations from AddEffectAnimation until the next Update moves them into
        /// effectAnimations_, so adding never changes the active list while Update is looping over
        /// it.
        /// </summary>
        List<Animatable> queuedEffectAnimations_ = new List<Animatable>();

        #endregion

        #region Properties
        protected string team;
        /// <summary>
        /// Both setters throw on null or empty, so name and team can't be cleared through the
        /// properties; the fields start as "Unnamed" and null.
        /// </summary>
        public string CreatureName { get { return name; } set { if (string.IsNullOrEmpty(value)) throw new Exception("Creature name most not be null and be greater than 0 character"); name = value; } }
        public string Team { get { return team; } set { if (string.IsNullOrEmpty(value)) throw new Exception("Component name most not be null and be greater than 0 character"); team = value; } }

        public Animatable Animation { get; set; }
        public int CreatureId { get; set; }
        public List<Animatable> EffectAnimations { get { return effectAnimations_; } }
        public CreatureManager Manager { get; set; }
        public int Orientation { get { return orientation_; } }
        public Playfield Playfield { get; set; }
        public IntTupel Position { get; set; }
        public Sizes Size { get; set; }
        public int SpriteId { get; set; }
        /// <summary>
        /// Looks the tile up by Y first, then X; it needs Playfield and Position set and a position
        /// inside the map.
        /// </summary>
        public Tile Tile { get { return Playfield.Map.Tiles[Position.Y][Position.X]; } }
        /// <summary>
        /// Identifier that must be unique in the whole game for each component that has an updating context like creatures, objects, traps.
        /// </summary>
        public int UniqueIdentifier { get; set; }
        #endregion

        #region Constructors
        #endregion

        #region Methods

        /// <summary>
        /// Add an animation to the list of effect animations
        /// _not initially_ (may be send to queue to be included in the next cycle)
        /// </summary>
        /// <param name="a">Animation</param>
        public void AddEffectAnimation(Animatable a)
        {
            queuedEffectAnimations_.Add(a);
        }

        /// <summary>
        /// Returns true only when the step went through; t is the tile the playfield handed back,
        /// or null.
        /// </summary>
        protected virtual bool Move(string direction, out Tile t)
        {
            IntTupel newPosition = new IntTupel(Position.X, Position.Y);

            // Calculate new position.
            switch (direction)
            {
                case "moveUp":
                    newPosition.Y -= 1;
                    break;
                case "moveDown":
                    newPosition.Y += 1;
                    break;
                case "moveLeft":
                    newPosition.X -= 1;
                    orientation_ = -1;
                    break;
                case "moveRight":
                    newPosition.X += 1;
                    orientation_ = 1;
                    break;
                // Any other command string fails without asking the playfield or changing
                // orientation.
                default:
                    t = null;
                    return false;
            }

            // A null tile from the playfield ends the move as failed.
            t = Playfield.RequestTile(this, newPosition);
            if (t == null)
                return false;

            // The move counts only when Position equals the returned tile's position after the
            // request; otherwise false is returned and no one is notified.
            if (Position != t.Position)
                return false;

            NotifyNeighborhood();
            return true;
        }

        public void NotifyNeighborhood()
        {
            // Notify all other creatures within the notification radius.
            int r = Notification_Radius;
            IntTupel upperLeft = new IntTupel(Position.X - r, Position.Y - r);
            IntTupel lowerRight = new IntTupel(Position.X + r, Position.Y + r);
            List<CreatureBase> neighborCreatures = Playfield.CreatureManager.GetCreatures(upperLeft, lowerRight);

            // The queried square covers this creature's own tile, so the check keeps it from
            // notifying itself.
            foreach (CreatureBase c in neighborCreatures)
                if (c != this)
                    c.ReceiveNotification(this);
        }

        /// <summary>
        /// Empty hook; subclasses override it to react to a nearby creature that moved or called
        /// NotifyNeighborhood.
        /// </summary>
        public virtual void ReceiveNotification(CreatureBase c)
        { }

        protected void SetupAnimationSprite()
        {
            // Standard size uses the normal creature sheet and every other size the XL sheet, both
            // indexed by SpriteId.
            if (Size == Sizes.Standard)
                Animation = new Animatable(0, 0, 1, SpriteId, @"Spritesheets/creatures", false);
            else
                Animation = new Animatable(0, 0, 1, SpriteId, @"Spritesheets/creaturesXL", false);
        }

        public override void Update()
        {
            // Total game time in milliseconds, truncated to int, is what each Animatable.Update
            // receives.
            int gameTime = (int)GameState.GameEngine.GameTime.TotalGameTime.TotalMilliseconds;

            // Add new queued animations
            if (queuedEffectAnimations_.Count > 0)
            {
                foreach (Animatable anim in queuedEffectAnimations_)
                    effectAnimations_.Add(anim);

                queuedEffectAnimations_.Clear();
            }

            // Remove animations that have done
            List<Animatable> newAnimationList = new List<Animatable>();
            // Survivors go into a fresh list rather than being removed in place, since removing
            // from effectAnimations_ while enumerating it would throw.
            foreach (Animatable anim in effectAnimations_)
            {
                anim.Update(gameTime);
                if (!anim.Finished)
                    newAnimationList.Add(anim);
            }
            effectAnimations_ = newAnimationList;

            if (Animation != null)
                Animation.Update(gameTime);
        }
        #endregion
    }
}
