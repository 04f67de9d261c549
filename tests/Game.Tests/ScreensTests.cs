using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Screens;
using Battlepaths.Screens.Drawers;
using BpEngine;

namespace Game.Tests
{
    /// <summary>
    /// The inventory screen as Game1 opens it, the playfield with the drawers it opens, driven by
    /// key presses through the shared keyboard device. Needs a graphics device (the tests run under
    /// Xvfb) for the screens' textures and the sounds they play.
    /// </summary>
    public class ScreensTests : IDisposable
    {
        private const int BagColumns = 9;

        private GameScreen screen_;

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
                    PlayerState.PlayerOnPlayfield = false;
                    GameState.PlayfieldScreen = null;
                    GameState.MessageDrawer = null;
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
        /// The playfield screen on the village, as the realm menu starts it for the player.
        /// </summary>
        private void OpenPlayfield(Player player)
        {
            PlayerState.Player = player;
            PlayfieldScreen screen = new PlayfieldScreen(13, 9, 80, player);
            GameState.PlayfieldScreen = screen;
            screen_ = screen;
            GameState.GameEngine.PushGameScreen(screen);
            PlayfieldManager.StartInstance("The Vale", 1, player);
            PlayerState.PlayerOnPlayfield = true;
        }

        /// <summary>
        /// A screen that only holds the given drawer.
        /// </summary>
        private void Show(Component drawer)
        {
            screen_ = new GameScreen();
            GameState.GameEngine.PushGameScreen(screen_);
            screen_.AddComponent(drawer);
        }

        /// <summary>
        /// Sets the game time that the screens and drawers read, in seconds.
        /// </summary>
        private static void SetTime(double seconds)
        {
            GameState.GameTime = new GameTime(TimeSpan.FromSeconds(seconds), TimeSpan.FromSeconds(1 / 60.0));
            GameState.GameEngine.GameTime = GameState.GameTime;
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

        [Fact]
        public void SkillSelectorOpensForAnAdventurerWhoStillHasAdventuringToLearn()
        {
            TestEngine.Run(() =>
            {
                TestEngine.PrepareData();
                // At level 2 the four skills to learn include Adventuring, which the adventurer
                // does not get offered; the selector drew four rows of the three left.
                Player player = new Player("Rick", "balanced", true);
                player.LevelUp(AttributeIncrease.Speed);
                OpenPlayfield(player);

                GameState.GameEngine.Update(GameState.GameTime);
                Resolution.BeginDraw();
                GameState.GameEngine.Draw(GameState.GameTime);
                Press(Keys.Enter);

                Assert.Equal(new List<int> { 1 }, player.Skills);
            });
        }

        [Fact]
        public void SkillSelectorStepsOnADirectionPressedAgainAfterMoreThanASecond()
        {
            TestEngine.Run(() =>
            {
                TestEngine.PrepareData();
                Player player = new Player("Rick", "balanced", false);
                player.LevelUp(AttributeIncrease.Speed);
                OpenPlayfield(player);

                // The first press only starts the clock; the next one 1.1 s later moves from Power
                // Strike to Firebomb.
                SetTime(20);
                Press(Keys.Down);
                SetTime(21.1);
                Press(Keys.Down);
                Press(Keys.Enter);

                Assert.Equal(new List<int> { 2 }, player.Skills);
            });
        }

        [Fact]
        public void TileDebuggerMovesSidewaysWhileTheGamepadIsHeldLeftOrRight()
        {
            TestEngine.Run(() =>
            {
                StartGame();
                TileDebugger debugger = new TileDebugger(GameState.RenderedMapArea, (sender, tile) => { }, Battlepaths.Specials.ValidTarget.All);
                Show(debugger);
                FieldInfo cell = typeof(TileDebugger).GetField("selectedCell_", BindingFlags.NonPublic | BindingFlags.Instance);
                int x = ((IntTupel)cell.GetValue(debugger)).X;

                // The first held event starts the clock; each one more than 200 ms later moves the
                // cursor a tile.
                void Hold(Buttons button, double seconds)
                {
                    SetTime(seconds);
                    debugger.ButtonHoldDetected(GameState.Gamepad, new InputDeviceEventArgs<Buttons, GamePadState>(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, button)));
                }

                Hold(Buttons.DPadRight, 20);
                Hold(Buttons.DPadRight, 20.3);
                Assert.Equal(x + 1, ((IntTupel)cell.GetValue(debugger)).X);
                Hold(Buttons.DPadLeft, 20.6);
                Assert.Equal(x, ((IntTupel)cell.GetValue(debugger)).X);
                Press(Keys.Escape);
            });
        }

        [Fact]
        public void PickupDrawerKeepsNoTextureOfTheFramesItDrew()
        {
            TestEngine.Run(() =>
            {
                Player player = StartGame();
                player.Playfield.ItemManager.AddItem(ItemGenerator.GetItemByName("Wormhole Potion"), player.Position);
                PickupDrawer drawer = new PickupDrawer(player.Tile);
                Show(drawer);
                // The graphics device lists each of its resources until it is disposed.
                System.Collections.IList resources = (System.Collections.IList)typeof(GraphicsDevice)
                    .GetField("_resources", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(GameState.GameEngine.GraphicsDevice);

                drawer.Draw();
                int count = resources.Count;
                for (int i = 0; i < 10; i++)
                    drawer.Draw();

                Assert.True(resources.Count <= count);
                Press(Keys.Escape);
            });
        }
    }
}
