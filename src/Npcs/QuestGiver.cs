/*
 * An NPC that either opens a quest dialog for its quest series or, if its series id is zero or
 * less, says a random line. When a creature notifies it and that creature is a player, it checks
 * whether the next quest in its series can be taken. If so, it plays an exclamation animation over
 * its own tile; if not, it stops that animation. Interact and ReceiveNotification share animation_
 * and exclamationActive_, so opening the dialog can stop the marker that a notification started.
 */
using System;
using System.Linq;

using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Questing;
using Battlepaths.Screens.Drawers;
using Battlepaths.Util;

using Microsoft.Xna.Framework;

namespace Battlepaths.Npcs
{
	class QuestGiver : NpcBase
	{
		private Animation animation_;

		private bool exclamationActive_;

		private int questSeriesId_ { get; set; }

		public QuestGiver(Playfield playfield, IntTupel position, int spriteId, int flag)
			: base(playfield, position, spriteId)
		{
			// The map flag becomes the quest series id. A value of 0 or below turns this NPC into
			// one that only chats.
			questSeriesId_ = flag;
		}

		public override void Interact(Player p)
		{
			Tutor.PlayerVisitedQuestGiver();

			base.Interact(p);

			// Nothing more happens when isPoked_ is set after the base interaction.
			if (!isPoked_)
			{
				if (questSeriesId_ > 0)
				{
					// The quest dialog is attached to the last screen in GameScreens, and its
					// DrawOrder of 100 is set before it is added.
					int index = GameState.GameEngine.GameScreens.Count - 1;
					QuestDrawer qd = new QuestDrawer(p, questSeriesId_);
					qd.DrawOrder = 100;

					// Marks the player busy and stops the exclamation marker, then returns so no
					// chatter line is shown as well.
					PlayerState.PlayerBusy = true;
					GameState.GameEngine.GameScreens[index].AddComponent(qd);
					GameState.PlayfieldScreen.StopAnimation(animation_);
					return;
				}

				string[] possibleTexts = new string[]
					{
						"Hi there!",
						"What's up?",
						"Hey man.",
						"How is it going?",
						"Well well...",
						"I'd love to be a hero...",
						"I bet I am stronger than you.",
						"Have you seen my cat?",
						"I don't like it here.",
						"I don't sleep well here.",
						"Rest frequently.",
					};

				// The index passed in is one of the array's positions, which run from 0 to Count -
				// 1.
				string text = possibleTexts[BpRandom.GetRandomInteger(0, possibleTexts.Count() - 1)];

				// The chosen line is shown as an effect animation above the NPC, using the fixed
				// offset given here.
				AddEffectAnimation(new Animatable(1200, 0, 1, 1, @"%g" + text, false, false, null, false, new IntTupel(0, 30), 1, false));

				Tutor.PlayerGotQuest();
			}
		}

		public override void ReceiveNotification(CreatureBase c)
		{
			base.ReceiveNotification(c);

			Player p = c as Player;

			if (p != null)
			{
				// With no completed quest in the series, quest 1 is the candidate. Otherwise the
				// candidate is the last completed quest's FollowUpId; for example, FollowUpId 3
				// leads to CanTakeQuest(series, 3).
				Quest lastQuest = p.QuestManager.GetLastCompletedQuest(questSeriesId_);
				int requiredQuestId = 0;
				bool questAvailable = false;

				if (lastQuest == null)
				{
					requiredQuestId = 1;
				}
				else
				{
					requiredQuestId = lastQuest.FollowUpId;
				}

				questAvailable = p.QuestManager.CanTakeQuest(questSeriesId_, requiredQuestId);

				if (questAvailable)
				{
					// && binds tighter than ||. So a new marker starts when none is flagged as
					// active, or when an earlier animation exists but has no Parent.
					if (animation_ != null && animation_.Parent == null || !exclamationActive_)
					{
						// The marker's frame interval is picked at random between 45 and 55.
						int interval = BpRandom.GetRandomInteger(45, 55);

						animation_ = new Animation("Spritesheets/exclamation", new IntTupel(80, 100), this.Tile, new IntTupel(0, -50), 0, 0, interval, 8, false, null);
						GameState.PlayfieldScreen.PlayAnimation(animation_);

						exclamationActive_ = true;
					}
				}
				else
				{
					if (exclamationActive_ && !questAvailable)
					{
						GameState.PlayfieldScreen.StopAnimation(animation_);
					}
				}
			}
		}
	}
}
