/*
 * Shows a quest giver's text on a scroll, one part at a time, and advances on Enter, either mouse
 * button or gamepad A. The constructor chooses the text from the player's quest state for one
 * series. It shows pending text for an active quest, the intro of quest 1 when none has been
 * finished, or the last completed quest's closing text followed by its follow-up's intro. After
 * the last part, the queued follow-up or first quest is taken. The component then removes itself
 * and detaches the input handlers it attached at construction.
 */
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using BpEngine;
using System.Linq;
using System;

using Battlepaths.Questing;

namespace Battlepaths.Screens.Drawers
{
	class QuestDrawer : Component
	{
		private List<string> textPartsToShow_ = new List<string>();
		
		private Battlepaths.Creatures.Player player;
		private int questSeriesId;
		private Quest lastActiveQuest_;
		private Quest lastCompletedQuest_;
		/// <summary>
		/// Set only when the dialog should hand out a quest on close. It stays null while a quest
		/// is still active or when there is no follow-up.
		/// </summary>
		private Quest nextQuest_;
		
		private string currentPartToShow_;		
		
		/// <summary>
		/// Starts at 0, matching the first part shown by the constructor.
		/// </summary>
		private int currentPartIndex_;
		
		private Texture2D buttonA_;
		private SpriteFont font_;
		private Texture2D scroll_;
		
		private Vector2 scrollPosition_;
		
		public QuestDrawer(Battlepaths.Creatures.Player p, int questSeriesId)
			: base ()
		{
			player = p;
			this.questSeriesId = questSeriesId;
			
			lastActiveQuest_ = p.QuestManager.GetLastActiveQuest(this.questSeriesId);
			lastCompletedQuest_ = p.QuestManager.GetLastCompletedQuest(this.questSeriesId);
			
			// Still doing last taken quest
			if (lastActiveQuest_ != null)
			{
				textPartsToShow_ = lastActiveQuest_.PendingTextParts;
				nextQuest_ = null;
			}
			
			// Havent taken a single quest yet
			else if (lastCompletedQuest_ == null)
			{
				// Quest id 1 is treated as the series' first quest.
				nextQuest_ = p.QuestManager.GetQuest(this.questSeriesId, 1);
				textPartsToShow_ = nextQuest_.IntroTextParts;
			}
			
			// Have completed a quest, is there a follow up
			else
			{
				nextQuest_ = p.QuestManager.GetQuest(this.questSeriesId, lastCompletedQuest_.FollowUpId);
				
				// A new list is built so that the intro parts can be appended without changing the
				// completed quest's own list.
				textPartsToShow_ = new List<string>();
				foreach (string part in lastCompletedQuest_.CompletedTextParts)
				{
					textPartsToShow_.Add(part);
				}
				
				if (nextQuest_ != null)
				{
					foreach (string part in nextQuest_.IntroTextParts)
					{
						textPartsToShow_.Add(part);
					}
				}
			}

            // At least one text part is required. An empty list makes this indexer throw.
            currentPartToShow_ = textPartsToShow_[0];
			
			GameState.Keyboard.KeyPressed += new InputEventHandler<Keys, KeyboardState>(KeyPressDetected);
			GameState.Mouse.ButtonPressed += new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
            GameState.Gamepad.ButtonPressed += new InputEventHandler<Buttons, GamePadState>(ButtonPressDetected);
		}
	
		protected override void Load()
		{
			buttonA_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerButtonA");
			font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");
			
			scroll_ = Parent.Engine.Content.Load<Texture2D>("screens/scroll");
			
			// Centers the scroll horizontally in the viewport, 10 pixels from the top.
			scrollPosition_.X = (Constants.ViewportWidth - scroll_.Width) / 2;
			scrollPosition_.Y = 10;
		}
		
		/// <summary>
		/// Returns false once the index runs past the last part. The last part then stays in
		/// currentPartToShow_.
		/// </summary>
		private bool Next()
		{
			currentPartIndex_++;
			
			if (currentPartIndex_ >= textPartsToShow_.Count)
			{
				return false;
			}
			
			currentPartToShow_ = textPartsToShow_[currentPartIndex_];
			
			return true;
		}
		
		private void Proceed()
		{
			if (!Next())
			{
				if (nextQuest_ != null)
				{
					player.QuestManager.TakeQuest(nextQuest_.SeriesId, nextQuest_.Id);
				}
				
				Quit();
			}
		}
		
		/// <summary>
		/// Runs on every close, whether or not a quest was taken. Removing the handlers works
		/// because C# delegate removal matches target and method, even with a new delegate
		/// instance.
		/// </summary>
		private void Quit()
		{
            Tutor.PlayerGotQuest();

			PlayerState.PlayerBusy = false;
			
			Parent.RemoveComponent(this);
			
			GameState.Keyboard.KeyPressed -= new InputEventHandler<Keys, KeyboardState>(KeyPressDetected);
			GameState.Mouse.ButtonPressed -= new InputEventHandler<MouseButtons, MouseState>(MouseButtonPressDetected);
			GameState.Gamepad.ButtonPressed -= new InputEventHandler<Buttons, GamePadState>(ButtonPressDetected);
		}
		
		public override void Draw()
		{
			Vector2 linePosition = new Vector2(scrollPosition_.X + 30, scrollPosition_.Y + 35);
			
			int buttonX = 640;
            int buttonY = 260;
            
			SpriteBatch.Begin(Microsoft.Xna.Framework.Graphics.SpriteSortMode.Deferred, Microsoft.Xna.Framework.Graphics.BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());
			SpriteBatch.Draw(scroll_, scrollPosition_, Color.White);
			SpriteBatch.DrawString(font_, currentPartToShow_, linePosition, Color.Ivory);
			
			SpriteBatch.Draw(buttonA_, new Rectangle(buttonX, buttonY, 30, 30), Color.White);

            // Four black copies offset by one pixel around the white text at (+40, +3) give the
            // label an outline.
            SpriteBatch.DrawString(font_, "Continue", new Vector2(buttonX + 39, buttonY + 2), Color.Black);
            SpriteBatch.DrawString(font_, "Continue", new Vector2(buttonX + 39, buttonY + 4), Color.Black);
            SpriteBatch.DrawString(font_, "Continue", new Vector2(buttonX + 41, buttonY + 2), Color.Black);
            SpriteBatch.DrawString(font_, "Continue", new Vector2(buttonX + 41, buttonY + 4), Color.Black);

            SpriteBatch.DrawString(font_, "Continue", new Vector2(buttonX + 40, buttonY + 3), Color.White);

			SpriteBatch.End();
		}

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            if (e.State.IsButtonDown(Buttons.A))
            {
                Proceed();
            }
        }

		public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			if (e.State.IsKeyDown(Keys.Enter))
			{
				Proceed();
			}
		}

		public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
		{
			if (e.State.LeftButton == ButtonState.Pressed || e.State.RightButton == ButtonState.Pressed)
			{
				Proceed();
			}
		}
	}
}
