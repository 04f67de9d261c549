/*
 * Runs the level-up sequence for a player as its own screen. OnPush sets
 * PlayerState.PlayerLevelingUp and plays the level-up sound, and Update measures time from
 * TimePointLive. After 800 ms it plays a nine-frame level-up animation on the player's tile. After
 * 2200 ms it adds a LevelUpDrawer for the attribute choice. When that drawer finishes, a
 * SkillSelector follows if the player's level is in Constants.SkillLearningLevels. Otherwise, or
 * once the selector finishes, Exit removes all components and clears the leveling-up flag.
 */
using System;
using BpEngine;
using Battlepaths.Screens.Drawers;
using Battlepaths.Util;
using Battlepaths.Creatures;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;


namespace Battlepaths.Screens
{
    public class LevelUpScreen : GameScreen
    {
        const int showUpTime_ = 1500; // ms from screen pushed till level up graphic appears
        const int pauseTime_ = 800; // ms from level up graphics appearance till attribute selection display comes up

        LevelUpDrawer levelUpDrawer_;
        SkillSelector skillSelector_;

        Player player_;

        TimeSpan passedTime_;

        /// <summary>
        /// Each flag lets its step happen only once; without them Update would start another
        /// animation or add another drawer every frame.
        /// </summary>
        bool introAnimationFinished_;
        bool introAnimationPlaying_;

        public LevelUpScreen(Player p)
        {
            player_ = p;
        }

        public override void ComponentFinished( Component c )
        {
            RemoveComponent(c);

            if (c == levelUpDrawer_)
            {
                // The drawer has already called LevelUp before reporting, so this test sees the
                // player's level after the increase.
                if (Constants.SkillLearningLevels.Contains( player_.Attributes.Level ) )
                {
                    skillSelector_ = new SkillSelector(player_);
                    AddComponent(skillSelector_);
                }
                else
                    Exit();
            }
            else if (c == skillSelector_)
                Exit();

        }

        public override void Exit()
        {
            base.Exit();
            RemoveAllComponents();
            PlayerState.PlayerLevelingUp = false;
        }


        protected override void Load()
        {
            base.Load();
        }
        public override void OnPush()
        {
            PlayerState.PlayerLevelingUp = true;
            Battlepaths.Sound.SfxMaster.PlaySound("Level-Up");
        }
        public override void Update()
        {
            base.Update();

            passedTime_ = Engine.GameTime.TotalGameTime - TimePointLive;

            if (!introAnimationPlaying_)
            {
                 // The animation starts 800 ms after the screen goes live.
                 if (passedTime_.TotalMilliseconds > pauseTime_)
                 {
                     introAnimationPlaying_ = true;
                    Animation a = new Animation(Pathes.Screens  + "level-up", 
                        new IntTupel(320,320), player_.Tile, null, 
                        0, // first frame
                        900, // duration in ms
                        100, // frame duration in ms
                        9, // frames
                        false, null); // not blocking, no callback
                    GameState.PlayfieldScreen.PlayAnimation(a);
                }
            }

            if (!introAnimationFinished_)
            {
                // At 800 + 1400 = 2200 ms, about 500 ms after the 900 ms animation would end, the
                // attribute dialog appears.
                if (passedTime_.TotalMilliseconds > pauseTime_ + 1400)
                {
                    introAnimationFinished_ = true;
                    levelUpDrawer_ = new LevelUpDrawer(player_);
                    AddComponent(levelUpDrawer_);
                }
            }
        }
    }
}
