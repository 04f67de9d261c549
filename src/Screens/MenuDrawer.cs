/*
 * Draws a centered menu and turns keyboard, gamepad and mouse input into moves through a
 * GameMenuNavigation. Entries are captions from that object. Selecting or backing out replaces the
 * whole list with the one it returns, and an empty list exits the parent screen. A 1-based
 * selected index is shared by drawing, key and stick moves, mouse hover and clicks. Handlers are
 * hooked on OnParentPush and unhooked on OnParentExit, and each push restarts at the first entry
 * of a freshly fetched list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BpEngine;
using Battlepaths.Sound;
using Battlepaths.Menu;

namespace Battlepaths.Screens
{
    public class MenuDrawer : Component
    {
        /// <summary>
        /// Bars start at MENUITEMS_TOP and repeat every MENUBAR_HEIGHT + MENUBAR_VSPACING (50)
        /// pixels. DrawMenuBar and GetMouseSelectedIndex write that spacing as a literal 50.
        /// </summary>
        private const int MENU_TOP = 190;
        private const int MENUBAR_LEFT = 520;
        private const int MENUBAR_WIDTH = 245;
        private const int MENUBAR_HEIGHT = 40;
        private const int MENUBAR_VSPACING = 10;
        private const int MENUITEMS_TOP = 260;

        Texture2D menuBackground_;
        Texture2D menuBars_;
        SpriteFont descriptionFont_;
        SpriteFont menuFont_;
        SpriteFont menuTitleFont_;
        List<string> menuEntries_ = new List<string>();
        /// <summary>
        /// 1-based, so 1 is the first entry and 0 selects nothing.
        /// </summary>
        int selectedIndex_ = 1;
        Vector2 rectMenuPosition_ = new Vector2(480, 190);

        GameMenuNavigation gameMenuNavigation_;

        enum Direction { Up, Down };

        bool keyHoldClocking_;
        TimeSpan startHoldKeyTime_;

        public MenuDrawer(GameMenuNavigation gameMenuNavigation)
        {
            gameMenuNavigation_ = gameMenuNavigation;
        }

        protected override void Load()
        {
            menuBackground_ = Parent.Engine.Content.Load<Texture2D>("screens/menu-back");
            menuBars_ = Parent.Engine.Content.Load<Texture2D>("screens/menu-bars");
            descriptionFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
            menuFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");
            menuTitleFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
        }


        public override void OnParentExit()
        {
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
            GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
            GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;
        }

        public override void OnParentPush()
        {
            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
            GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
            selectedIndex_ = 1;
            menuEntries_ = gameMenuNavigation_.GetMenuEntries();
        }

        public override void Draw()
        {
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            // Centers the background on (640, 360) in Resolution's coordinates. The title strip,
            // the 320×40 top row of the bar sheet, sits behind the title.
            Rectangle destination = new Rectangle(
            640 - menuBackground_.Width / 2, 360 - menuBackground_.Height / 2, menuBackground_.Width, menuBackground_.Height);

            SpriteBatch.Draw(menuBackground_, destination, Color.White);
            SpriteBatch.Draw(menuBars_, rectMenuPosition_, new Rectangle(0, 0, 320, 40), Color.White);

            DrawCenteredText(menuTitleFont_, gameMenuNavigation_.CurrentTitle(), 640, MENU_TOP + 20, Color.WhiteSmoke);

            // With no entries, only the background and title are drawn. The early End keeps Begin
            // and End paired.
            if (menuEntries_.Count() == 0)
            {
                SpriteBatch.End();
                return;
            }

            for (int i = 0; i < menuEntries_.Count(); i++)
            {
                bool deactivated = gameMenuNavigation_.IsEntryDeactivated(menuEntries_[i]);
                DrawMenuBar(i + 1, menuEntries_[i], i + 1 == selectedIndex_, deactivated);
            }

            string description = gameMenuNavigation_.GetEntryDescription(menuEntries_[selectedIndex_ - 1]);

            // Four black copies, each one pixel off on a diagonal, sit under a white copy to
            // outline the description.
            if (description != "")
            {
                DrawCenteredText(descriptionFont_, description, 639, 541, Color.Black);
                DrawCenteredText(descriptionFont_, description, 639, 539, Color.Black);
                DrawCenteredText(descriptionFont_, description, 641, 541, Color.Black);
                DrawCenteredText(descriptionFont_, description, 641, 539, Color.Black);

                DrawCenteredText(descriptionFont_, description, 640, 540, Color.White);
            }
            

            SpriteBatch.End();
        }


        private void Cancel()
        {
            menuEntries_ = gameMenuNavigation_.SelectBack();
            if (menuEntries_.Count() == 0)
            {
                Parent.Exit();
                return;
            }

            selectedIndex_ = 1;
        }

        private void DrawMenuBar(int index, string caption, bool selected, bool deactivated)
        {
            Rectangle sourceMenuBar;
            Color colorMenu;

            // The bar sheet has 40-pixel rows: row 2 is normal, row 3 deactivated and row 1
            // selected, with row 0 used for the title. Selection wins over deactivation.
            if (!selected && !deactivated)
            {
                sourceMenuBar = new Rectangle(0, MENUBAR_HEIGHT * 2, MENUBAR_WIDTH, MENUBAR_HEIGHT);
                colorMenu = Color.LemonChiffon;
            }
            else if (!selected && deactivated == true)
            {
                sourceMenuBar = new Rectangle(0, MENUBAR_HEIGHT * 3, MENUBAR_WIDTH, MENUBAR_HEIGHT);
                colorMenu = Color.LemonChiffon;
            }
            else
            {
                sourceMenuBar = new Rectangle(0, MENUBAR_HEIGHT, MENUBAR_WIDTH, MENUBAR_HEIGHT);
                colorMenu = Color.Sienna;
            }

            // Example: index 3 puts the bar at y = 260 + 100 = 360 and its caption 20 pixels
            // lower, at 380.
            int ybase = MENUITEMS_TOP;
            int menuvspace = 50;

            SpriteBatch.Draw(menuBars_, new Vector2(
            MENUBAR_LEFT, ybase + (menuvspace) * (index - 1)), sourceMenuBar, Color.White);

            DrawCenteredText(menuFont_, caption, 640, 280 + (menuvspace * (index - 1)), colorMenu);
        }

        /// <summary>
        /// Stays within 1..Count. The sound plays only when the index changes, so pressing at
        /// either end does nothing.
        /// </summary>
        private void Navigate(Direction direction)
        {
            if (direction == Direction.Up)
            {
                if (selectedIndex_ - 1 > 0)
                {
                    selectedIndex_--;
                    SfxMaster.PlaySound("navigate");
                }
            }
            else
            {
                if (selectedIndex_ + 1 <= menuEntries_.Count())
                {
                    selectedIndex_++;
                    SfxMaster.PlaySound("navigate");
                }
            }
        }

        private void SelectEntry()
        {
            SfxMaster.PlaySound("select");
            bool reload;
            // The navigation gets the selected caption and returns the next list. When reload is
            // false the old index is kept.
            menuEntries_ = gameMenuNavigation_.SelectEntry(menuEntries_[selectedIndex_ - 1], out reload);

            if (menuEntries_.Count == 0)
            {
                Parent.Exit();
                return;
            }

            if (reload == true)
                selectedIndex_ = 1;
        }

        /// <summary>
        /// Hover follows the mouse only in frames where it moved, so a still pointer does not
        /// override keyboard or gamepad choices.
        /// </summary>
        public override void Update()
        {
            if (GameState.Mouse.Delta == Vector2.Zero)
                return;

            int index = GetMouseSelectedIndex();
            if (index > 0 && index <= menuEntries_.Count())
                selectedIndex_ = index;
        }

        /// <summary>
        /// Unprojects the pointer and returns the 1-based bar under it, or 0. The result is not
        /// checked against the entry count; callers do that.
        /// </summary>
        int GetMouseSelectedIndex()
        {
            var state = Mouse.GetState();
            Vector2 worldPos = Resolution.Unproject(new Vector2(state.X, Mouse.GetState().Y));

            if (worldPos.X > MENUBAR_LEFT && worldPos.X < MENUBAR_LEFT + MENUBAR_WIDTH)
            {
                int ybase = MENUITEMS_TOP;
                int menuvspace = 50;

                int yrel = (int)worldPos.Y - ybase;

                // Each 50-pixel slot is 40 pixels of bar and a 10-pixel gap. Because index = yrel
                // / 50, yrel is always below (index + 1) × 50, so 0 comes back only for negative
                // yrel or a point in the gap. Division truncates toward zero (−30 gives index 0),
                // which is why negatives are rejected first. Example: Y 330 gives yrel 70, index
                // 1, and 70 ≤ 90, so the result is 2. Y 355 gives 95 > 90, so the result is 0.
                int index = yrel / menuvspace;

                if (yrel < 0 || (!((yrel <= index * menuvspace + MENUBAR_HEIGHT) ||
                    (yrel >= (index + 1) * menuvspace))))
                    return 0;
                else
                    return index + 1;
            }

            return 0;
        }

        /// <summary>
        /// The first hold event only starts the clock. Later ones move one step once
        /// Constants.KeyRepeatInterval milliseconds have passed, then restart the clock.
        /// </summary>
        void CheckCommandTiming(Direction direction)
        {
            if (keyHoldClocking_)
            {
                if ((Parent.Engine.GameTime.TotalGameTime - startHoldKeyTime_).TotalMilliseconds > Constants.KeyRepeatInterval)
                {
                    Navigate(direction);
                    startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
                }
            }
            else
            {
                startHoldKeyTime_ = Parent.Engine.GameTime.TotalGameTime;
                keyHoldClocking_ = true;
            }
        }

        public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // The D-pad or the left stick past the threshold counts. Up is tested first, so only
            // one direction acts per event.
            if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Up);
                return;
            }

            if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Down);
                return;
            }
        }

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // A confirms and B backs out; A is checked first.
            if (e.State.IsButtonDown(Buttons.A))
            {
                SelectEntry();
                return;
            }
            if (e.State.IsButtonDown(Buttons.B))
            {
                Cancel();
                return;
            }
        }

        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
            // Keys are checked in the order Up/W, Down/S, Enter, Escape, and only the first match
            // acts.
            if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
            {
                Navigate(Direction.Up);
                return;
            }
            if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
            {
                Navigate(Direction.Down);
                return;
            }
            if (e.State.IsKeyDown(Keys.Enter))
            {
                SelectEntry();
                return;
            }
            if (e.State.IsKeyDown(Keys.Escape))
            {
                Cancel();
                return;
            }
        }

        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            // Either button re-reads the bar under the pointer and confirms it at once.
            if (e.State.LeftButton == ButtonState.Pressed || e.State.RightButton == ButtonState.Pressed)
            {
                int index = GetMouseSelectedIndex();
                if (index > 0 && index <= menuEntries_.Count())
                {
                    selectedIndex_ = index;
                    SelectEntry();
                }
            }
        }
    }
}
