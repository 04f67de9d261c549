using Battlepaths.Creatures;
using Battlepaths.Screens;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
    /// <summary>
    /// The storehouse: a player who bumps into it opens the stash screen of its stash type.
    /// </summary>
    public class Stash : ObjectBase
    {
        public Stash(int flag, Playfield playfield, IntTupel position, StashType type)
            : base(flag, playfield, position)
        {
            StashType = type;
            Animation = new Animatable(0, 0, 1, 33, objectSpriteSheet, false);
        }

        public StashType StashType { get; set; }

        public override void Interact(Creature c)
        {
            base.Interact(c);

            Player p = c as Player;

            if (p != null && !isPoked_)
            {
                Tutor.PlayerVisitedStorehouse();

                // The shared stash is opened by the playfield screen once its save device is
                // ready.
                if (StashType == StashType.SharedStash)
                    GameState.InitializeSharedStashTrigger = true;
                else
                    GameState.GameEngine.PushGameScreen(new StashScreen(p, GameState.StashContent, StashType));
            }
        }
    }
}
