using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Battlepaths.Specials;

namespace Battlepaths.Screens.Drawers
{
	/// <summary>
	/// Modal screen for learning one skill. It shows up to four skills at once from a scrolling
	/// list. The visible window starts at topIndex_, and selected_ is a row within that window, so
	/// the chosen skill is at selected_ + topIndex_.
	/// </summary>
	class SkillSelector : Component
	{
		Texture2D background_;
		float arrowsLeft_;
		List<Skill> availableSkills_;
		Texture2D skillSprites_;

		int specialListItemHeight_ = 70;
		int specialListVSpacing_ = 20;
		int specialSpritesLeft_;
		int specialSpritesTop_ = 210;
		int specialTextLeft_;
		float upArrowTop_;
		float downArrowTop_;

		Texture2D arrowDown_, arrowDownSelected_;
		Texture2D arrowUp_, arrowUpSelected_;

		Texture2D buttonA_;
		SpriteFont captionFont_;
		SpriteFont descriptionFont_;
		Vector2 screenTopLeft_;

		Player player_;
		int selected_;
		SpriteFont titleFont_;
		int nDisplayedSpecials_;
		bool upArrowSelected_;
		bool downArrowSelected_;
		int topIndex_;

		// For key press ravaging logic...
		bool keyHoldClocking_;
		TimeSpan startHoldKeyTime_;

		public SkillSelector(Player p)
		{
			this.player_ = p;
			this.availableSkills_ = SkillManager.GetLearnableSkillList(p.Attributes.Level, p.Skills);

			// Clean up availableSpecials, because you can only learn adventuring once
			foreach (Skill sp in availableSkills_)
			{
				// The break is required: removing from a list while a foreach is still enumerating
				// it throws InvalidOperationException.
				if (sp.Name == "Adventuring" && player_.IsAdventurer)
				{
					availableSkills_.Remove(sp);
					break;
				}
			}

			this.nDisplayedSpecials_ = Math.Min(4, availableSkills_.Count);
			this.selected_ = 0;
			this.topIndex_ = 0;

			// Marks the player busy while this screen is open; Quit clears it.
			PlayerState.PlayerBusy = true;

			// Add the keyboard events so it receives them
			GameState.Keyboard.KeyPressed += KeyPressDetected;
			// Every handler added here must be removed in Quit, or it keeps firing after the
			// screen closes.
			GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed += ButtonPressDetected;
			GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
		}

		#region IHandler Members

		/// <summary>
		/// Loads required content, if any
		/// </summary>
		protected override void Load()
		{
			background_ = Parent.Engine.Content.Load<Texture2D>("screens/skillsbackground");
			skillSprites_ = Parent.Engine.Content.Load<Texture2D>("spritesheets/skills");
			titleFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
			captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/FontLarge");
			descriptionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/FontNormal");
			buttonA_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonA");
			arrowDown_ = Parent.Engine.Content.Load<Texture2D>("Screens/arrow_down");
			arrowDownSelected_ = Parent.Engine.Content.Load<Texture2D>("Screens/arrow_down_selected");
			arrowUp_ = Parent.Engine.Content.Load<Texture2D>("Screens/arrow_up");
			arrowUpSelected_ = Parent.Engine.Content.Load<Texture2D>("Screens/arrow_up_selected");
			
			// Centres the background in a 1040 by 720 virtual screen; an 800-wide background
			// starts at X=120.
			screenTopLeft_ = new Vector2((Constants.ViewportWidth - background_.Width) / 2, (Constants.ViewportHeight - background_.Height) / 2);
			specialSpritesLeft_ = (int)screenTopLeft_.X + 50;
			specialTextLeft_ = specialSpritesLeft_ + 100;
			arrowsLeft_ = (int)screenTopLeft_.X + 50;
			upArrowTop_ = 185;
			// The down arrow sits 374 below the up arrow, at Y=559.
			downArrowTop_ = upArrowTop_ + 374;
		}

		
		/// <summary>
		/// Draws the background of the screen
		/// </summary>
		public override void Draw()
		{
			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
			this.DrawBackground();
			this.DrawSkillSelection();
			SpriteBatch.End();	
		}

		private void DrawSkillSelection()
		{
			// Working on a 4-element chunk?
			for (int i = 0; i < this.nDisplayedSpecials_; i++)
			{
				// Each row takes 90 pixels: a 70-pixel item plus 20 of spacing.
				int drawHeight = specialListItemHeight_ + specialListVSpacing_;
				int j = i + this.topIndex_;

				Rectangle spriteRectangle =
					this.GetRectangleInSpritesheet(this.skillSprites_, this.availableSkills_[j].Id);

				// Draw the special's sprite on its list
				this.SpriteBatch.Draw(this.skillSprites_,
					new Rectangle(specialSpritesLeft_, specialSpritesTop_ + (drawHeight * i), 70, 70), spriteRectangle, Color.White);
				
				// Draw the special's name and description on its right
				// Draw the special's name selected, if so
				Color captionColor = Color.White;
				// selected_ is compared to the row index i, not to the list index j.
				if (i == this.selected_)
					captionColor = Color.Gold;

				string skillName = availableSkills_[j].Name;

				if (availableSkills_[j].IsPassive)
					skillName += " (passive)";

				this.SpriteBatch.DrawString(this.captionFont_, skillName,
					new Vector2(this.specialTextLeft_, specialSpritesTop_ + 2 + (drawHeight * i)), captionColor);
				
				// Draw the special's description
				this.SpriteBatch.DrawString(this.captionFont_, 
					this.availableSkills_[j].Description, new Vector2(
					specialSpritesLeft_ + 59, specialSpritesTop_ + 2 + (drawHeight * i)), captionColor);
			}
		}

