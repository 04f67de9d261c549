using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Items;

namespace Game.Tests
{
    public class TutorTests
    {
        [Fact]
        public void TutorialStepsThroughItsTasksAsThePlayerDoesThem()
        {
            // A new character in the village, whose storehouse opens the stash and saves on closing.
            Player player = TestEngine.StartGame(1);
            GameState.StashContent = new Inventory(Constants.StashSize);

            GameState.TrialMode = true;
            Tutor.Initialize();
            Assert.True(Tutor.IsRunning);
            Assert.Equal(TutorialTask.OpenInventory, Tutor.CurrentTask);

            Tutor.PlayerOpenedInventory();
            Assert.Equal(TutorialTask.VisitShop, Tutor.CurrentTask);

            // No hint while the shop is open; the next one comes when the player leaves it.
            Tutor.PlayerVisitedShop();
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);
            Tutor.PlayerLeftShop();
            Assert.Equal(TutorialTask.GetQuest, Tutor.CurrentTask);

            // Approaching monsters push the town task aside until the player has skipped a turn.
            Tutor.MonstersApproaching();
            Assert.Equal(TutorialTask.SkipTurn, Tutor.CurrentTask);
            Tutor.PlayerSkippedTurn();
            Assert.Equal(TutorialTask.GetQuest, Tutor.CurrentTask);

            Tutor.PlayerVisitedQuestGiver();
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);
            Tutor.PlayerGotQuest();
            Assert.Equal(TutorialTask.ViewQuestLog, Tutor.CurrentTask);

            // Picking up an item before any drop means the pick-up hint is never needed.
            Tutor.PlayerPickedUpItem();
            Tutor.PlayerViewedQuestLog();
            Assert.Equal(TutorialTask.VisitStorehouse, Tutor.CurrentTask);
            TestEngine.Run(() =>
            {
                player.Playfield.ObjectManager.GetObjectOnPosition(new IntTupel(2, 8)).Interact(player);
                GameState.GameEngine.PopGameScreen();
            });
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);
            Assert.True(Tutor.IsRunning);

            Tutor.PlayerChangedMap();
            Assert.Equal(TutorialTask.OpenRealmMap, Tutor.CurrentTask);
            Tutor.PlayerOpenedRealmMap();
            Tutor.ItemDropped();
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);

            Tutor.PlayerLearnedSkill();
            Assert.Equal(TutorialTask.ShowSpecialSelection, Tutor.CurrentTask);
            Tutor.PlayerActivatedSpecialSelection();
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);
            Assert.False(Tutor.IsRunning);
        }

        [Fact]
        public void CancelSkipsTheCurrentTaskAndStopEndsTheTutorial()
        {
            Tutor.Initialize();

            Tutor.CancelCurrentTask();
            Assert.Equal(TutorialTask.VisitShop, Tutor.CurrentTask);

            Tutor.Stop();
            Assert.False(Tutor.IsRunning);
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);

            Tutor.MonstersApproaching();
            Assert.Equal(TutorialTask.None, Tutor.CurrentTask);
        }
    }
}
