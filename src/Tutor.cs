using System.Collections.Generic;

namespace Battlepaths
{
    /// <summary>
    /// Leads a new character through the tutorial. The town tasks come one after the other in a
    /// fixed order; the situational tasks wait until the game raises them (monsters approach, an
    /// item drops, a skill is learned, the player enters another map) and then come first. A task
    /// the player does before its turn is remembered and skipped when it would come up.
    /// TutorialDrawer shows the hint of CurrentTask.
    /// </summary>
    public static class Tutor
    {
        /// <summary>
        /// The town tasks in the order their hints lead the player. The Storehouse hint speaks of
        /// the Trial, so that task is only given in trial mode.
        /// </summary>
        private static readonly TutorialTask[] townTasks_ =
        {
            TutorialTask.OpenInventory,
            TutorialTask.VisitShop,
            TutorialTask.GetQuest,
            TutorialTask.ViewQuestLog,
            TutorialTask.VisitStorehouse,
        };

        private static readonly TutorialTask[] situationalTasks_ =
        {
            TutorialTask.OpenRealmMap,
            TutorialTask.SkipTurn,
            TutorialTask.PickUpItems,
            TutorialTask.ShowSpecialSelection,
        };

        private static List<TutorialTask> sequence_ = new List<TutorialTask>();
        /// <summary>
        /// Situational tasks that were raised and are not done yet, in the order they were raised.
        /// </summary>
        private static List<TutorialTask> raised_ = new List<TutorialTask>();
        private static HashSet<TutorialTask> done_ = new HashSet<TutorialTask>();
        /// <summary>
        /// Set while the shop or the quest dialog opened by the finished task is still open, so
        /// the next hint only appears once the player is back on the playfield.
        /// </summary>
        private static bool waitingForDialog_;
        private static TutorialTask currentTask_ = TutorialTask.None;
        private static bool isRunning_;

        public static TutorialTask CurrentTask
        {
            get { return currentTask_; }
        }

        /// <summary>
        /// True from Initialize until every task is done or Stop is called.
        /// </summary>
        public static bool IsRunning
        {
            get { return isRunning_; }
        }

        public static void Initialize()
        {
            sequence_.Clear();
            foreach (TutorialTask task in townTasks_)
            {
                if (task != TutorialTask.VisitStorehouse || GameState.TrialMode)
                {
                    sequence_.Add(task);
                }
            }
            raised_.Clear();
            done_.Clear();
            waitingForDialog_ = false;
            isRunning_ = true;

            ShowNextTask();
        }

        public static void Stop()
        {
            isRunning_ = false;
            currentTask_ = TutorialTask.None;
            waitingForDialog_ = false;
        }

        /// <summary>
        /// Skips the task whose hint is shown; the next one follows.
        /// </summary>
        public static void CancelCurrentTask()
        {
            if (IsRunning && CurrentTask != TutorialTask.None)
            {
                Complete(CurrentTask);
            }
        }

        #region events that raise a situational task

        public static void PlayerChangedMap()
        {
            Raise(TutorialTask.OpenRealmMap);
        }

        public static void MonstersApproaching()
        {
            Raise(TutorialTask.SkipTurn);
        }

        public static void ItemDropped()
        {
            Raise(TutorialTask.PickUpItems);
        }

        public static void PlayerLearnedSkill()
        {
            Raise(TutorialTask.ShowSpecialSelection);
        }

        #endregion

        #region events that complete a task

        public static void PlayerOpenedInventory()
        {
            Complete(TutorialTask.OpenInventory);
        }

        public static void PlayerVisitedShop()
        {
            CompleteOnDialog(TutorialTask.VisitShop);
        }

        public static void PlayerLeftShop()
        {
            DialogClosed();
        }

        public static void PlayerVisitedQuestGiver()
        {
            CompleteOnDialog(TutorialTask.GetQuest);
        }

        /// <summary>
        /// Called when the talk with a villager ends, with or without a new quest.
        /// </summary>
        public static void PlayerGotQuest()
        {
            DialogClosed();
        }

        public static void PlayerViewedQuestLog()
        {
            Complete(TutorialTask.ViewQuestLog);
        }

        public static void PlayerOpenedRealmMap()
        {
            Complete(TutorialTask.OpenRealmMap);
        }

        public static void PlayerVisitedStorehouse()
        {
            Complete(TutorialTask.VisitStorehouse);
        }

        public static void PlayerSkippedTurn()
        {
            Complete(TutorialTask.SkipTurn);
        }

        public static void PlayerPickedUpItem()
        {
            Complete(TutorialTask.PickUpItems);
        }

        public static void PlayerActivatedSpecialSelection()
        {
            Complete(TutorialTask.ShowSpecialSelection);
        }

        #endregion

        private static void Raise(TutorialTask task)
        {
            if (!IsRunning || done_.Contains(task) || raised_.Contains(task))
            {
                return;
            }

            raised_.Add(task);
            // A raised task pushes the town task aside at once; that one comes back afterwards.
            if (!waitingForDialog_)
            {
                ShowNextTask();
            }
        }

        private static void Complete(TutorialTask task)
        {
            if (!IsRunning)
            {
                return;
            }

            done_.Add(task);
            raised_.Remove(task);
            if (CurrentTask == task)
            {
                ShowNextTask();
            }
        }

        /// <summary>
        /// The task is done when its dialog opens. While that dialog is open no hint is shown.
        /// </summary>
        private static void CompleteOnDialog(TutorialTask task)
        {
            if (!IsRunning)
            {
                return;
            }

            if (CurrentTask == task)
            {
                currentTask_ = TutorialTask.None;
                waitingForDialog_ = true;
            }
            Complete(task);
        }

        private static void DialogClosed()
        {
            if (IsRunning && waitingForDialog_)
            {
                waitingForDialog_ = false;
                ShowNextTask();
            }
        }

        /// <summary>
        /// Raised tasks come before the town tasks. With nothing left to show CurrentTask is None,
        /// and once every task is done the tutorial ends.
        /// </summary>
        private static void ShowNextTask()
        {
            currentTask_ = TutorialTask.None;

            if (raised_.Count > 0)
            {
                currentTask_ = raised_[0];
            }
            else
            {
                foreach (TutorialTask task in sequence_)
                {
                    if (!done_.Contains(task))
                    {
                        currentTask_ = task;
                        break;
                    }
                }
            }

            if (CurrentTask == TutorialTask.None)
            {
                bool allDone = true;
                foreach (TutorialTask task in situationalTasks_)
                {
                    allDone &= done_.Contains(task);
                }
                // The town tasks are all done here, else one of them would be current.
                isRunning_ = !allDone;
            }
        }
    }
}
