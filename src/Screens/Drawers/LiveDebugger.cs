/*
 * Draws a debug overlay of translucent panels. They show the creature whose turn it is and its
 * target, the player's next action with the active monsters, a line of XP, HP, frames per second
 * and TU, and projectile, blocking-animation and callback-history information. Update stores the
 * creature on turn and Draw reads that stored value, so the panel shows the state as of the last
 * update. Frames are counted in DrawFPS, so the rate shown is of draws, not updates.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Creatures;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// A simple drawer that draws the FPS and debug information to the screen.
    /// </summary>
    public class LiveDebugger : Component
    {
        Texture2D creaturePanel_;
        Texture2D fpsPanel_;
        Texture2D gameStatePanel_;
        SpriteFont smallFont_;
        SpriteFont font_;
        /// <summary>
        /// All panel text positions are offset from this point, the screen's top left.
        /// </summary>
        Vector2 panelTopLeft_ = new Vector2(0, 0);
        Creature creatureOnTurn_;
        /// <summary>
        /// Set once the game clock's seconds component exceeds 3 and never cleared.
        /// </summary>
        bool doSpeedTest_;
        int frameCount_;
        string frameCountString_;
        /// <summary>
        /// Game time in milliseconds at which the last one-second frame window closed.
        /// </summary>
        long frameCountLastTimePoint_;
        /// <summary>
        /// Largest ElapsedGameTime milliseconds value seen since doSpeedTest_ was set.
        /// </summary>
        int maxTimeToUpdate_;

        protected override void Load()
        {
            smallFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/FontNormal");
            font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
            // The panels are dark grey at half alpha, so the game stays visible beneath them.
            creaturePanel_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 270, 720, 
                new Color(.1f, .1f, .1f, 0.5f));
            fpsPanel_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 300, 40,
                 new Color(.1f, .1f, .1f, 0.5f));
            gameStatePanel_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 300, 320,
                 new Color(.1f, .1f, .1f, 0.5f));
        }

        public override void Draw()
        {
            // Immediate mode with alpha blending draws in call order, so each panel, drawn first
            // in its method, stays under its text. The matrix maps these fixed coordinates to the
            // current resolution.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null,
                null, Resolution.GetTransformationMatrix());
            
            DrawCreatureOnTurnInfo();
            DrawActiveCreaturesList();
            DrawFPS();
            DrawGameStateInfo();

            SpriteBatch.End();
        }

        private void DrawActiveCreaturesList()
        {
             int left = (int)panelTopLeft_.X + 10;
             int right = (int)panelTopLeft_.X + 100;
            int pos = (int)panelTopLeft_.Y + 100;

            SpriteBatch.DrawString(smallFont_, "Next Player Turn ", new Vector2(left, pos), Color.Lime);
             // The time point is printed at x right + 40 = 140 on the caption's row.
             SpriteBatch.DrawString(smallFont_, PlayerState.Player.NextActionTimePoint.ToString(), new Vector2(right + 40, pos), Color.Chartreuse);
             pos += 20;
             SpriteBatch.DrawString(smallFont_, PlayerState.Player.NextActionCommand, new Vector2(left, pos), Color.Chartreuse);
             pos += 40;
            SpriteBatch.DrawString(smallFont_, "Active Creatures", new Vector2(left, pos), Color.Lime);
            pos += 20;

            // Draws one 20-pixel row per active monster, starting two rows below the player's next
            // command, as "#id name (next action time point) - HP: hp".
            foreach (Monster m in PlayfieldManager.ActivePlayfield.CreatureManager.ActiveMonsters)
            {
                 string creatureInfo = "#" + m.UniqueIdentifier + " " + m.CreatureName + " (" 
                      + m.NextActionTimePoint + ") - HP: " + m.Attributes.Stats.HP;

                 SpriteBatch.DrawString(smallFont_, creatureInfo, new Vector2(left, pos), Color.Chartreuse);

                 pos += 20;
            }
            
        }

        private void DrawCreatureOnTurnInfo()
        {
             Creature c = creatureOnTurn_;

             // The 270 by 720 panel behind both the creature-on-turn info and the active-monster
             // list.
             SpriteBatch.Draw(creaturePanel_, panelTopLeft_, Color.White);

             int left = (int)panelTopLeft_.X + 10;
             int right = (int)panelTopLeft_.X + 100;
             int pos = (int)panelTopLeft_.Y + 20;
             

            if (c != null)
            {
               SpriteBatch.DrawString(smallFont_, "Creature on Turn", new Vector2(left, pos), Color.Lime);
                pos += 20;
               SpriteBatch.DrawString(smallFont_, c.CreatureName, new Vector2(left, pos), Color.Chartreuse);

                Monster m = c as Monster;

                if (m != null)
                {
                    pos += 20;
                    SpriteBatch.DrawString(smallFont_, "Engaging", new Vector2(left, pos), Color.Chartreuse);

                    if (m.CurrentTarget != null)
                    {
                        // The target's name shares the Engaging row at x 80 (right - 20).
                        SpriteBatch.DrawString(smallFont_, m.CurrentTarget.CreatureName, new Vector2(right - 20, pos), Color.Chartreuse);
                    }
                }
            }
            else
            {
               SpriteBatch.DrawString(smallFont_, "Creature on Turn", new Vector2(left, pos), Color.Lime);
                pos += 20;
               SpriteBatch.DrawString(smallFont_, "Null", new Vector2(left, pos), Color.Chartreuse);
            }
        }

        private void DrawFPS()
        {
            // The FPS panel sits at x 740; its text is drawn at (760, 10).
            SpriteBatch.Draw(fpsPanel_, new Vector2(740, 0), Color.White);
            int totalElapsedMs = Parent.Engine.GameTime.ElapsedGameTime.Milliseconds;
            
            // Seconds is only the seconds component of the total time, so this first holds 4
            // seconds into the game and the flag stays set from then on.
            if (Parent.Engine.GameTime.TotalGameTime.Seconds > 3)
            {
                doSpeedTest_ = true;
            }

            if (totalElapsedMs > maxTimeToUpdate_ && doSpeedTest_)
            {
                maxTimeToUpdate_ = totalElapsedMs;
            }

            frameCount_++;
            // Only hours, minutes, seconds and milliseconds are summed, so days are dropped. For
            // example, 0:01:05.250 gives 65250 ms.
            int totalGameTimeMs = Parent.Engine.GameTime.TotalGameTime.Hours * 3600000
                + Parent.Engine.GameTime.TotalGameTime.Minutes * 60000
                + Parent.Engine.GameTime.TotalGameTime.Seconds * 1000
                + Parent.Engine.GameTime.TotalGameTime.Milliseconds;

            // Once more than 1000 ms pass since the last window closed, the frames counted in that
            // window become the shown rate and the count restarts. Until the first window closes,
            // frameCountString_ is null and the FPS value prints empty.
            if (totalGameTimeMs - frameCountLastTimePoint_ > 1000)
            {
                frameCountLastTimePoint_ = totalGameTimeMs;
                frameCountString_ = frameCount_.ToString();
                frameCount_ = 0;
            }

            string debugInfo = "XP: " + PlayfieldManager.ActivePlayfield.CreatureManager.TotalXP + " - HP: " 
                    + GameState.TotalHP;
            debugInfo +=  " - FPS: " + frameCountString_;
            debugInfo += " - TU: " + Convert.ToString(PlayfieldManager.ActivePlayfield.CreatureManager.CurrentTU);

            SpriteBatch.DrawString(smallFont_,
                   debugInfo, new Vector2(760, 10),
                   Color.Cyan);
        }


        private void DrawGameStateInfo()
        {
             int left = (int)panelTopLeft_.X + 350;
             int right = (int)panelTopLeft_.X + 520;
            int pos = (int)panelTopLeft_.Y + 20;

             // The panel sits at x 330, just left of the text column at x 350.
             SpriteBatch.Draw(gameStatePanel_, new Vector2(330, 0), Color.White);

            SpriteBatch.DrawString(smallFont_, "Flying Projectiles", new Vector2(left, pos), Color.Lime);
             SpriteBatch.DrawString(smallFont_, GameState.FlyingProjectiles.ToString(), new Vector2(right, pos), Color.Chartreuse);
             pos += 20;
            SpriteBatch.DrawString(smallFont_, "Blocking Animations", new Vector2(left, pos), Color.Lime);
             SpriteBatch.DrawString(smallFont_, GameState.BlockingAnimations.Count.ToString(), new Vector2(right, pos), Color.Chartreuse);
             pos += 40;

            SpriteBatch.DrawString(smallFont_, "Callback History", new Vector2(left, pos), Color.Lime);

             // Shows at most the first ten callback history entries, one 20-pixel row each.
             for (int i = 0, maxEntries = Math.Min(10, GameState.CallbackHistory.Count) ; i < maxEntries; i++)
             {
                  pos += 20;
                  SpriteBatch.DrawString(smallFont_, GameState.CallbackHistory[i], new Vector2(left, pos), Color.Chartreuse);
             }
        }

        public override void Update()
        {
            base.Update();
            // Caches the creature on turn for the next Draw.
            creatureOnTurn_ = PlayfieldManager.ActivePlayfield.CreatureManager.CreatureOnTurn;
        }

    }
}
