using System;
using System.Linq;
using Battlepaths.Creatures;

namespace Battlepaths.Objects
{
    /// <summary>
    /// This class represents level change objects which are the entrances
    /// and exits of a level (staircases, mapedges).
    /// </summary>
    public class LevelChange : ObjectBase
    {
        public LevelChange(int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            Type = Battlepaths.Objects.ObjectType.LevelChange;
        }

        #region Methods

        #region Operation

        /// <summary>
        /// Starts a level change from the current level to the
        /// level of the level change object.
        /// </summary>
        /// <param name="c">
        /// the creature which produced the interaction
        /// </param>
        public override void Interact(Creature c)          
        {
            base.Interact(c);

            if (c is Player)
            {
                double now = GameState.GameTime.TotalGameTime.TotalMilliseconds;

                if (PlayerState.LastLevelChangeTimePoint + Constants.LevelChangeLocktime < now)
                {
                    GameState.LevelChangeInfo =
                        new LevelChangeInfo(Playfield.Realm.Name, Playfield.MapInfo.MapId, Flag, null, false);
                    PlayerState.LastLevelChangeTimePoint = now;
                }
            }
        }

        #endregion

        #endregion
    }
}
