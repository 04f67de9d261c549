/*
 * Shows a translucent panel with battle figures for the player: time units since the battle began,
 * movement cost, the player's next turn, and the last hit and dodge chances. A five-state machine
 * in Update drives the panel's alpha. The panel fades in when a battle is running, stays while it
 * lasts, waits three seconds after it ends in case another begins, then fades out. The static
 * DrawBehaviour, cycled by SwitchBehaviour, can pin the panel visible or keep it hidden. Draw
 * renders only while alpha is above zero.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Battlepaths.Creatures;

namespace Battlepaths.Screens.Drawers
{
    public class BattleInfo : BpEngine.Component
    {
        #region Fields
        /// <summary>
        /// Seconds a fade in or out lasts; also the divisor that turns the remaining fade time into
        /// alpha.
        /// </summary>
        const float fadingTime_ = 0.75F;

        Vector2 panelTopLeft_ = new Vector2(750, 50);
        Texture2D panel_;
        SpriteFont font_;

        Player player_;

        /// <summary>
        /// CurrentTU when the battle began; it is subtracted from the TU values drawn so they count
        /// from zero.
        /// </summary>
        int timeOffset_;
        float alpha_;
        Mode mode_;

        TimeSpan tsAlphaFade_;
        TimeSpan tsCloseInfo_;
        #endregion

        #region Properties
        /// <summary>
        /// Static, so every BattleInfo instance shares the setting.
        /// </summary>
        public static BattleInfoBehaviour DrawBehaviour = BattleInfoBehaviour.AutoShow;

        enum Mode
        {
            Invisible,
            FadingIn,
            Showing,
            Ending,
            FadingOut
        }
        #endregion

        #region Constructors
        public BattleInfo(Player player)
        {
            player_ = player;
        }
        #endregion
        
        #region Methods

        /// <summary>
        /// Cycle between always showing, auto-showing and not showing the battle info.
        /// </summary>
        public void SwitchBehaviour()
        {
            // Switch modes.
            DrawBehaviour = (BattleInfoBehaviour)(((int)DrawBehaviour + 1) % 3);

            // Give game messages for the new behaviour.
            switch (DrawBehaviour)
            {
                // The new value comes from adding one to the enum's integer value modulo 3, so it
                // steps through 0, 1 and 2 and wraps back to 0; each case announces the new
                // setting.
                case BattleInfoBehaviour.ShowAlways:
                   GameState.QueueGameMessage("Battle Info always on");
                    break;

                case BattleInfoBehaviour.AutoShow:
                    GameState.QueueGameMessage("Battle Info switched to auto-show");
                    // Restarting from Invisible lets the next running battle trigger a fresh
                    // fade-in.
                    mode_ = Mode.Invisible;
                    break;

                case BattleInfoBehaviour.DontShow:
                    GameState.QueueGameMessage("Battle Info turned off");
                    mode_ = Mode.Invisible;
                    break;
            }
        }

        protected override void Load()
        {
            font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
            panel_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2, new Color(0.1F, 0.1F, 0.1F, 0.5F));
        }

        public override void Update()
        {
            base.Update();

            // ShowAlways forces Showing on every Update, which overrides any Ending the Showing
            // case set on the previous Update, so alpha stays 1.
            if (DrawBehaviour == BattleInfoBehaviour.ShowAlways)
                mode_ = Mode.Showing;
            else if (DrawBehaviour == BattleInfoBehaviour.DontShow)
            {
                // DontShow zeroes alpha and skips the state machine, so Draw renders nothing.
                alpha_ = 0;
                return;
            }

            switch (mode_)
            {
                case Mode.Invisible:
                    alpha_ = 0;

                    // If there is a battle begin fade-in
                    if (BattleRunning())
                    {
                        tsAlphaFade_ = TimeSpan.FromSeconds(fadingTime_);
                        // Recording the TU here makes the panel's numbers start from zero for this
                        // battle.
                        timeOffset_ = PlayfieldManager.ActivePlayfield.CreatureManager.CurrentTU;
                        mode_ = Mode.FadingIn;
                    }
                    break;
                    

                case Mode.FadingIn:
                    if (tsAlphaFade_ > TimeSpan.Zero)
                    {
                        tsAlphaFade_ -= GameState.GameTime.ElapsedGameTime;
                        // Example: 0.25 s into the fade, 0.5 s remain, giving alpha 1 - 0.5/0.75,
                        // about 0.33; the switch to Showing comes on the first Update after the
                        // timer reaches zero.
                        alpha_ = 1.0F - (float)tsAlphaFade_.TotalSeconds / fadingTime_;
                    }
                    else
                        mode_ = Mode.Showing;
                    break;

                case Mode.Showing:
                    alpha_ = 1;

                    // If battle ends begin soft fade-out
                    if (!BattleRunning())
                    {
                        // Grace period before fading out, so a short gap between battles keeps the
                        // panel up.
                        tsCloseInfo_ = TimeSpan.FromSeconds(3.0);
                        mode_ = Mode.Ending;
                    }
                    break;

                case Mode.Ending:
                    // If there is another battle keep showing the info
                    if (BattleRunning())
                        mode_ = Mode.Showing;

                    // Else close the info
                    else if (tsCloseInfo_ > TimeSpan.Zero)
                        tsCloseInfo_ -= GameState.GameTime.ElapsedGameTime;
                    else
                    {
                        // Battle is really over
                        tsAlphaFade_ = TimeSpan.FromSeconds(fadingTime_);
                        mode_ = Mode.FadingOut;
                    }
                    break;

                case Mode.FadingOut:
                    if (tsAlphaFade_ > TimeSpan.Zero)
                    {
                        tsAlphaFade_ -= GameState.GameTime.ElapsedGameTime;
                        // Mirror of the fade-in: with 0.5 s left, alpha is 0.5/0.75, about 0.67.
                        alpha_ = (float)tsAlphaFade_.TotalSeconds / fadingTime_;
                    }
                    else
                        mode_ = Mode.Invisible;
                    break;

                default:
                    break;
            }
        }

        public override void Draw()
        {
            if (alpha_ > 0)
            {
                SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, null, null, null, null, BpEngine.Resolution.GetTransformationMatrix());
                DrawBattleInfo();
                SpriteBatch.End();
            }
        }

        void DrawBattleInfo()
        {
            Creature creature = PlayfieldManager.ActivePlayfield.CreatureManager.CreatureOnTurn;

            int textXPos = (int)panelTopLeft_.X + 20;
            int valueXPos = (int)panelTopLeft_.X + 200;
            int textValueYPos = (int)panelTopLeft_.Y + 10;

            // The panel is 275 by 125 at panelTopLeft_. Labels start 20 px in and values 200 px
            // in, and each row sits 20 px below the previous one, starting 10 px from the top.
            Rectangle r = new Rectangle((int)panelTopLeft_.X, (int)panelTopLeft_.Y, 275, 125);
            SpriteBatch.Draw(panel_, r, Color.White * alpha_);


            // Inform the player about what's happening in his current battle.
            // E. g. current TU, if player will be soon taking his next turn and whats his chance to hit or dodge.

            int currentTU = PlayfieldManager.ActivePlayfield.CreatureManager.CurrentTU - timeOffset_;
            // Shifted by the same offset as currentTU, so both are counted from the battle's
            // start.
            int playerNextTurn = player_.NextActionTimePoint - timeOffset_;
            // The movement cost is added when the player's turn is now, and it also caps how far
            // ahead the next turn is shown. With MC 10 and currentTU 30, a next turn of 30 shows
            // 40, and one of 60 is capped to 40.
            int moveCost = player_.Attributes.Stats.MC;
            int hitChance = player_.LastHitChance;
            int dodgeChance = player_.LastDodgeChance;

            // If player is currently on turn and did already take his turn.
            if (currentTU == playerNextTurn)
                playerNextTurn += moveCost;

            // Limit player's next turn to the current time unit plus his movement cost.
            playerNextTurn = Math.Min(playerNextTurn, currentTU + moveCost);

            Color textColor = Color.White * alpha_;
            // Cubing alpha makes the black outline fade faster than the text: at alpha 0.5 it is
            // 0.125.
            Color outlineColor = Color.Black * alpha_ * alpha_ * alpha_;
            Color valueColor = Color.Chartreuse * alpha_;

            DrawOutlinedText(font_, "Current Time Unit", new Vector2(textXPos, textValueYPos), textColor, outlineColor);
            DrawOutlinedText(font_, currentTU.ToString(), new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            textValueYPos += 20;
            DrawOutlinedText(font_, "Movement Cost", new Vector2(textXPos, textValueYPos), textColor, outlineColor);
            DrawOutlinedText(font_, moveCost.ToString(), new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            textValueYPos += 20;
            DrawOutlinedText(font_, "Next Player Turn", new Vector2(textXPos, textValueYPos), textColor, outlineColor);
            DrawOutlinedText(font_, playerNextTurn.ToString(), new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            textValueYPos += 20;
            DrawOutlinedText(font_, "Last Chance To Hit", new Vector2(textXPos, textValueYPos), textColor, outlineColor);
            // A chance of 0 is shown as "n/A" rather than "0%".
            if (hitChance == 0)
                DrawOutlinedText(font_, "n/A", new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            else
                DrawOutlinedText(font_, hitChance + "%", new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            textValueYPos += 20;
            DrawOutlinedText(font_, "Last Dodge Chance", new Vector2(textXPos, textValueYPos), textColor, outlineColor);
            if (dodgeChance == 0)
                DrawOutlinedText(font_, "n/A", new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
            else
                DrawOutlinedText(font_, dodgeChance + "%", new Vector2(valueXPos, textValueYPos), valueColor, outlineColor);
        }

        /// <summary>
        /// A battle counts as running only while the creature manager reports active monsters and
        /// the playfield reports a hostile presence.
        /// </summary>
        bool BattleRunning()
        {
            return PlayfieldManager.ActivePlayfield.CreatureManager.ActiveMonsterCount() > 0
                   && PlayfieldManager.ActivePlayfield.CheckHostilePresence();
        }
        #endregion
    }
}
