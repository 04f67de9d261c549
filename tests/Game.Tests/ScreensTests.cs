using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework.Input;
using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Screens;

namespace Game.Tests
{
    /// <summary>
    /// The inventory screen as Game1 opens it, driven by key presses through the shared keyboard
    /// device. Needs a graphics device (the tests run under Xvfb) for the screen's textures and the
    /// sounds it plays.
    /// </summary>
    public class ScreensTests : IDisposable
    {
        private const int BagColumns = 9;

        private InventoryScreen screen_;

        /// <summary>
        /// Closes the screen the test opened, so that later tests do not update and draw it.
        /// </summary>
        public void Dispose()
        {
            if (screen_ != null)
            {
                TestEngine.Run(() =>
                {
                    screen_.Exit();
                    GameState.GameEngine.PopGameScreen();
                });
            }
        }

        private static Player StartGame()
        {
            Player player = TestEngine.StartGame(1);
            GiveTurn(player);
            return player;
        }

        private static void GiveTurn(Player player)
        {
            player.Playfield.CreatureManager.ForceCreatureTakeTurn(player);
        }

        private void OpenInventory(Player player)
        {
            screen_ = new InventoryScreen(player);
            GameState.GameEngine.PushGameScreen(screen_);
        }

        /// <summary>
        /// Presses and releases the keys one after the other, as the keyboard device sees them.
        /// </summary>
        private static void Press(params Keys[] keys)
        {
            MethodInfo setKeys = typeof(Keyboard).GetMethod("SetKeys", BindingFlags.Static | BindingFlags.NonPublic);
            foreach (Keys key in keys)
            {
                setKeys.Invoke(null, new object[] { new List<Keys> { key } });
                GameState.Keyboard.Update();
                setKeys.Invoke(null, new object[] { new List<Keys>() });
                GameState.Keyboard.Update();
            }
        }

        /// <summary>
        /// Moves the highlight between two bag slots, given by their index.
        /// </summary>
        private static void MoveInBag(int from, int to)
        {
            int rows = to / BagColumns - from / BagColumns;
            int columns = to % BagColumns - from % BagColumns;
            Press(Enumerable.Repeat(rows < 0 ? Keys.Up : Keys.Down, Math.Abs(rows))
                .Concat(Enumerable.Repeat(columns < 0 ? Keys.Left : Keys.Right, Math.Abs(columns))).ToArray());
        }

        [Fact]
        public void InventoryEquipsAnItemAndTakesItOffAgain()
        {
            TestEngine.Run(() =>
            {
                Player player = StartGame();
                int index = Array.FindIndex(player.Inventory.Items, i => i is EquipableItem);
                EquipableItem item = (EquipableItem)player.Inventory.Items[index];
                OpenInventory(player);

                MoveInBag(0, index);
                Press(Keys.Enter);

                Assert.Same(item, player.GetEquippedItem(item.Slot));
                Assert.Null(player.Inventory.Items[index]);

                // Equipping took the turn. The starting item is a weapon, and Up from the first bag
                // row reaches the weapon slot.
                GiveTurn(player);
                Press(Enumerable.Repeat(Keys.Up, index / BagColumns + 1).ToArray());
                Press(Keys.Enter);

                Assert.Null(player.GetEquippedItem(item.Slot));
                Assert.Contains(item, player.Inventory.Items);
            });
        }

        [Fact]
        public void CombiningAStoneWithAnItemSpendsTheStone()
        {
            TestEngine.Run(() =>
            {
                Player player = StartGame();
                int target = Array.FindIndex(player.Inventory.Items, i => i is EquipableItem);
                Item stone = ItemGenerator.GetItemByName("Stone of Refinement");
                player.Inventory.AddItem(stone);
                int stoneIndex = Array.IndexOf(player.Inventory.Items, stone);
                OpenInventory(player);

                // The stone is picked up first, then put on the item in the bag.
                MoveInBag(0, stoneIndex);
                Press(Keys.Enter);
                MoveInBag(stoneIndex, target);
                Press(Keys.Enter);

                Assert.DoesNotContain(player.Inventory.Items, i => i != null && i.Name == stone.Name);
                Assert.Equal(ItemRarity.Enhanced, player.Inventory.Items[target].Rarity);
            });
        }
    }
}