		private void DrawBackground()
		{
			// Draw the main background
			this.SpriteBatch.Draw(this.background_, this.screenTopLeft_, Color.White);

			// Draw title and info
			this.DrawCenteredText(titleFont_, "Choose a new Special", 520, (int)screenTopLeft_.Y + 40, Color.Khaki);

			// Draw the Select buttons
			this.SpriteBatch.Draw(this.buttonA_, new Rectangle((int)this.screenTopLeft_.X + 302, 580, 30, 30), Color.White);
			this.SpriteBatch.DrawString(this.captionFont_, "Select", new Vector2((int)this.screenTopLeft_.X + 342, 585), Color.White);

			// Draw arrows			
			if (this.topIndex_ > 0)
			{
				// Draw a selected or non-selected arrow
				if (!this.upArrowSelected_)
					this.SpriteBatch.Draw(this.arrowUp_, new Vector2(this.arrowsLeft_, upArrowTop_), Color.White);
				else
					this.SpriteBatch.Draw(this.arrowUpSelected_, new Vector2(this.arrowsLeft_, upArrowTop_), Color.White);
			}
			// The down arrow shows only while items remain below the four visible rows.
			if (this.topIndex_ < (this.availableSkills_.Count - 4))
			{
				if (!this.downArrowSelected_)
					this.SpriteBatch.Draw(this.arrowDown_, new Vector2(this.arrowsLeft_, downArrowTop_), Color.White);
				else
					this.SpriteBatch.Draw(this.arrowDownSelected_, new Vector2(this.arrowsLeft_, downArrowTop_), Color.White);
			}
			
		}
		#endregion

		#region Specials selection

		private void PlayerLearnsSkill()
		{
			// Add the skill to the player's skills array
			Skill theSkill = availableSkills_[selected_ + topIndex_];

			// Adventuring and Natural Resistances set player flags instead of notifying Tutor.
			// Natural Resistances also recomputes stats so the flag takes effect at once.
			if (theSkill.Name.Contains("Adventuring"))
				player_.IsAdventurer = true;
			else if (theSkill.Name.Contains("Natural Resistances")) {
				player_.HasNaturalResitances = true;
				player_.RecalculateStatsFromBase(true);
			} else
				Tutor.PlayerLearnedSkill();

			player_.Skills.Add(theSkill.Id);

			GameState.QueueGameMessage("Learned a new skill: " + theSkill.Name);
			// Learning a skill closes the screen, so at most one skill is learned per opening.
			this.Quit();
		}


		/// <summary>
		/// Moving past the top or bottom visible row scrolls the window instead of moving the
		/// highlight. The window stops at the ends of the list.
		/// </summary>
		private void Navigate(Direction direction) {
			if (direction == Direction.Up)
			{
				if (selected_ - 1 >= 0)
				{
					selected_--;
				}
				else
				{
					if (this.selected_ == 0 && this.topIndex_ > 0)
						this.topIndex_--;
				}
			}
			else if (direction == Direction.Down)
			{
				// Caps the highlight at row 3 and at the last skill when fewer than four exist.
				if (this.selected_ + 1 < 4 && this.selected_ + 1 < this.availableSkills_.Count)
					this.selected_++;
				else
				{
					if (this.topIndex_ + 4 < this.availableSkills_.Count)
						this.topIndex_++;
				}
			}
		}
		#endregion

		#region Quit Handling

		/// <summary>
		/// Undoes every subscription and the busy flag from the constructor before handing control
		/// back to the parent.
		/// </summary>
		void Quit() {
			PlayerState.PlayerBusy = false;
			GameState.Keyboard.KeyPressed -= KeyPressDetected;
			GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
			GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;
			Parent.ComponentFinished(this);
		}

		private void ScrollList(Direction direction)
		{
			// Scrolling up and down?
			if (direction == Direction.Down)
			{
				// Make sure we have more items and we are not already at the bottom
				if (this.topIndex_ < (this.availableSkills_.Count - 4))
					this.topIndex_++;
			}
			else if (direction == Direction.Up)
			{
				if (this.topIndex_ > 0)
					this.topIndex_--;
			}
		}
		#endregion

		#region Input handling

