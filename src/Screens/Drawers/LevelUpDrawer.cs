/*
 * Shows the level-up dialog in which the player raises one of five base attributes, taking
 * keyboard, gamepad and mouse input through event handlers attached in the constructor. selected_
 * holds the highlighted row, from 1 (Strength) to 5 (Willpower). Navigation, mouse hover,
 * highlight color, hint text and the final choice all read or write it. Confirming calls the
 * player's LevelUp with the matching attribute unless that attribute is already 20. Quit then
 * detaches every handler, clears PlayerBusy and reports to the parent through ComponentFinished.
 * Load must run before Draw, because drawing needs the textures, fonts and centered origin that
 * Load sets up.
 */
using BpEngine;
using Battlepaths.Creatures;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Battlepaths.Screens.Drawers
{
    public class LevelUpDrawer : Component
    {
        /// <summary>
        /// Row step for Navigate: Up moves selected_ toward 1 and Down moves it toward 5.
        /// </summary>
        enum Direction
        {
            Up = 0,
            Down = 1,
        }                     

        /// <summary>
        /// Center x and top y of the selectable rows, in the coordinates of the Resolution
        /// transform. GetMouseSelectedAttribute measures the unprojected cursor against these same
        /// constants, so moving the rows here also moves their hit areas.
        /// </summary>
        const int attributesLeft_ = 420;
        const int attributesTop_ = 340;
        const int attributesSpacing_ = 20;
        /// <summary>
        /// Highlighted row, from 1 to 5 in the order Strength, Endurance, Dexterity, Speed,
        /// Willpower; it starts on Strength.
        /// </summary>
        int selected_ = 1;

        Texture2D background_;
        SpriteFont boldFont;
        SpriteFont font;
        SpriteFont bigfont;
        SpriteFont hugefont;

        Player player_;

        Vector2 screenTopLeft_;

        /// <summary>
        /// Set by the first gamepad hold event, so that later hold events measure elapsed time
        /// against startHoldKeyTime_.
        /// </summary>
        bool keyHoldClocking_ = false;
        TimeSpan startHoldKeyTime_;

        public LevelUpDrawer( Player p )
        {
            this.player_ = p;

            // These handlers are detached again in Quit; any subscription added here must also be
            // removed there, or it keeps firing after the drawer is gone.
            GameState.Keyboard.KeyPressed+= KeyPressDetected;
            GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
            GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
            // The player stays marked busy until Quit clears the flag.
            PlayerState.PlayerBusy = true;
        }

        protected override void Load()
        {
            base.Load();
            background_= Parent.Engine.Content.Load<Texture2D>(Pathes.Screens + "LevelUpBox");
            boldFont = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts + "BoldFontNormal");
            font = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts +  "FontLarge");
            bigfont = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts +"BoldFontLarge");
            hugefont = Parent.Engine.Content.Load<SpriteFont>(Pathes.Fonts +"BoldFontXL");

            
            // Integer division centers the box; for example, a 1280-wide viewport and a 600-wide
            // texture put the left edge at (1280 - 600) / 2 = 340.
            screenTopLeft_ = new Vector2(
                (Constants.ViewportWidth - background_.Width) / 2,
                (Constants.ViewportHeight - background_.Height) / 2);
        }

        public override void Draw()
        {
            // Drawing through the Resolution matrix uses the same virtual coordinates that
            // GetMouseSelectedAttribute unprojects the cursor into. The background is drawn first
            // so the text lands on top of it.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
            DrawBackground();
            DrawAttributeSelection();
            DrawHint(selected_);
            SpriteBatch.End();
        }

        private void DrawAttributeSelection()
        {
            // Rows fall at y 340, 360, 380, 400 and 420, each centered on x 420; GetColor paints
            // the row that matches selected_ gold.
            int currentY = attributesTop_;
            DrawCenteredText(bigfont, "Strength", attributesLeft_, currentY, GetColor(1));
            currentY += attributesSpacing_;
            DrawCenteredText(bigfont, "Endurance", attributesLeft_, currentY, GetColor(2));
            currentY += attributesSpacing_;
            DrawCenteredText(bigfont, "Dexterity", attributesLeft_, currentY, GetColor(3));
            currentY += attributesSpacing_;
            DrawCenteredText(bigfont, "Speed", attributesLeft_, currentY, GetColor(4));
            currentY += attributesSpacing_;
            DrawCenteredText(bigfont, "Willpower", attributesLeft_, currentY, GetColor(5));
            currentY += attributesSpacing_;
        }

        private void DrawBackground()
        {
            SpriteBatch.Draw(background_, new Rectangle((int)screenTopLeft_.X, (int)screenTopLeft_.Y, background_.Width, background_.Height), Color.White);
            DrawCenteredText(font, "Increase which Attribute?", 420, 300, Color.Lavender, true);
            DrawCenteredText(hugefont, "Level UP!", 520, 250, Color.Khaki);

            
            // Right-hand panel: labels at x 595 and the player's current base values at x 695, one
            // row every 20 pixels from y 330, in the same order as the selectable rows.
            SpriteBatch.DrawString(bigfont, "Current Stats", new Vector2(595, 298), Color.White);
            SpriteBatch.DrawString(font, "Strength", new Vector2(595, 330), Color.White);
            SpriteBatch.DrawString(font, "Endurance", new Vector2(595, 350), Color.White);
            SpriteBatch.DrawString(font, "Dexterity", new Vector2(595, 370), Color.White);
            SpriteBatch.DrawString(font, "Speed", new Vector2(595, 390), Color.White);
            SpriteBatch.DrawString(font, "Willpower", new Vector2(595, 410), Color.White);

            DrawCenteredText(font, Convert.ToString(player_.BaseAttributes.Strength), 695, 330, Color.White, true);
            DrawCenteredText(font, Convert.ToString(player_.BaseAttributes.Endurance), 695, 350, Color.White, true);
            DrawCenteredText(font, Convert.ToString(player_.BaseAttributes.Dexterity), 695, 370, Color.White, true);
            DrawCenteredText(font,Convert.ToString(player_.BaseAttributes.Speed), 695, 390, Color.White, true);
            DrawCenteredText(font, Convert.ToString(player_.BaseAttributes.Willpower), 695, 410, Color.White, true);
        }

        private void DrawHint(int index)
        {
            string text = "";

            // Uses the same 1 to 5 numbering as selected_; any other index leaves the text empty.
            switch (index)
            {
                case 1:
                    text = "Strength increases physical damage";
                    break;
                case 2:
                    text = "Endurance increases Hitpoints";
                    break;
                case 3:
                    text = "Dexterity increases Attack Rating and Armor Class";
                    break;
                case 4:
                    text = "Speed reduces Movement Cost";
                    break;
                case 5:
                    text = "Willpower reduces regeneration time of specials";
                    break;
            }
            DrawCenteredText(boldFont, text, 520, 463, Color.Khaki);
        }

        private Color GetColor(int index)
        {
            if (index == selected_)
                return Color.Gold;
            return Color.Lavender;
        }

        /// <summary>
        /// Returns the row under the cursor (1 to 5), or 0 when the cursor is not over the row
        /// column.
        /// </summary>
        int GetMouseSelectedAttribute()
        {
            MouseState mouseState = Mouse.GetState();
            Vector2 projectedPosition = Resolution.Unproject(new Vector2(mouseState.X, Mouse.GetState().Y));
            // The +10 makes each 20-pixel band start 10 pixels above its row's y, and the +50
            // accepts the cursor up to 50 pixels to either side of the row center at x 420.
            int topOffSet = (int)projectedPosition.Y - attributesTop_ + 10;
            int leftOffSet = (int)projectedPosition.X - attributesLeft_ + 50;

            // Only x from 371 to 469 counts. Example: y 365 gives 365 - 340 + 10 = 35, and 35 / 20
            // + 1 = 2, which is Endurance.
            if (leftOffSet > 0 && leftOffSet < 100)
            {
                int heightOffSetInTiles = topOffSet / attributesSpacing_ + 1;
                // Values outside 1 to 5 return 0, which callers treat as no row; for example, y
                // 430 gives 100 / 20 + 1 = 6.
                if (heightOffSetInTiles < 1 || heightOffSetInTiles > 5)
                    return 0;
                return heightOffSetInTiles;
            }
            return 0;
        }
        
        /// <summary>
        /// Moves one row and stops at the ends, so Up on Strength or Down on Willpower leaves
        /// selected_ unchanged.
        /// </summary>
        private void Navigate(Direction direction)
        {
            if (direction == Direction.Down)
            {
                if (selected_ + 1 <= 5)
                {
                    selected_++;
                }
            }
            else if (direction == Direction.Up)
            {
                if (selected_ - 1 > 0)
                {
                    selected_--;
                }
            }
        }


        private void PlayerSelectedAttribute()
        {
            // The choice is ignored while the inventory, menu or help screen is open.
            if (PlayerState.PlayerInInventory || PlayerState.PlayerInMenu || PlayerState.PlayerInHelpScreen) return;

            bool selected = false;
            AttributeIncrease increase = AttributeIncrease.None;
            // An attribute is raised only while it is below 20. At 20 a "Maximum reached" message
            // is queued, selected stays false, and the dialog stays open for another pick.
            switch (selected_)
            {
                case 1:
                    if (player_.BaseAttributes.Strength < 20)
                    {
                        increase = AttributeIncrease.Strength;
                        selected = true;
                    }
                    else
                        GameState.QueueGameMessage("Maximum reached");

                    break;
                case 2:
                    if (player_.BaseAttributes.Endurance < 20)
                    {
                        increase = AttributeIncrease.Endurance;
                        selected = true;
                    }
                    else
                        GameState.QueueGameMessage("Maximum reached");

                    break;
                case 3:
                    if (player_.BaseAttributes.Dexterity < 20)
                    {
                        increase = AttributeIncrease.Dexterity;
                        selected = true;
                    }
                    else
                        GameState.QueueGameMessage("Maximum reached");

                    break;
                case 4:
                    if (player_.BaseAttributes.Speed < 20)
                    {
                        increase = AttributeIncrease.Speed;
                        selected = true;
                    }
                    else
                        GameState.QueueGameMessage("Maximum reached");

                    break;
                case 5:
                    if (player_.BaseAttributes.Willpower < 20)
                    {
                        increase = AttributeIncrease.Willpower;
                        selected = true;
                    }
                    else
                        GameState.QueueGameMessage("Maximum reached");

                    break;
            }
            if (selected)
            {
                // LevelUp runs before Quit, so the player already has the increase by the time the
                // parent's ComponentFinished runs.
                player_.LevelUp(increase);
                PlayerState.PlayerBusy = false;
                Quit();
            }
        }

        /// <summary>
        /// Detaches the four handlers that the constructor attached before telling the parent,
        /// which decides what comes next.
        /// </summary>
        private void Quit()
        {
            PlayerState.PlayerBusy = false;
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
            GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
            GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;

            Parent.ComponentFinished(this);
        }

        public override void Update()
        {
            base.Update();

            // Hover changes the highlight only when the mouse has actually moved, so a still
            // cursor does not undo keyboard or gamepad navigation every frame. A cursor off the
            // rows (index 0) leaves the highlight alone.
            if (GameState.Mouse.Delta != Vector2.Zero)
            {
                int index = GetMouseSelectedAttribute();
                if (index != 0)
                    selected_ = index;
            }
        }

        /// <summary>
        /// The first held event only starts the clock. Later ones move one row once more than 200
        /// ms have passed.
        /// </summary>
        private void CheckCommandTiming(Direction direction)
        {
            if (keyHoldClocking_)
            {
                TimeSpan keyHoldTime = Parent.Engine.GameTime.TotalGameTime - startHoldKeyTime_;
                if (keyHoldTime.TotalMilliseconds > Constants.KeyRepeatInterval)
                {
                    Navigate(direction);
                    // Restarting the clock after each move makes a held direction step once per
                    // Constants.KeyRepeatInterval rather than on every hold event.
                    startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
                }
            }
            else
            {
                startHoldKeyTime_ = Parent.Engine.GameTime.TotalGameTime;
                keyHoldClocking_ = true;
            }
            
        }

        #region Event Handler

        /// <summary>
        /// A hold counts as Up or Down when the D-pad is pressed or the left stick is pushed past
        /// Constants.ThumbstickThreshold; positive stick Y means up. Up is tested first, so it wins
        /// if both read true.
        /// </summary>
        public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Up);
            }
            else if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Down);
            }
        }

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // A confirms the highlighted attribute.
            if (e.State.IsButtonDown(Buttons.A))
            {
                PlayerSelectedAttribute();
            }
        }

        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {

            // Arrow keys or W/S move one row per press, with no repeat timing, and Enter confirms.
            // The else-if chain carries out at most one action per event.
            if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
            {
                Navigate(Direction.Up);
            }

            else if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
            {
                Navigate(Direction.Down);
            }

            else if (e.State.IsKeyDown(Keys.Enter))
            {
                PlayerSelectedAttribute();
            }
        }

        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            MouseState mouseState = Mouse.GetState();

            // Reads the current mouse state directly and treats the right button as the primary
            // one when GameState.SwappedMouseButtons is set.
            if ((!GameState.SwappedMouseButtons && mouseState.LeftButton == ButtonState.Pressed)
                || (GameState.SwappedMouseButtons && mouseState.RightButton == ButtonState.Pressed))
            {
                // A click on a row selects and confirms it in one step; clicks elsewhere do
                // nothing.
                int index = GetMouseSelectedAttribute();
                if (index != 0)
                {
                    selected_ = index;
                    PlayerSelectedAttribute();
                }
            }
        }



        #endregion
    }
}
