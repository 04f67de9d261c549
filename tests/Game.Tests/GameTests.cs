/*
 * Sets up one background thread that owns the graphics device and the game's static state, and
 * drives the program shell through it. The module initializer points saves at a fresh temporary
 * folder and queues the device creation on that thread. Ready blocks until the creation has run.
 * PrepareData resets the shared statics a test depends on, and StartGame adds a new character on a
 * map on top of that. Run hands a delegate to the device thread and rethrows its exception on the
 * caller, so texture work must go through Run.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Xunit;

using Battlepaths;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Menu;
using Battlepaths.Npcs;
using Battlepaths.Objects;
using Battlepaths.Screens;
using Battlepaths.Screens.Drawers;
using Battlepaths.Sound;
using BpEngine;

// The game keeps its state in static classes, so tests must not run at the same time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// The engine and graphics device the game makes at start-up, made once before any test (the
    /// tests run under Xvfb with ALSOFT_DRIVERS=null): sounds, textures and the drawers need them.
    /// MonoGame makes textures only on the thread that made the device, so that thread stays and
    /// runs the tests that load textures (Run). Saves go to a temporary folder through the storage
    /// stand-in.
    /// </summary>
    internal static class TestEngine
    {
        /// <summary>
        /// Drained in order by the single background thread, so queued actions, device creation
        /// first, run one at a time and never overlap.
        /// </summary>
        private static BlockingCollection<Action> work_;
        /// <summary>
        /// Set only after the device, the engine and the music hookup are assigned; code that skips
        /// Ready may run before GameState.GameEngine exists.
        /// </summary>
        private static ManualResetEventSlim made_;
        /// <summary>
        /// Kept in a static so the Game that owns the graphics device stays referenced for the
        /// whole run.
        /// </summary>
        private static Microsoft.Xna.Framework.Game game_;

#pragma warning disable CA2255
        /// <summary>
        /// Runs once when the test assembly is first touched, before any test class, so the save
        /// folder and the engine thread exist before the first test.
        /// </summary>
        [ModuleInitializer]
#pragma warning restore CA2255
        internal static void Create()
        {
            Environment.SetEnvironmentVariable("GAME_SAVE_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid()));
            work_ = new BlockingCollection<Action>();
            made_ = new ManualResetEventSlim();
            // GetConsumingEnumerable blocks until work arrives; the collection is never completed,
            // so the loop lasts as long as the process.
            Thread thread = new Thread(() => { foreach (Action action in work_.GetConsumingEnumerable()) action(); });
            // A background thread does not keep the test host alive after the last test.
            thread.IsBackground = true;
            thread.Start();
            // Not waited for here: the thread runs this module's code only once its initializer
            // has returned.
            work_.Add(() =>
            {
                // Made on the worker thread, so that thread owns the device that MonoGame ties
                // textures to.
                game_ = new Microsoft.Xna.Framework.Game();
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(game_);
                ((IGraphicsDeviceManager)graphics).CreateDevice();
                Resolution.Init(ref graphics);
                GameState.GameEngine = new Engine(graphics);
                MusicMaster.Game = game_;
                // Released last, so every waiter sees the whole setup in place.
                made_.Set();
            });
        }

        /// <summary>
        /// Waits for the engine and sets the working directory the data paths are relative to.
        /// </summary>
        internal static void Ready()
        {
            // Blocks the first time until the device thread has run the creation action; after
            // that it returns at once.
            made_.Wait();
            // AppContext.BaseDirectory is the test assembly's folder, so relative data paths
            // resolve there whatever directory the runner started in.
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        }

        /// <summary>
        /// The state a new game starts from: the data loaded, the game time, the shared input
        /// devices, no level change under way and the storage device ready.
        /// </summary>
        internal static void PrepareData()
        {
            Ready();
            // A fixed clock of 10 s total and 1 s elapsed, so time-dependent code sees the same
            // values in every test.
            GameState.GameTime = new GameTime(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(1));
            GameState.Keyboard = new KeyboardDevice();
            GameState.Gamepad = new GamepadDevice(PlayerIndex.One);
            GameState.Mouse = new MouseDevice();
            // These statics outlive each test, so leftovers of an earlier level change are cleared
            // here.
            PlayerState.LastLevelChangeTimePoint = 0;
            GameState.LevelChangeInfo = null;
            // Item and realm data are loaded again on every call, so a test starts from the
            // shipped data and not from changes an earlier test made.
            ItemGenerator.Initialize();
            PlayfieldArchive.LoadRealmData();
            StorageDeviceHandling.SetupStorageDevice();
        }

        /// <summary>
        /// A new character on the given map of the shipped realm, as the realm selection starts it.
        /// </summary>
        internal static Player StartGame(int mapId)
        {
            PrepareData();
            Player player = new Player("Rick", "balanced", false);
            PlayerState.Player = player;
            // PlayerState.Player is set before the instance starts, as the realm selection does.
            PlayfieldManager.StartInstance("The Vale", mapId, player);
            return player;
        }

        /// <summary>
        /// Runs the action on the device thread and blocks until it ends. An exception is captured
        /// there and rethrown here with its original stack, so xUnit reports it against the calling
        /// test. A Run called from inside a Run action would wait on the only worker while it is
        /// busy, and never return.
        /// </summary>
        internal static void Run(Action action)
        {
            // Written on the worker and read only after done.Wait, which orders the write before
            // the read.
            ExceptionDispatchInfo error = null;
            using (ManualResetEventSlim done = new ManualResetEventSlim())
            {
                work_.Add(() =>
                {
                    try { action(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            // Null when the action returned normally.
            error?.Throw();
        }
    }

    /// <summary>
    /// The program shell: new characters, saves and settings, the realm menu and the playfield
    /// screen, through SaveGame, GameMenuNavigation and the screens as Game1 joins them.
    /// </summary>
    public class GameTests
    {
        /// <summary>
        /// A fresh Power character, checked against the starting kit that PrepareData's data gives.
        /// </summary>
        [Fact]
        public void NewCharacterStartsWithItsFocusGoldKeysAndPotions()
        {
            TestEngine.PrepareData();
            Player player = new Player("Rick", "Power", false);

            Assert.Equal(AttributeFocus.Power, player.AttributeFocus);
            Assert.Equal(11, player.BaseAttributes.Strength);
            Assert.Equal(1, player.Attributes.Level);
            Assert.Equal(500, player.Gold);
            Assert.Equal(3, player.TreasureKeys);
            Assert.Equal(100, player.SpecialCharge);
            List<Item> items = player.Inventory.Items.Where(i => i != null).ToList();
            int free;
            // GetItemQuantity gives a list of counts for the named item; a single entry of 2 means
            // both starting healing potions are held together.
            Assert.Equal(new List<int> { 2 }, player.Inventory.GetItemQuantity("Minor Healing Potion", out free));
            Assert.Contains(items, i => i.Name == "Wormhole Potion");
            Assert.Contains(items, i => i.Name == "Tiny Firebomb");
            Assert.Contains(items, i => i is EquipableItem);
        }

        /// <summary>
        /// Changes each part a save holds (gold, level, equipment, a skill, a quest and an extra
        /// item), then writes slot 3 and reads it back.
        /// </summary>
        [Fact]
        public void SavedCharacterLoadsBackWithItsItemsQuestsSkillsAndGold()
        {
            TestEngine.PrepareData();
            Player player = new Player("Rick", "Agility", false);
            player.ReceiveGold(250, false, false);
            player.LevelUp(AttributeIncrease.Speed);
            EquipableItem weapon = (EquipableItem)player.Inventory.Items.First(i => i is EquipableItem);
            // The weapon leaves the bag before it is equipped, so the inventory comparison below
            // does not expect it in both places.
            player.Inventory.RemoveItem(weapon);
            EquipableItem replaced = null;
            player.EquipItem(weapon, ref replaced, false);
            player.Skills.Add(5);
            player.QuestManager.TakeQuest(1, 1);
            player.Inventory.AddItem(ItemGenerator.GetItemByName("Stone of Refinement"));

            SaveGame.SaveCharacter(player, 3);
            Player loaded = SaveGame.LoadCharacter(3);

            Assert.Contains(3, SaveGame.GetAvailableSlots());
            // One LevelUp from level 1 gives level 2, which the slot summary shows beside the
            // focus.
            Assert.Contains("Agility, Level 2", SaveGame.GetSaveGameInfo(3));
            Assert.Equal(player.Gold, loaded.Gold);
            Assert.Equal(player.AttributeFocus, loaded.AttributeFocus);
            // Comparing the XML form covers every attribute field without listing them.
            Assert.Equal(player.BaseAttributes.ToXML(false, true), loaded.BaseAttributes.ToXML(false, true));
            Assert.Equal(weapon.Name, loaded.GetEquippedItem(EquipableItemSlot.Weapon).Name);
            Assert.Equal(player.Inventory.Items.Where(i => i != null).Select(i => i.Name).OrderBy(n => n),
                         loaded.Inventory.Items.Where(i => i != null).Select(i => i.Name).OrderBy(n => n));
            Assert.Contains(5, loaded.Skills);
            Assert.True(loaded.QuestManager.IsQuestActive(1, 1));
        }

        [Fact]
        public void StashAndSettingsAreReadBackAsSaved()
        {
            TestEngine.PrepareData();
            Inventory stash = new Inventory(Constants.StashSize);
            stash.AddItem(ItemGenerator.GetItemByName("Wormhole Potion"));
            SaveGame.SaveStash(stash, StashType.PlayerStash);
            // The shared stash needs the shared device, which is set up only here.
            StorageDeviceHandling.SetupSharedStorageDevice();
            Inventory shared = new Inventory(Constants.StashSize);
            shared.AddItem(ItemGenerator.GetItemByName("Tiny Firebomb"));
            SaveGame.SaveStash(shared, StashType.SharedStash);

            GameState.MusicVolume = 30;
            GameState.ShowMisses = false;
            GameState.BattleInfoBehaviour = BattleInfoBehaviour.DontShow;
            SaveGame.SaveSettings();
            // The values are changed before loading, so the asserts prove that LoadSettings
            // restored them and did not just leave them alone.
            GameState.MusicVolume = 100;
            GameState.ShowMisses = true;
            GameState.BattleInfoBehaviour = BattleInfoBehaviour.ShowAlways;
            SaveGame.LoadSettings();

            Assert.Equal("Wormhole Potion", SaveGame.LoadStash(StashType.PlayerStash).Items.First(i => i != null).Name);
            Assert.Equal("Tiny Firebomb", SaveGame.LoadStash(StashType.SharedStash).Items.First(i => i != null).Name);
            // StorageDeviceHandling keeps the shared device in a static, so it is dropped before
            // later tests run.
            StorageDeviceHandling.SharedSaveDevice = null;
            Assert.Equal(30, GameState.MusicVolume);
            Assert.False(GameState.ShowMisses);
            Assert.Equal(BattleInfoBehaviour.DontShow, GameState.BattleInfoBehaviour);
        }

        [Fact]
        public void RealmMenuRefusesARealmBelowItsLevelOrBeforeItsQuest()
        {
            TestEngine.PrepareData();
            GameMenuNavigation navigation = new GameMenuNavigation();
            Player player = new Player("Rick", "Mind", false);
            navigation.StartMainMenu(args => PlayerState.Player = player);
            bool changed;
            navigation.SelectEntry("Create New Character", out changed);
            navigation.SelectEntry("Mind", out changed);
            // The first realm's requirements are changed in place below and reset at the end.
            Realm realm = PlayfieldArchive.GetRealmList()[0];

            realm.RequiredLevel = 5;
            navigation.SelectEntry(navigation.GetMenuEntries()[0], out changed);
            Assert.True(navigation.IsEntryDeactivated(realm.Name));
            Assert.StartsWith("Must be Level 5", navigation.GetEntryDescription(realm.Name));

            realm.RequiredLevel = 0;
            realm.RequiredQuestSeries = 1;
            // Going back and making the same selections rebuilds the realm list, so it shows the
            // changed requirement.
            navigation.SelectBack();
            navigation.SelectEntry("Create New Character", out changed);
            navigation.SelectEntry("Mind", out changed);
            navigation.SelectEntry(navigation.GetMenuEntries()[0], out changed);
            Assert.True(navigation.IsEntryDeactivated(realm.Name));

            Battlepaths.Questing.QuestManager quests = player.QuestManager;
            quests.TakeQuest(1, 1);
            // The taken quest is added to CompletedQuests directly, without playing it; the last
            // assert shows that this is enough for the realm's quest requirement.
            quests.CompletedQuests.Add(quests.ActiveQuests[0]);
            navigation.SelectBack();
            navigation.SelectEntry("Create New Character", out changed);
            navigation.SelectEntry("Mind", out changed);
            navigation.SelectEntry(navigation.GetMenuEntries()[0], out changed);
            Assert.False(navigation.IsEntryDeactivated(realm.Name));
            // Reset so later tests see the realm without a quest requirement.
            realm.RequiredQuestSeries = 0;
        }

        [Fact]
        public void PlayfieldScreenDrawsTheVillageAndTheDungeon()
        {
            // Drawing makes textures and render targets, so it has to run on the device thread.
            TestEngine.Run(() =>
            {
                TestEngine.PrepareData();
                Player player = new Player("Rick", "Damage", false);
                PlayerState.Player = player;
                PlayfieldScreen screen = new PlayfieldScreen(13, 9, 80, player);
                GameState.PlayfieldScreen = screen;
                Engine engine = GameState.GameEngine;
                engine.PushGameScreen(screen);
                try
                {
                    foreach (int mapId in new[] { 1, 2 })
                    {
                        PlayfieldManager.StartInstance("The Vale", mapId, player);
                        // Set after StartInstance, so the update treats the player as on the
                        // playfield.
                        PlayerState.PlayerOnPlayfield = true;
                        engine.Update(GameState.GameTime);
                        // BeginDraw comes before Engine.Draw, as in each frame of the game.
                        Resolution.BeginDraw();
                        engine.Draw(GameState.GameTime);

                        // The view is drawn into the screen's render target first. The placeholder
                        // sheets fill each cell with one colour: creatures red, NPCs blue, objects orange.
                        RenderTarget2D target = (RenderTarget2D)typeof(PlayfieldScreen)
                            .GetField("renderTarget_", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
                        // GetData copies the target row by row, so pixel (x, y) is at index y *
                        // Width + x.
                        Color[] pixels = new Color[target.Width * target.Height];
                        target.GetData(pixels);
                        Playfield playfield = PlayfieldManager.ActivePlayfield;
                        Func<IntTupel, Color> colourOnTile = position =>
                        {
                            IntTupel t = playfield.Map.GetTile(position).GetTilePositionOnRenderTarget();
                            // Samples the middle of the tile's 80-pixel cell: tile (2, 1) on the
                            // target reads x = 200, y = 120, which is index 120 * Width + 200.
                            return pixels[(t.Y * 80 + 40) * target.Width + t.X * 80 + 40];
                        };

                        Assert.Equal(new Color(210, 40, 40), colourOnTile(player.Position));
                        // Only creatures inside the screen corners are checked, since only that
                        // part of the map is drawn on the target.
                        foreach (CreatureBase c in playfield.CreatureManager.GetCreatures(playfield.ScreenUpperLeft, playfield.ScreenLowerRight))
                            Assert.Equal(c is NpcBase ? new Color(40, 190, 210) : new Color(210, 40, 40), colourOnTile(c.Position));
                        foreach (ObjectLocation o in playfield.ObjectManager.GetObjectLocations(playfield.ScreenUpperLeft, playfield.ScreenLowerRight))
                        {
                            // Objects with no animation are skipped; only animated ones are
                            // expected in orange.
                            if (o.Object.Animation != null)
                                Assert.Equal(new Color(220, 130, 40), colourOnTile(o.Position));
                        }
                    }
                }
                finally
                {
                    // Runs even when an assert fails, because the engine and GameState are static
                    // and would otherwise go on updating and drawing this screen in later tests.
                    screen.Exit();
                    engine.PopGameScreen();
                    PlayerState.PlayerOnPlayfield = false;
                    GameState.PlayfieldScreen = null;
                    GameState.MessageDrawer = null;
                }
            });
        }
    }
}
