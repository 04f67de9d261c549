/*
 * Runs the game: it sets up the window and timing, builds the engine and the splash and menu
 * screens, and then drives everything from Update through a few flags set by callbacks and input
 * events. The splash screen's start callback records the player and sets startMainMenu_, the menu
 * screen fills gameMenuNavigation_.Parameters, and UpdateGameMenu reads them back through
 * CheckSettings while the menu runs and ProcessMenuParameters once it stops. Starting a realm goes
 * InitializeGameStart, then the loading screen, then RealmLoadingCallback, then
 * StartPlayfieldScreen. BeginRun is also the reset path: sign-out, reset and return-to-menu all
 * rebuild state by calling it again.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Input;
using System.Windows.Forms;

using BpEngine;

using Battlepaths.Sound;
using Battlepaths.Items;
using Battlepaths.Screens;
using Battlepaths.Creatures;
using Battlepaths.Util;
using Battlepaths.Menu;
using Battlepaths.Objects;

namespace Battlepaths
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Set in the constructor and passed by ref to Resolution and to the Engine, so all three
        /// share one manager.
        /// </summary>
        GraphicsDeviceManager graphicsDeviceManager_;
        /// <summary>
        /// Created anew on each InitializeGameStart; its callback, RealmLoadingCallback, pops it
        /// again.
        /// </summary>
        RealmLoadingScreen realmLoadingScreen_;
        /// <summary>
        /// False until a start press or quick start creates the input devices; Update and both
        /// input handlers skip device work until then.
        /// </summary>
        bool inputHandlingInitialized_;
        /// <summary>
        /// Null until RealmLoadingCallback builds it for the loaded player; OpenInventory and
        /// UpdateGameMenu push, close or look for this instance.
        /// </summary>
        InventoryScreen inventoryScreen_;
        MenuScreen menuScreen_;
        /// <summary>
        /// Set by PlayerSignedOut and consumed once in Update.
        /// </summary>
        bool showPlayerSignedOffWarning_;
        SplashScreen splashScreen_;
        /// <summary>
        /// Set by the splash callback or a return to the main menu, so the menu opens from inside
        /// Update and not from the event itself.
        /// </summary>
        bool startMainMenu_;
        /// <summary>
        /// Stays false until the save device is ready; Update returns early each frame until then.
        /// </summary>
        bool settingsLoaded_;
        Menu.GameMenuNavigation gameMenuNavigation_;
        /// <summary>
        /// True from InitializeGameStart until RealmLoadingCallback; while set, UpdateGameMenu does
        /// nothing and a pending Realm parameter cannot start the realm a second time.
        /// </summary>
        bool waitingForLoadingScreen_;
        /// <summary>
        /// True while a menu screen was pushed and its result is still to be handled;
        /// UpdateGameMenu polls the menu only while this is set.
        /// </summary>
        bool waitingForMenu_;

        public Game1()
        {
            // Read from Windows Forms once at startup, so a change to the system setting while the
            // game runs is not picked up.
            GameState.SwappedMouseButtons = SystemInformation.MouseButtonsSwapped;

            graphicsDeviceManager_ = new GraphicsDeviceManager(this);
            Content.RootDirectory="Content";

            Resolution.Init(ref graphicsDeviceManager_);
            // Content is laid out for 1280x720, and the window starts at that size until
            // SetupScreen applies the saved fullscreen setting.
            Resolution.SetVirtualResolution(1280,720);
            Resolution.SetResolution(1280,720,false);
            // With a fixed step of 1/120 s, XNA aims to call Update 120 times a second, about 8.33
            // ms per step, while drawing stays synced to the vertical retrace.
            IsFixedTimeStep=true;
            graphicsDeviceManager_.SynchronizeWithVerticalRetrace=true;
            GameState.TrialMode=false;
            TargetElapsedTime=TimeSpan.FromSeconds(1.0 / 120);
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            ItemGenerator.Initialize();
            // XNA calls LoadContent before BeginRun, so the engine exists by the time BeginRun
            // pushes the splash screen.
            GameState.GameEngine=new Engine(graphicsDeviceManager_);

            // The splash screen calls StartPressDetected with the index of the pad or player that
            // pressed start.
            splashScreen_=new SplashScreen(StartPressDetected);
            gameMenuNavigation_=new Menu.GameMenuNavigation();
            menuScreen_=new MenuScreen(gameMenuNavigation_);

            // Subscribed once here, so calling BeginRun again for a reset does not add a second
            // handler.
            SignedInGamer.SignedOut+=PlayerSignedOut;
        }

        /// <summary>
        /// Resets global and player state, reloads realm data and storage, and shows the splash
        /// screen again; Update calls it for a game reset and for a return to the main menu.
        /// </summary>
        protected override void BeginRun()
        {
            GameState.Initialize();
            PlayerState.Initialize();

            PlayfieldManager.FreeActiveMap();
            PlayfieldArchive.LoadRealmData();

            // Cleared before SetupStorageDevice so a new device has to be chosen after every
            // reset.
            StorageDeviceHandling.SharedSaveDevice = null;

            SfxMaster.Initialize();
            Sound.MusicMaster.Game=this;

            SetupScreen();
            IsMouseVisible=true;

            StorageDeviceHandling.SetupStorageDevice();

            GameState.GameEngine.PushGameScreen(splashScreen_);
        }

        /// <summary>
        /// Builds fresh keyboard, gamepad and mouse devices bound to the given player and hooks
        /// this class's handlers to them. Services are added only while one of the two types is
        /// missing; on later calls GameState gets the new devices while the container keeps what it
        /// already holds.
        /// </summary>
        private void InitializeInputHandling(PlayerIndex playerIndex)
        {
            GameState.Keyboard=new KeyboardDevice();
            GameState.Keyboard.KeyPressed+=KeyPressDetectedGame;
            GameState.Gamepad=new GamepadDevice(playerIndex);
            GameState.Gamepad.ButtonPressed+=ButtonPressDetectedGame;
            GameState.Mouse=new MouseDevice();

            if(GameState.GameEngine.Services.GetService(typeof(KeyboardDevice))==null ||
                GameState.GameEngine.Services.GetService(typeof(GamepadDevice))==null)
            {
                GameState.GameEngine.Services.AddService(typeof(KeyboardDevice),GameState.Keyboard);
                GameState.GameEngine.Services.AddService(typeof(GamepadDevice),GameState.Gamepad);
            }

            inputHandlingInitialized_=true;
        }

        /// <summary>
        /// Fullscreen takes the primary display's current mode, for example 1920x1080, while
        /// windowed mode stays at 1280x720; it runs again after settings load and on each
        /// fullscreen toggle.
        /// </summary>
        private static void SetupScreen()
        {
            int height,width;

            width=GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Width;
            height=GraphicsAdapter.DefaultAdapter.CurrentDisplayMode.Height;

            // Fullscreen uses the size of the primary display; windowed is fixed at 1280x720.
            if(GameState.FullScreen)
            {
                Resolution.SetResolution(width,height,GameState.FullScreen);
            }
            else
            {
                Resolution.SetResolution(1280,720,GameState.FullScreen);
            }
        }

        /// <summary>
        /// Builds the main menu entries with the slot callback and shows the menu through the same
        /// checks as the pause menu.
        /// </summary>
        private void StartMainMenu()
        {
            gameMenuNavigation_.StartMainMenu(GameMenuSlotSelectionCallback);
            ShowUpMenu();
        }

        /// <summary>
        /// Runs from the splash screen; it only sets startMainMenu_, and Update opens the menu on
        /// its next frame.
        /// </summary>
        protected void StartPressDetected(PlayerIndex playerIndex)
        {
            InitializeInputHandling(playerIndex);

            GameState.PlayerIndex=playerIndex;
            startMainMenu_=true;
        }

        /// <summary>
        /// Starts a realm and map directly with a fixed test character, without the menus, and goes
        /// through the same loading path as a normal start.
        /// </summary>
        protected void StartUpQuickGame(string realm, int mapId)
        {
            InitializeInputHandling(PlayerIndex.One);

            GameState.PlayerIndex=PlayerIndex.One;
            StorageDeviceHandling.SetupStorageDevice();

            Attributes attributes=new Attributes(18,20,14,14,14,33,10,100,200);
            PlayerState.Player=new Battlepaths.Creatures.Player(1,1,Battlepaths.Creatures.Sizes.Standard,"Rick","GoodGuys",attributes,true,true,"Testing");
            PlayerState.Player.ReceiveGold(644190,false,false);

            PlayerState.Player=PlayerState.Player;

            PlayerState.Player.Inventory.AddItem(ItemGenerator.GetItemByName("Bat Essence"));

            // LevelChangeInfo carries the start position to RealmLoadingCallback, which hands it
            // to StartPlayfieldScreen, where it is cleared.
            GameState.LevelChangeInfo=new LevelChangeInfo(realm, 0, mapId, null, false);

            InitializeGameStart();
        }

        /// <summary>
        /// Called every frame while the menu runs and applies a changed setting at once. Each
        /// handled setting clears the whole Parameters dictionary, so later checks in the same call
        /// find nothing and at most one cleared setting is applied per call.
        /// </summary>
        private void CheckSettings()
        {
            if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.MusicSetting))
            {
                // The value is parsed as an int; a music setting of 40 gives a media volume of
                // 0.4, and 0 turns the music master off.
                int music=int.Parse(gameMenuNavigation_.Parameters[MenuParameter.MusicSetting]);

                GameState.MusicVolume=music;
                MediaPlayer.Volume=music / 100.0f;

                bool playerActive=(music > 0);
                // MusicMaster.Active is written only when it changes, so moving between two
                // non-zero volumes does not toggle it.
                if(playerActive!=MusicMaster.Active)
                {
                    MusicMaster.Active=playerActive;
                }

                gameMenuNavigation_.Parameters.Clear();
            }

            if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.SfxSetting))
            {
                SfxMaster.Active=(gameMenuNavigation_.Parameters[MenuParameter.SfxSetting]=="On" ? true : false);

                gameMenuNavigation_.Parameters.Clear();
            }
            if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.LargeMessageFont))
            {
                GameState.LargeMessageFont=(gameMenuNavigation_.Parameters[MenuParameter.LargeMessageFont]=="On" ? true : false);

                gameMenuNavigation_.Parameters.Clear();
            }
            if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.ShowMisses))
            {
                GameState.ShowMisses=(gameMenuNavigation_.Parameters[MenuParameter.ShowMisses]=="On" ? true : false);

                gameMenuNavigation_.Parameters.Clear();
            }
            if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.ShowRequirements))
            {
                GameState.ShowRequirements=(gameMenuNavigation_.Parameters[MenuParameter.ShowRequirements]=="On" ? true : false);

                gameMenuNavigation_.Parameters.Clear();
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.Fullscreen))
            {
                ToggleFullscreen();

                gameMenuNavigation_.Parameters.Clear();
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.BattleInfo))
            {
                // This branch does not clear Parameters, so the same value is applied again on
                // each frame while the key stays present.
                switch(gameMenuNavigation_.Parameters[MenuParameter.BattleInfo])
                {
                    case "On":
                        GameState.BattleInfoBehaviour=Screens.Drawers.BattleInfoBehaviour.ShowAlways;
                        break;

                    case "Auto":
                        GameState.BattleInfoBehaviour=Screens.Drawers.BattleInfoBehaviour.AutoShow;
                        break;

                    case "Off":
                        GameState.BattleInfoBehaviour=Screens.Drawers.BattleInfoBehaviour.DontShow;
                        break;
                }
            }


            // Copied on every call, so the drawer follows GameState even when no setting changed.
            Screens.Drawers.BattleInfo.DrawBehaviour=GameState.BattleInfoBehaviour;
        }


        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // Resolution.BeginDraw runs before the engine draws so the engine's drawing is set up
            // for the virtual 1280x720 layout.
            Resolution.BeginDraw();
            
            GameState.GameEngine.Draw(gameTime);

            base.Draw(gameTime);
        }

        /// <summary>
        /// Called by the main menu when a save slot is chosen; it stores the slot and then loads
        /// the saved character or builds a new one. Creating needs both CreateCharacter and Focus;
        /// with a slot but neither case set, only the slot is stored and the player is left as it
        /// was.
        /// </summary>
        private void GameMenuSlotSelectionCallback(MenuEntrySelectionCallbackArgs args)
        {
            Dictionary<MenuParameter,string> parameters=gameMenuNavigation_.Parameters;

            if(parameters.ContainsKey(MenuParameter.Slot))
            {
                GameState.GameInfo.SaveGameSlot=Convert.ToInt32(parameters[MenuParameter.Slot]);

                if(parameters.ContainsKey(MenuParameter.LoadCharacter))
                {
                    GameState.StartupTutorial=false;
                    PlayerState.Player=SaveGame.LoadCharacter(GameState.GameInfo.SaveGameSlot);
                }
                else if(parameters.ContainsKey(MenuParameter.CreateCharacter) && parameters.ContainsKey(MenuParameter.Focus))
                {
                    // New characters start with the tutorial and loaded ones skip it.
                    GameState.StartupTutorial=true;
                    PlayerState.Player=new Battlepaths.Creatures.Player("Rick",gameMenuNavigation_.Parameters[MenuParameter.Focus],false);
                }
            }
        }

        /// <summary>
        /// Passed to the credits screen; it pops two screens off the engine stack and then reopens
        /// the menu through ShowUpMenu.
        /// </summary>
        void HideCreditsCallback()
        {
            GameState.GameEngine.PopGameScreen();
            GameState.GameEngine.PopGameScreen();

            ShowUpMenu();
        }

        /// <summary>
        /// Builds the playfield screen once and reuses it afterwards, clears two screens off the
        /// stack, and shows the realm loading screen, whose callback finishes the start.
        /// </summary>
        private void InitializeGameStart()
        {
            if(GameState.PlayfieldScreen==null)
            {
                // Built only on first use; after a reset it is kept, and it is constructed with
                // the player current at that time.
                GameState.PlayfieldScreen=new PlayfieldScreen(Constants.ViewportTileWidth,Constants.ViewportTileHeight,Constants.TileSize,PlayerState.Player);
            }

            PlayerState.Player = PlayerState.Player;

            GameState.GameEngine.PopGameScreen();
            GameState.GameEngine.PopGameScreen();

            realmLoadingScreen_=new RealmLoadingScreen(RealmLoadingCallback);
            GameState.GameEngine.PushGameScreen(realmLoadingScreen_);

            // Blocks menu handling until RealmLoadingCallback clears it.
            waitingForLoadingScreen_=true;
        }

        /// <summary>
        /// Only acts on the player's turn and below the level cap; it adds exactly the XP missing
        /// to the current level's limit, so with a limit of 1000 and 640 XP it adds 360, then shows
        /// the level-up screen.
        /// </summary>
        private static void InstantLevelUpCheat()
        {
            if(PlayerState.Player.HasTurn && PlayerState.Player.Attributes.Level < Constants.MaxCharacterLevel)
            {
                PlayerState.LevelUpPending=true;

                long xpLeft = Constants.XpLimits[PlayerState.Player.Attributes.Level]- PlayerState.Player.EXP;
                PlayerState.Player.EXP += xpLeft;
                GameState.GameEngine.PushGameScreen(new LevelUpScreen(PlayerState.Player));
            }
        }

        /// <summary>
        /// Opens the inventory only on the playfield and when no other mode (busy, tile selection,
        /// menu, level-up) is active and the inventory is not already shown.
        /// </summary>
        private void OpenInventory()
        {
            if(PlayerState.PlayerOnPlayfield && 
              !PlayerState.PlayerBusy && 
              !PlayerState.PlayerSelectingTile &&
              !PlayerState.PlayerInMenu &&
              !GameState.GameEngine.GameScreens.Contains(inventoryScreen_) && 
              !PlayerState.LevelUpPending)
            {
                GameState.GameEngine.PushGameScreen(inventoryScreen_);
            }
            else if(GameState.YSwitchToInventory)
            {
                GameState.GameEngine.PushGameScreen(inventoryScreen_);
            }
        }

        /// <summary>
        /// Reacts only when the signed-out gamer is the one playing; Update then resets the game
        /// through BeginRun on its next frame.
        /// </summary>
        private void PlayerSignedOut(object sender, SignedOutEventArgs args)
        {
            if(args.Gamer.PlayerIndex==GameState.PlayerIndex)
            {
                showPlayerSignedOffWarning_=true;
                GameState.GameReset=true;
            }
        }

        private void PlayerSignedOutMessage(IAsyncResult r)
        {
            Guide.EndShowMessageBox(r);
        }

        /// <summary>
        /// Handles the menu's choice once the menu has stopped; the branches are checked in order
        /// and only the first match runs.
        /// </summary>
        private void ProcessMenuParameters()
        {
            // The realm keeps waitingForMenu_ set; waitingForLoadingScreen_ then blocks
            // UpdateGameMenu, and StartPlayfieldScreen clears waitingForMenu_ when the realm is
            // running.
            if(!waitingForLoadingScreen_ && gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.Realm))
            {
                GameState.LevelChangeInfo=new LevelChangeInfo(gameMenuNavigation_.Parameters[MenuParameter.Realm], 0, 1, null, false);
                InitializeGameStart();
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.ShowCredits))
            {
                // Cleared before pushing credits so the next frame falls through to the final
                // branch and stops waiting for the menu.
                gameMenuNavigation_.Parameters.Clear();
                GameState.GameEngine.PushGameScreen(new CreditsScreen(HideCreditsCallback));
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.ShowHelp))
            {
                GameState.GameEngine.PushGameScreen(new HelpScreen());
                waitingForMenu_=false;
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.SaveAndQuit))
            {
                gameMenuNavigation_.Parameters.Clear();
                GameState.SaveGameTrigger=true;
                GameState.ReturnToMainMenuTrigger=true;
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.PurchaseFullGame))
            {
                gameMenuNavigation_.Parameters.Clear();
                PurchaseFullGame();
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.QuitToMenu))
            {
                gameMenuNavigation_.Parameters.Clear();
                GameState.ReturnToMainMenuTrigger=true;
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.QuitGame))
            {
                // Exit ends the game loop; nothing here saves before it.
                Exit();
            }
            else if(gameMenuNavigation_.Parameters.ContainsKey(MenuParameter.Respawn))
            {
                GameState.PlayfieldScreen.RespawnPlayer();
                waitingForMenu_=false;
            }
            else
            {
                waitingForMenu_=false;
            }
        }

        /// <summary>
        /// Opens the marketplace for the current player; any exception from the call is caught and
        /// dropped, so the game keeps running either way.
        /// </summary>
        private void PurchaseFullGame()
        {
            try
            {
                Guide.ShowMarketplace(GameState.PlayerIndex);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Finishes a start once loading is done: it clears the waiting flag, replaces the loading
        /// screen with the playfield, and then builds the inventory and loads and patches the
        /// stash.
        /// </summary>
        private void RealmLoadingCallback()
        {
            waitingForLoadingScreen_=false;            
            GameState.GameEngine.PopGameScreen();            
            StartPlayfieldScreen(GameState.LevelChangeInfo);

            // Built after the playfield starts so it wraps the player that is actually on the map.
            inventoryScreen_=new InventoryScreen(PlayerState.Player);
            GameState.StashContent=SaveGame.LoadStash(StashType.PlayerStash);
            Patching.PatchStash(StashType.PlayerStash);
        }

        private void ShowPlayerSignedOffMessage()
        {
        }

        /// <summary>
        /// Opens the main or in-game menu only if it is not already shown and the player is not
        /// busy, selecting a tile or in a shop. Off the playfield it builds the main menu; on it,
        /// for a living player, the in-game menu, passing true when no hostile is present.
        /// </summary>
        private void ShowUpMenu()
        {
            if(!GameState.GameEngine.GameScreens.Contains(menuScreen_))
            {
                if(PlayerState.PlayerIsOnTurn || !PlayerState.PlayerOnPlayfield || PlayerState.LevelUpPending==false)
                {
                    if(!PlayerState.PlayerBusy && !PlayerState.PlayerSelectingTile && !PlayerState.PlayerInShop)
                    {
                        if(!PlayerState.PlayerOnPlayfield)
                        {
                            gameMenuNavigation_.StartMainMenu(GameMenuSlotSelectionCallback);
                        }
                        else if(PlayerState.PlayerOnPlayfield && !PlayerState.Player.IsDead)
                        {
                            gameMenuNavigation_.StartIngameMenu(!(PlayfieldManager.ActivePlayfield.CheckHostilePresence()));
                        }

                        // In inventory or stash the menu entries are built but the screen is not
                        // pushed, and waitingForMenu_ is left unchanged.
                        if(!PlayerState.PlayerInInventory && !PlayerState.PlayerInStash)
                        {
                            GameState.GameEngine.PushGameScreen(menuScreen_);
                            waitingForMenu_=true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Pushes the playfield screen and starts the map for the given realm and level;
        /// LevelChangeInfo is then cleared, so callers must read it before this runs.
        /// </summary>
        private void StartPlayfieldScreen(LevelChangeInfo startLevelInfo)
        {
            GameState.GameEngine.PushGameScreen(GameState.PlayfieldScreen);
            PlayfieldManager.StartInstance(startLevelInfo.Realm, startLevelInfo.DestinationLevel, PlayerState.Player);

            // Set before the inventory screen exists; RealmLoadingCallback builds it right after
            // this returns.
            PlayerState.PlayerOnPlayfield=true;
            waitingForMenu_=false;
            GameState.LevelChangeInfo=null;

            PlayerState.Player.SetupAnimationSprite(false,true);
        }

        /// <summary>
        /// Draws one frame, copies the back buffer into an int array of width times height pixels,
        /// 921600 at 1280x720, and writes it to the given name with ".png" appended.
        /// </summary>
        private void TakeScreenshot(string filename)
        {
            int w=GraphicsDevice.PresentationParameters.BackBufferWidth;
            int h=GraphicsDevice.PresentationParameters.BackBufferHeight;

            Draw(new GameTime());
            int[] backBuffer=new int[w * h];
            GraphicsDevice.GetBackBufferData<int>(backBuffer);

            using(Texture2D texture=new Texture2D(GraphicsDevice,w,h,false,GraphicsDevice.PresentationParameters.BackBufferFormat))
            {
                texture.SetData<int>(backBuffer);
                using(Stream stream=File.Create(filename + ".png"))
                    texture.SaveAsPng(stream,w,h);
            }
        }

        /// <summary>
        /// Flips the stored flag and reapplies the screen size; SetupScreen then picks the display
        /// size or 1280x720.
        /// </summary>
        private static void ToggleFullscreen()
        {
            GameState.FullScreen=!GameState.FullScreen;
            SetupScreen();
        }

        /// <summary>
        /// Each frame updates storage, waits for the settings, handles a reset, opens a pending
        /// main menu, and then runs exactly one of: return to the main menu, save, or the normal
        /// input and engine update.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            StorageDeviceHandling.Update(gameTime);

            if(!settingsLoaded_)
            {
                if(!StorageDeviceHandling.PlayerSaveDevice.IsReady)
                {
                    // Returning here skips input, menus and the engine until the player's save
                    // device is ready.
                    return;
                }
                else
                {
                    SaveGame.LoadSettings();
                    settingsLoaded_=true;

                    // Reapplied because the loaded settings can change the fullscreen flag.
                    SetupScreen();
                }
            }

            if(GameState.GameReset)
            {
                if(GameState.GameEngine.GameScreens.Contains(menuScreen_))
                {
                    // The menu screen is closed before BeginRun pushes the splash screen again.
                    menuScreen_.Exit();
                }

                BeginRun();

                GameState.GameReset=false;
                // The storage wait flag is cleared after BeginRun so a reset does not keep waiting
                // for a device.
                StorageDeviceHandling.WaitingForSaveDevice=false;
                return;
            }

            if(startMainMenu_)
            {
                startMainMenu_=false;
                StartMainMenu();
            }

            if(showPlayerSignedOffWarning_)
            {
                ShowPlayerSignedOffMessage();
                showPlayerSignedOffWarning_=false;
            }

            // A pending save comes first: when both triggers are set, this frame saves and the
            // return happens on the next one.
            if(GameState.ReturnToMainMenuTrigger && !GameState.SaveGameTrigger)
            {
                GameState.ReturnToMainMenuTrigger=false;
                startMainMenu_=true;

                // Sets startMainMenu_ before BeginRun, so the next frame opens the main menu
                // straight away.
                BeginRun();
            }
            else if(GameState.SaveGameTrigger)
            {
                GameState.SaveGameTrigger=false;

                SaveGame.SaveCharacterAndStash();
            }
            else
            {
                if(inputHandlingInitialized_)
                {
                    GameState.Keyboard.Update();
                    GameState.Gamepad.Update();
                    GameState.Mouse.Update();
                }
                UpdateGameMenu();

                GameState.GameTime=gameTime;
                GameState.GameEngine.Update(gameTime);

                // always update the music master
                Sound.MusicMaster.Update();
                // Cleared after the engine has run, so the next frame starts with no move unless
                // input sets one again.
                PlayerState.MoveCommand=MoveCommand.None;

                base.Update(gameTime);
            }
        }

        /// <summary>
        /// Skipped while a realm is loading. A dead player on the playfield gets the dead menu,
        /// with any open inventory closed first; otherwise a pending level-up opens the level-up
        /// screen once the player may act.
        /// </summary>
        private void UpdateGameMenu()
        {
            if(!waitingForLoadingScreen_)
            {
                if(PlayerState.Player != null && PlayerState.PlayerOnPlayfield && PlayerState.Player.IsDead &&
                    !GameState.GameEngine.GameScreens.Contains(menuScreen_))
                {
                    gameMenuNavigation_.StartDeadMenu();

                    if(GameState.GameEngine.GameScreens.Contains(inventoryScreen_))
                    {
                        inventoryScreen_.CleanUp();
                        inventoryScreen_.Exit();

                        GameState.GameEngine.PopGameScreen();
                    }

                    GameState.GameEngine.PushGameScreen(menuScreen_);
                    waitingForMenu_=true;
                }

                if(waitingForMenu_)
                {
                    // Settings apply live while the menu runs; the menu's choice is handled only
                    // after it stops.
                    if(menuScreen_.Running)
                    {
                        CheckSettings();
                    }

                    if(!menuScreen_.Running)
                    {
                        ProcessMenuParameters();
                    }
                }
                else if(PlayerState.Player!=null && PlayerState.Player.HasTurn && PlayerState.PlayerMayMove() && PlayerState.LevelUpPending)
                {
                    LevelUpScreen levelUpScreen=new LevelUpScreen(PlayerState.Player);
                    GameState.GameEngine.PushGameScreen(levelUpScreen);
                }
            }
        }


        public void KeyPressDetectedGame(object sender, InputDeviceEventArgs<Keys,KeyboardState> e)
        {
            if(!inputHandlingInitialized_)
            {
                return;
            }

            if(e.State.IsKeyDown(Keys.Up))
            {
                PlayerState.MoveCommand=MoveCommand.Up;
            }
            else if(e.State.IsKeyDown(Keys.Down))
            {
                PlayerState.MoveCommand=MoveCommand.Down;
            }
            else if(e.State.IsKeyDown(Keys.Left))
            {
                PlayerState.MoveCommand=MoveCommand.Left;
            }
            else if(e.State.IsKeyDown(Keys.Right))
            {
                PlayerState.MoveCommand=MoveCommand.Right;
            }
            else if(e.State.IsKeyDown(Keys.I))
            {
                OpenInventory();
            }
            else if(e.State.IsKeyDown(Keys.Y))
            {
                if(GameState.YSwitchToInventory)
                {
                    OpenInventory();
                }
            }
            else if(e.State.IsKeyDown(Keys.Escape))
            {
                // Escape opens the pause menu only on the playfield; before that the main menu is
                // driven by the menu screen itself.
                if(PlayerState.PlayerOnPlayfield)
                {
                    ShowUpMenu();
                }
            }
        }

        /// <summary>
        /// Gamepad handler with the same order and rules as the keyboard, where Back opens the
        /// inventory and Start opens the menu.
        /// </summary>
        public void ButtonPressDetectedGame(object sender, InputDeviceEventArgs<Buttons,GamePadState> e)
        {
            if(!inputHandlingInitialized_)
            {
                return;
            }

            if(e.State.IsButtonDown(Buttons.DPadUp))
            {
                PlayerState.MoveCommand=MoveCommand.Up;
            }
            else if(e.State.IsButtonDown(Buttons.DPadDown))
            {
                PlayerState.MoveCommand=MoveCommand.Down;
            }
            else if(e.State.IsButtonDown(Buttons.DPadLeft))
            {
                PlayerState.MoveCommand=MoveCommand.Left;
            }
            else if(e.State.IsButtonDown(Buttons.DPadRight))
            {
                PlayerState.MoveCommand=MoveCommand.Right;
            }
            else if(e.State.IsButtonDown(Buttons.Back))
            {
                OpenInventory();
            }
            else if(e.State.IsButtonDown(Buttons.Y))
            {
                if(GameState.YSwitchToInventory)
                {
                    OpenInventory();
                }
            }
            else if(e.State.IsButtonDown(Buttons.Start))
            {
                if(PlayerState.PlayerOnPlayfield)
                {
                    ShowUpMenu();
                }
            }
        }
    }
}