		public override void Update()
		{
			base.Update();

			// Hover selection runs only when the mouse has moved, so keyboard or gamepad choices
			// are not overwritten by a still cursor.
			if (GameState.Mouse.Delta != Vector2.Zero)
			{
				// Find which special is the mouse at and select that one
				int mouseSelection = this.GetMouseSelection();

				if (mouseSelection != -1)
					this.selected_ = mouseSelection;
			}
		}

		/// <summary>
		/// Gets the special that the mouse is currently hovering.
		/// </summary>
		/// <returns>-1 if nothing is being hovered</returns>
		private int GetMouseSelection()
		{
			// Reset the selected arrows
			this.downArrowSelected_ = false;
			// The arrow flags are recomputed on every call, so they reflect only the current
			// cursor position.
			this.upArrowSelected_ = false;

			// Get the position of the mouse in virtual coordinates
			MouseState mouseState = Mouse.GetState();
			Vector2 virtualMousePosition = Resolution.Unproject(new Vector2(mouseState.X, Mouse.GetState().Y));

			// Relative coordinates of the mouse in the top-left of the specials list
			int mouseX = (int)virtualMousePosition.X - this.specialSpritesLeft_;
			// Makes the coordinates relative to the first sprite; the row is then mouseY / 90.
			int mouseY = (int)virtualMousePosition.Y - this.specialSpritesTop_;

			// Compute how many specials we are displaying on the list right now
			// (If the player can pick any, it's 4)
			int nDisplayedSpecials = Math.Min(4, this.nDisplayedSpecials_);

			// Draw height is the vSpacing between special rectangles + the height of the rectangles themselves
			int drawHeight = specialListItemHeight_ + specialListVSpacing_;

			// Does it happen to be in a valid horizontal position?
			if (mouseX > 0 && mouseX < 600)
			{
				// Go through vertical and check
				int i = mouseY / drawHeight;

				// Valid vertical position?
				if (mouseY >= 0)
				{//...  but is it inside a valid special?
					if (mouseY <= (i * drawHeight) + specialListItemHeight_ || mouseY >= ((i + 1) * drawHeight))
						// We are inside a special
					{
						// The row index is accepted only when it falls within the displayed rows.
						if (i >= 0 && i < nDisplayedSpecials)
							return i;
					}
				}
			}
			// Arrow hit areas are 70 by 16 pixels at each arrow's top-left.
			if (virtualMousePosition.X > this.arrowsLeft_ && virtualMousePosition.X < this.arrowsLeft_ + 70 && virtualMousePosition.Y > this.upArrowTop_ &&
				virtualMousePosition.Y < this.upArrowTop_ + 16)
				this.upArrowSelected_ = true;
			else if (virtualMousePosition.X > this.arrowsLeft_ && virtualMousePosition.X < this.arrowsLeft_ + 70 && virtualMousePosition.Y > this.downArrowTop_ &&
				virtualMousePosition.Y < this.downArrowTop_ + 16)
				this.downArrowSelected_ = true;
			return -1;
		}
	
		#endregion

		/// <summary>
		/// The first call only starts the clock. Later calls move one step each time more than 200
		/// ms has passed, giving a held-key repeat.
		/// </summary>
		private void CheckCommandTiming(Direction direction) {
			// Check if we already started to read key holding... if not, initialize it
			if (this.keyHoldClocking_ == false) {
				this.startHoldKeyTime_ = Parent.Engine.GameTime.TotalGameTime;
				this.keyHoldClocking_ = true;
			} else {
				// Time is up?
				if ((this.Parent.Engine.GameTime.TotalGameTime - this.startHoldKeyTime_).TotalMilliseconds > Constants.KeyRepeatInterval) {
					this.Navigate(direction);
					this.startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
				}
			}
		}

		#region Input detectors
		public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e) {
			// A stick tilt beyond 0.4 counts the same as the d-pad.
			if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
				this.CheckCommandTiming(Direction.Up);
			else if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
				this.CheckCommandTiming(Direction.Down);
		}

		public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e) {
			if (e.State.IsButtonDown(Buttons.A))
				PlayerLearnsSkill();
		}

		public void KeyPressDetected(Object Sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
				this.CheckCommandTiming(Direction.Up);
			if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
				this.CheckCommandTiming(Direction.Down);
			if (e.State.IsKeyDown(Keys.Enter))
				this.PlayerLearnsSkill();
		}

		public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
		{
			MouseState state = Mouse.GetState();
			// The primary button follows the swapped-buttons setting.
			if ((!GameState.SwappedMouseButtons && state.LeftButton == ButtonState.Pressed) || (GameState.SwappedMouseButtons && state.RightButton == ButtonState.Pressed))
			{
				if (this.upArrowSelected_)
				{// Did the player scroll up the list?
					this.ScrollList(Direction.Up);
				}
				else if (this.downArrowSelected_)
				{// Did the player scroll down the list?
					this.ScrollList(Direction.Down);
				}
				else
				{
					// Determine which special the user is over
					int mouseSelection = this.GetMouseSelection();
					if (mouseSelection != -1)
					{
						selected_ = mouseSelection;
						PlayerLearnsSkill();
					}
				}
			}
		}
		#endregion

		enum Direction { Up, Down }
	}
}
