using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Screens;
using Battlepaths.Specials;
using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers {
    /// <summary>
    /// A drawer that draws the skill activator screen when a player wants to use a skill.
    /// </summary>
    class SkillActivator: Component {
        private Texture2D background_;
        private Texture2D backgroundDeactivated_;
        private Texture2D specialSprites_;

        private SpriteFont captionFont_;

        private Texture2D buttonA;
        private Texture2D buttonB;
        private Texture2D buttonX;
        private Texture2D buttonY;

        private Texture2D keyboardUp;
        private Texture2D keyboardDown;
        private Texture2D keyboardLeft;
        private Texture2D keyboardRight;

        private Vector2 screenTopLeft_;
        private int centerY_;
        private int centerX_;
        private int borderLeft_;
        private int borderRight_;
        private int borderTop_;
        private int borderBottom_;

        private Rectangle posButtonA_;
        private Rectangle posButtonX_;
        private Rectangle posButtonY_;
        private Rectangle posButtonB_;
        
        /// <summary>
        /// Slot order is 0 top, 1 right, 2 bottom, 3 left. This matches the Y, B, A, X buttons and
        /// the Up, Right, Down, Left keys used in the input handlers.
        /// </summary>
        private Rectangle[] specialSpriteArea_ = new Rectangle[4];

        private Player player_;
        private List<Skill> availableSkills_;
        /// <summary>
        /// Skills whose special is active on the player right now. They are drawn with the in-use
        /// sprite and cannot be activated again.
        /// </summary>
        private List<Skill> skillsInUse_ = new List<Skill>();
        /// <summary>
        /// True only when the special charge is exactly 100. Otherwise the deactivated screen is
        /// drawn and skill keys, buttons and clicks are ignored.
        /// </summary>
        private bool activated_;

        /// <summary>
        /// Creates a new skill activator for the specified player.
        /// </summary>
        /// <param name="p">The player who needs a skill activator screen.</param>
        public SkillActivator(Player p) {
            player_ = p;
            availableSkills_ = new List<Skill>();

            // Only activated with a fully charged special...
            if (p.SpecialCharge == 100.0f) activated_ = true;
            else activated_ = false;


            // Determine which skills are ready for use and which are in use...
            foreach (int sid in p.Skills) {
                // Passive skills are left out, so an index into availableSkills_ counts only
                // active skills, in the order of p.Skills.
                Skill s = SkillManager.GetSkillById(sid);
                if (!s.IsPassive) {
                    availableSkills_.Add(s);
                    Special sp = s.GetSpecial(player_.Attributes);
                    // A skill counts as in use when the player has an enchantment with the same
                    // name as the skill's special.
                    bool skillInUse = player_.HasEnchantment(sp.Name);
                    if (skillInUse) {
                        skillsInUse_.Add(s);
                    }
                }
            }

            // Every handler added here must be removed again in Quit. Otherwise the closed screen
            // would keep reacting to input and keep the player busy.
            PlayerState.PlayerBusy = true;
            GameState.Keyboard.KeyPressed += new InputEventHandler<Keys, KeyboardState>(KeyPressDetected);
            GameState.Keyboard.KeyReleased += new InputEventHandler<Keys, KeyboardState>(KeyReleaseDetected);
            GameState.Gamepad.ButtonPressed += new InputEventHandler<Buttons, GamePadState>(ButtonPressDetected);
            GameState.Gamepad.ButtonReleased += new InputEventHandler<Buttons, GamePadState>(ButtonReleaseDetected);
            GameState.Mouse.ButtonPressed += new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
        }

        /// <summary>
        /// Activates the $index-th skill.
        /// </summary>
        /// <param name="index">The index of the skill (0, 1, 2 or 3)</param>
        private void ActivateSkill(int index) {
            // Indices past the available skills are ignored. For example, pressing X with only two
            // skills does nothing. A skill can only be used on the player's turn.
            if (PlayerState.Player.HasTurn && availableSkills_.Count > index) {
                availableSkills_[index].GetSpecial(player_.Attributes);
                // Choosing an in-use skill leaves the screen open. Only a real activation closes
                // it.
                if (!skillsInUse_.Contains(availableSkills_[index])) {
                    player_.UseSpecialSkill(availableSkills_[index].Id);
                    Quit();
                }
            }
        }

        /// <summary>
        /// Loads the textures and fonts of the skill activator.
        /// </summary>
        protected override void Load() {
            background_ = Parent.Engine.Content.Load<Texture2D>("screens/skillactivatorbackground");
            backgroundDeactivated_ = Parent.Engine.Content.Load<Texture2D>("screens/skillactivatorbackground_deactivated");
            specialSprites_ = Parent.Engine.Content.Load<Texture2D>("spritesheets/skills");
            captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
            buttonA = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonA");
            buttonB = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonB");
            buttonX = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonX");
            buttonY = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonY");

            keyboardUp = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/keyboard_Up");
            keyboardDown = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/keyboard_Down");
            keyboardLeft = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/keyboard_Left");
            keyboardRight = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/keyboard_Right");

            SetupPositions();
        }

        private void SetupPositions() {
            // Centers the background on a 1040x720 virtual screen. For example, a 400 px wide
            // background gets x = (1040 - 400) / 2 = 320.
            screenTopLeft_ = new Vector2((Constants.ViewportWidth - background_.Width) / 2, (Constants.ViewportHeight - background_.Height) / 2);
            centerY_ = (int)screenTopLeft_.Y + background_.Height / 2;
            centerX_ = (int)screenTopLeft_.X + background_.Width / 2;
            borderLeft_ = (int)screenTopLeft_.X;
            borderRight_ = (int)screenTopLeft_.X + background_.Width;
            borderTop_ = (int)screenTopLeft_.Y;
            borderBottom_ = (int)screenTopLeft_.Y + background_.Height;

            // The 30x30 button icons sit 45 to 75 px inside the background edges, each beside its
            // skill slot.
            posButtonA_ = new Rectangle(centerX_ - 15, borderBottom_ - 75, 30, 30);
            posButtonX_ = new Rectangle(borderLeft_ + 45, centerY_ - 15, 30, 30);
            posButtonY_ = new Rectangle(centerX_ - 15, borderTop_ + 45, 30, 30);
            posButtonB_ = new Rectangle(borderRight_ - 75, centerY_ - 15, 30, 30);

            // The 60x60 skill slots stick out 20 px past the background border and reach 40 px
            // inside it.
            specialSpriteArea_[0] = new Rectangle(centerX_ - 30, borderTop_ - 20, 60, 60);
            specialSpriteArea_[1] = new Rectangle(borderRight_ - 40, centerY_ - 30, 60, 60);
            specialSpriteArea_[2] = new Rectangle(centerX_ - 30, borderBottom_ - 40, 60, 60);
            specialSpriteArea_[3] = new Rectangle(borderLeft_ - 20, centerY_ - 30, 60, 60);
        }


        /// <summary>
        /// Draws the skill activator screen.
        /// </summary>
        public override void Draw() {
            // The resolution matrix maps the 1040x720 virtual coordinates to the real screen.
            // Mouse hits are unprojected into the same space.
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend,
                               null, null, null, null, Resolution.GetTransformationMatrix());
            if (activated_) {
                DrawBackground();
                DrawSkillSelection();
            }
            else DrawDeactivated();
            SpriteBatch.End();
        }

        private void DrawBackground() {
            SpriteBatch.Draw(background_, screenTopLeft_, Color.White);
            // x = 520 is the horizontal center of the 1040 wide virtual screen. The two caption
            // lines sit near its vertical center.
            DrawCenteredText(captionFont_, "Select", 520, 347, Color.White);
            DrawCenteredText(captionFont_, "Special", 520, 377, Color.White);
        }

        private void DrawDeactivated() {
            SpriteBatch.Draw(backgroundDeactivated_, screenTopLeft_, Color.White);
            DrawCenteredText(captionFont_, "Special Power", 520, 347, Color.White);
            DrawCenteredText(captionFont_, "Not Charged", 520, 377, Color.White);
        }

        /// <summary>
        /// Draws the skill selection screen.
        /// </summary>
        private void DrawSkillSelection() {
            bool inUse = skillsInUse_.Contains(availableSkills_[0]);
            Rectangle r;
            if (!inUse) r = GetRectangleInSpritesheet(specialSprites_, availableSkills_[0].Id);
            else r = GetRectangleInSpritesheet(specialSprites_, availableSkills_[0].Id + 10);

            int mouseSelected = this.GetMouseSelectedSpecial();
            // There are only four slot rectangles, so this assumes at most four active skills. The
            // sprite frame is Id for normal, Id + 20 when the mouse hovers, and Id + 10 when the
            // skill is in use.
            for (int i = 0; i < availableSkills_.Count; ++i) {
                inUse = skillsInUse_.Contains(availableSkills_[i]);
                if (!inUse && mouseSelected != i) {
                    r = GetRectangleInSpritesheet(specialSprites_, availableSkills_[i].Id);
                }
                else if (!inUse && mouseSelected == i) {
                    r = GetRectangleInSpritesheet(specialSprites_, availableSkills_[i].Id + 20);
                }
                else r = GetRectangleInSpritesheet(specialSprites_, availableSkills_[i].Id + 10);
                SpriteBatch.Draw(specialSprites_, specialSpriteArea_[i], r, Color.White);
            }

            DrawButtons();
        }

        private void DrawButtons() {
            // An icon is drawn only for slots that hold a skill. The top slot is always drawn.
            if (GameState.PlayerUsesGamepad) {
                SpriteBatch.Draw(buttonY, posButtonY_, Color.White);
                if (availableSkills_.Count > 1) SpriteBatch.Draw(buttonB, posButtonB_, Color.White);
                if (availableSkills_.Count > 2) SpriteBatch.Draw(buttonA, posButtonA_, Color.White);
                if (availableSkills_.Count > 3) SpriteBatch.Draw(buttonX, posButtonX_, Color.White);
            }
            else { // use keyboard
                SpriteBatch.Draw(keyboardUp, posButtonY_, Color.White);
                if (availableSkills_.Count > 1) SpriteBatch.Draw(keyboardRight, posButtonB_, Color.White);
                if (availableSkills_.Count > 2) SpriteBatch.Draw(keyboardDown, posButtonA_, Color.White);
                if (availableSkills_.Count > 3) SpriteBatch.Draw(keyboardLeft, posButtonX_, Color.White);
            }
        }

        private int GetMouseSelectedSpecial() {
            // Returns the index of the skill slot under the mouse, or -1. The slot edges
            // themselves do not count as a hit.
            MouseState mouseState = Mouse.GetState();

            // The raw window position is unprojected so it can be compared with the virtual-space
            // slot rectangles.
            Vector2 mousePos = Resolution.Unproject(
                new Vector2(mouseState.X,
                            Mouse.GetState().Y));

            for (int i = 0; i < availableSkills_.Count; ++i) {
                int x = specialSpriteArea_[i].X;
                int y = specialSpriteArea_[i].Y;
                int width = specialSpriteArea_[i].Width;
                int height = specialSpriteArea_[i].Height;
                if (mousePos.X > x && mousePos.X < x + width && mousePos.Y > y && mousePos.Y < y + height) {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Closes the skill activator if no skills are available.
        /// </summary>
        public override void Update() {
            // With no active skills at all, the screen closes right away.
            if (availableSkills_.Count == 0) Quit();
        }

        /// <summary>
        /// Gets called on button press.
        /// </summary>
        /// <param name="sender">The object that threw this event.</param>
        /// <param name="e">The params of the event.</param>
        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e) {
            if (activated_) {
                // Y, B, A and X map to the top, right, bottom and left slots. Each button is
                // checked on its own, so several held buttons may each try to activate a skill.
                if (e.State.IsButtonDown(Buttons.A)) ActivateSkill(2);
                if (e.State.IsButtonDown(Buttons.B)) ActivateSkill(1);
                if (e.State.IsButtonDown(Buttons.X)) ActivateSkill(3);
                if (e.State.IsButtonDown(Buttons.Y)) ActivateSkill(0);
            }
        }

        /// <summary>
        /// Gets called on button release.
        /// </summary>
        /// <param name="sender">The object that threw this event.</param>
        /// <param name="e">The params of the event.</param>
        public void ButtonReleaseDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e) {
            // Any button release while the left trigger is up closes the screen. So the screen
            // stays open only while the trigger is held.
            if (e.State.IsButtonUp(Buttons.LeftTrigger)) Quit();
        }

        /// <summary>
        /// Gets called on key press.
        /// </summary>
        /// <param name="sender">The object that threw this event.</param>
        /// <param name="e">The params of the event.</param>
        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e) {
            if (activated_) {
                // The else-if chain means one key event tries at most one skill. WASD mirrors the
                // arrow keys.
                if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S)) ActivateSkill(2);
                else if (e.State.IsKeyDown(Keys.Right) || e.State.IsKeyDown(Keys.D)) ActivateSkill(1);
                else if (e.State.IsKeyDown(Keys.Left) || e.State.IsKeyDown(Keys.A)) ActivateSkill(3);
                else if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W)) ActivateSkill(0);
            }
        }

        /// <summary>
        /// Gets called on key release.
        /// </summary>
        /// <param name="sender">The object that threw this event.</param>
        /// <param name="e">The params of the event.</param>
        public void KeyReleaseDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e) {
            // Any key release while Tab is up closes the screen, so it stays open only while Tab
            // is held.
            if (e.State.IsKeyUp(Keys.Tab)) Quit();
        }

        /// <summary>
        /// Detects mouse button presses.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The event params.</param>
        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e) {
            MouseState mouseState = Mouse.GetState();
            // The primary button follows the swapped-buttons setting. The state is read fresh
            // rather than taken from the event. As with keys and buttons, only a full charge lets
            // a click use a skill.
            if (activated_ && ((!GameState.SwappedMouseButtons && mouseState.LeftButton == ButtonState.Pressed) ||
                (GameState.SwappedMouseButtons && mouseState.RightButton == ButtonState.Pressed))) {
                int specSelected = GetMouseSelectedSpecial();
                if (specSelected != -1) ActivateSkill(specSelected);
            }
        }

        /// <summary>
        /// Closes the skill activator and stops listening to input events.
        /// </summary>
        private void Quit() {
            // The busy flag is cleared and all handlers are removed before the component is taken
            // off its parent.
            PlayerState.PlayerBusy = false;
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Keyboard.KeyReleased -= KeyReleaseDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
            GameState.Gamepad.ButtonReleased -= ButtonReleaseDetected;
            GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;
            Parent.RemoveComponent(this);
        }

    }
}
