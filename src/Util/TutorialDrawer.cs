/*
 * Shows an on-screen hint panel for the current tutorial task and fades it in and out. Each frame,
 * Update maps Tutor.CurrentTask to one of the private hint methods, notes when a task starts or
 * ends, and turns that timing into a shared alpha. Draw then paints the panel, calls the chosen
 * hint method inside its own sprite batch, and adds a cancel prompt for gamepad or keyboard.
 * Everything is tinted by the same alpha-based color. Load must have run first, because Draw and
 * the hint methods use the textures and fonts it loads.
 */
using System;
using BpEngine;
using Battlepaths.Screens;
using Battlepaths.Screens.Drawers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Battlepaths.Util
{
	public class TutorialDrawer : Component
	{
		private float alpha_;
		/// <summary>
		/// Game time in milliseconds at which the fade-out began; 0 means no fade-out is running.
		/// </summary>
		private long fadeOutBegin_;
		/// <summary>
		/// Milliseconds since fadeOutBegin_. While this is positive, Draw keeps painting even
		/// though no task is active.
		/// </summary>
		private long fadeOutTimePassed_;
		private Texture2D backButton_;
		private Texture2D backPanel_;
		private Texture2D backPanel2_;
		private Texture2D backPanel2b_;
		private Texture2D buttonA_;
		private Texture2D buttonB_;
		private Texture2D exclamationMark_;
		private Texture2D leftShoulder_;
		private Texture2D leftTrigger_;
		private Texture2D rightTrigger_;
		private Texture2D rightShoulder_;
		private SpriteFont font_;
		private SpriteFont fontSmall_;
		/// <summary>
		/// Set by Update; the switch has no case for TutorialTask.None, so the last hint method
		/// stays assigned and keeps drawing while it fades out.
		/// </summary>
		private TutorialMessageDrawingFunction drawTutorialHint_;
		private Color textColor_;
		/// <summary>
		/// Task seen by the previous Update, compared against Tutor.CurrentTask to detect a start
		/// or an end.
		/// </summary>
		private TutorialTask lastTask_ = TutorialTask.None;
		private long timePassed_;
		private long timeStarted_;

		private string text_
		{
			set;
			get;
		}

		public override void Draw()
		{
			// Nothing is drawn before Update has chosen a hint; after a task ends, drawing
			// continues only for the length of the fade-out.
			if (drawTutorialHint_ != null
				&& (Tutor.CurrentTask != TutorialTask.None
					|| fadeOutTimePassed_ > 0))
			{
				// The hint method draws with this same SpriteBatch, so it must be called between
				// Begin and End.
				SpriteBatch.Begin(
					SpriteSortMode.Immediate,
					BlendState.AlphaBlend, null, null, null, null,
					Resolution.GetTransformationMatrix());

				// Every channel carries alpha, which fits the premultiplied blending of
				// BlendState.AlphaBlend; at alpha 0.5, panel and text are drawn at half intensity
				// and half opacity.
				textColor_ = new Color(alpha_, alpha_, alpha_, alpha_);
				SpriteBatch.Draw(
					backPanel_, new Vector2(0, 558), textColor_);

				drawTutorialHint_();

				// Panel widths come from Load: 300 px at x 740 for the gamepad prompt and 460 px
				// at x 580 for the keyboard prompt, so both end at x 1040.
				if (GameState.PlayerUsesGamepad)
				{
					SpriteBatch.Draw(
						backPanel2_, new Vector2(740, 640), textColor_);
					SpriteBatch.DrawString(
						fontSmall_, "Cancel this tutorial task",
						new Vector2(785, 646), textColor_);
					SpriteBatch.Draw(
						buttonB_,
						new Rectangle(745, 643, 30, 30), textColor_);
				}
				else
				{
					SpriteBatch.Draw(
						backPanel2b_, new Vector2(580, 640), textColor_);
					SpriteBatch.DrawString(
						fontSmall_,
						"Press 'Backspace' to cancel this tutorial task",
						new Vector2(605, 646), textColor_);
				}

				SpriteBatch.End();
			}
		}

		protected override void Load()
		{
			backButton_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerBack");
			// Panels are generated in code rather than loaded; this one spans the hint area from y
			// 558 down, 1040 by 80 px.
			backPanel_ = BpGraphics.CreatePanelTexture(
				Parent.Engine.GraphicsDevice, 1040, 80,
				new Color(0.1f, 0.1f, 0.1f, 0.8f));
			backPanel2_ = BpGraphics.CreatePanelTexture(
				Parent.Engine.GraphicsDevice, 300, 36,
				new Color(0.2f, 0.2f, 0.2f, 0.8f));
			backPanel2b_ = BpGraphics.CreatePanelTexture(
				Parent.Engine.GraphicsDevice, 460, 36,
				new Color(0.2f, 0.2f, 0.2f, 0.8f));
			buttonA_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerButtonA");
			buttonB_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerButtonB");
			exclamationMark_ =
				Parent.Engine.Content.Load<Texture2D>
				("Spritesheets/exclamation");
			font_ =
				Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
			fontSmall_ =
				Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
			leftShoulder_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerLeftShoulder");
			leftTrigger_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerLeftTrigger");
			rightTrigger_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerRightTrigger");
			rightShoulder_ =
				Parent.Engine.Content.Load<Texture2D>
				("Graphics/Buttons/xboxControllerRightShoulder");
		}

		public override void Update()
		{
			// Total game time in milliseconds.
			long totalMilliseconds =
				(long)GameState.GameTime.TotalGameTime.TotalMilliseconds;

			// Tasks without a case here leave the previous hint method in place.
			switch (Tutor.CurrentTask)
			{
				case TutorialTask.OpenInventory:
					drawTutorialHint_ = DrawOpenInventoryHint;
					break;
				case TutorialTask.VisitShop:
					drawTutorialHint_ = DrawVisitShopKeeperHint;
					break;
				case TutorialTask.GetQuest:
					drawTutorialHint_ = DrawGetQuestsHint;
					break;
				case TutorialTask.ViewQuestLog:
					drawTutorialHint_ = DrawViewQuestLogHint;
					break;
				case TutorialTask.OpenRealmMap:
					drawTutorialHint_ = DrawOpenRealmMapHint;
					break;
				case TutorialTask.VisitStorehouse:
					drawTutorialHint_ = DrawVisitStorehouseHint;
					break;
				case TutorialTask.SkipTurn:
					drawTutorialHint_ = DrawSkipTurnHint;
					break;
				case TutorialTask.PickUpItems:
					drawTutorialHint_ = DrawPickUpItemHint;
					break;
				case TutorialTask.ShowSpecialSelection:
					drawTutorialHint_ = DrawShowSpecialSelectionHint;
					break;
			}

			// A change to a real task restarts the fade-in and cancels any fade-out, and a change
			// to None starts the fade-out.
			if (Tutor.CurrentTask != lastTask_)
			{
				lastTask_ = Tutor.CurrentTask;
				if (Tutor.CurrentTask != TutorialTask.None)
				{
					timeStarted_ = totalMilliseconds;
					fadeOutBegin_ = 0;
				}
				else
					fadeOutBegin_ = totalMilliseconds;
			}

			// The fade-out lasts 2000 ms. After that both values return to 0, so Draw's condition
			// fails once no task is active.
			if (fadeOutBegin_ != 0)
			{
				fadeOutTimePassed_ = totalMilliseconds - fadeOutBegin_;
				if (fadeOutTimePassed_ > 2000)
				{
					fadeOutBegin_ = 0;
					fadeOutTimePassed_ = 0;
				}
			}

			// Time since the current task started, which drives the fade-in.
			timePassed_ = totalMilliseconds - timeStarted_;
			if (fadeOutBegin_ != 0)
			{
				fadeOutTimePassed_ = totalMilliseconds - fadeOutBegin_;
			}
			// Clamped at zero in case timeStarted_ lies ahead of the current time.
			long millisPassed = Math.Max(0, timePassed_);
			// Fade-in is linear over 2000 ms; for example, 500 ms after the task starts, alpha is
			// 500 / 2000 = 0.25. Past 2000 ms this branch no longer runs and alpha keeps its last
			// value.
			if (millisPassed < 2000d)
			{
				alpha_ = (float) Math.Min(1, millisPassed / 2000d);
			}
			// The fade-out overrides the fade-in. For example, 500 ms into the fade-out, alpha is
			// 1 - 500 / 2000 = 0.75.
			if (fadeOutBegin_ != 0)
			{
				alpha_ = (float) Math.Min(1,
					1 - ((double) fadeOutTimePassed_ / 2000d));
			}
		}

		private void DrawOpenInventoryHint()
		{
			if (GameState.PlayerUsesGamepad)
			{
				// The run of spaces in the text leaves a gap for the button icon drawn afterwards
				// at fixed coordinates. Changing the wording or the font shifts the gap, and the
				// icon would no longer line up.
				DrawCenteredText(
					font_, "Press         to open your inventory"
					+ " and equip your knife.", 520, 600, textColor_,
					Color.Black);
				SpriteBatch.Draw(backButton_,
				new Rectangle(268, 570, 50, 50), textColor_);
			}
			else
				DrawCenteredText(
					font_, "Press 'I' to open your inventory and equip your"
					+ " knife.", 520, 600, textColor_, Color.Black);
		}

		private void DrawVisitShopKeeperHint()
		{
			// Each array entry is drawn as its own centered line; the same layout values 5, 520
			// and 600 recur in every hint.
			string[] text =
			{
				"Visit a shopkeeper here in Babatula (the alchemist or the"
				+ " armorer).",
				"You can sell unwanted items from your inventory when"
				+ " standing next to a shopkeeper."
			};
			DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
		}

		private void DrawOpenRealmMapHint()
		{
			if (GameState.PlayerUsesGamepad)
			{
				DrawCenteredText(
					font_, "Press       to show the realm map.", 520, 600,
					textColor_, Color.Black);
				SpriteBatch.Draw(
					rightTrigger_, new Rectangle(398, 572, 30, 57),
					textColor_);
			}
			else
			{
				string[] text =
				{
					"Press 'M' to show the realm map."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			}
		}

		private void DrawVisitStorehouseHint()
		{
			string[] text =
			{
				"Battlepaths offers a huge world free to explore.",
				"For the best Trial experience, go visit the Storehouse to"
				+ " the West."
			};
			DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
		}

		private void DrawPickUpItemHint()
		{
			string[] text;

			if (GameState.PlayerUsesGamepad)
			{
				// Both lines leave gaps in the text for the shoulder and A-button icons placed
				// below at hand-set rectangles.
				text = new string[]
				{
					"Press          to show items lying on the ground.",
					"Press      to pick up items on your tile."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
				SpriteBatch.Draw(
					leftShoulder_, new Rectangle(322, 565, 60, 30),
					textColor_);
				SpriteBatch.Draw(
					buttonA_, new Rectangle(370, 600, 30, 30),
					textColor_);
			}
			else
			{
				text = new string[]
				{
					"Press 'Alt' to show items lying on the ground.",
					"Press 'Enter' to pick up items on your tile."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			}
		}

		private void DrawShowSpecialSelectionHint()
		{
			if (GameState.PlayerUsesGamepad)
			{
				DrawCenteredText(
					font_, "Press       to show the special selection.", 520,
					600, textColor_, Color.Black);
				SpriteBatch.Draw(
					leftTrigger_, new Rectangle(369, 572, 30, 57),
					textColor_);
			}
			else
			{
				string[] text =
				{
					"Press 'TAB' to show the special selection.",
					"Use the cursor keys to select and activate a special."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			}
		}

		private void DrawSkipTurnHint()
		{
			string[] text;
			if (GameState.PlayerUsesGamepad)
			{
				// The second line leaves a gap for the right-shoulder icon drawn at x 651.
				text = new string[]
				{
					"Battlepaths is turn based. The higher your Speed, the"
					+ " more turns you get.",
					"Move towards monsters to attack them. Press          "
					+ " to skip your turn."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
				SpriteBatch.Draw(
					rightShoulder_, new Rectangle(651, 600, 60, 30),
					textColor_);
			}
			else
			{
				text = new string[]
				{
					"Battlepaths is turn based. The higher your Speed, the"
					+ " more turns you get.",
					"Move towards monsters to attack them. Press 'Space' to"
					+ " skip your turn."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			}
		}

		private void DrawGetQuestsHint()
		{
			string[] text =
			{
				"Talk to characters showing a       to get new quests.",
				"You need to complete certain quests to unlock new"
				+ " realms."
			};
			DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			// The source rectangle takes the 80 by 100 px frame at the sheet's top-left corner and
			// draws it at half size, 40 by 50, into the gap in the first line.
			SpriteBatch.Draw(exclamationMark_,
				new Rectangle(556, 556, 40, 50),
				new Rectangle(0, 0, 80, 100),
				textColor_);
		}

		private void DrawViewQuestLogHint()
		{
			string[] text;
			if (GameState.PlayerUsesGamepad)
			{
				// Two gaps in the first line hold the Back-button icon and the right-shoulder icon
				// drawn below.
				text = new string[]
				{
					"Press        to open the inventory, then press        "
					+ "  to switch between views.",
					"You will find your active quests in the Quest Log."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
				SpriteBatch.Draw(
					backButton_,
					new Rectangle(155, 559, 40, 40), textColor_);
				SpriteBatch.Draw(
					rightShoulder_, new Rectangle(599, 565, 60, 30),
					textColor_);
			}
			else
			{
				text = new string[]
				{
					"Press 'I' to open the inventory, then press 'Tab' to"
					+ " switch between views.",
					"You will find your active quests in the Quest Log."
				};
				DrawCenteredTextLines(font_, text, 5, 520, 600, textColor_);
			}
		}

		/// <summary>
		/// Parameterless callback type for the hint methods, so Update can store one in
		/// drawTutorialHint_ and Draw can call it.
		/// </summary>
		private delegate void TutorialMessageDrawingFunction();
	}
}
