/*
 * Runs the main in-game playfield screen. Each update advances creature turns and the player's
 * queued action while nothing blocks them, then compares the player's position with the last one
 * seen to recompute the visible map area and drive a timed one-tile transition. Drawing renders
 * the layered scene into an off-screen render target, and base.Draw then draws the components,
 * among them the ViewportDrawer built around that target. Keyboard and gamepad handlers turn
 * presses, holds and releases into the player's NextActionCommand string, which PlayerTakeAction
 * consumes when the player has the turn. Every level change event rebuilds all components through
 * InitializePlayfield, and Exit undoes the subscriptions and clears the components.
 */
using System;
using System.Linq;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

using Battlepaths.Creatures;
using Battlepaths.Screens.Drawers;
using Battlepaths.Sound;
using Battlepaths.Specials;
using Battlepaths.Util;

#pragma warning disable 612, 618

namespace Battlepaths.Screens
    {
    public class PlayfieldScreen : GameScreen
        {
        /// <summary>
        /// Milliseconds spent in the current tile transition; set to zero when a transition starts
        /// and again when it ends.
        /// </summary>
        private double tileTransitionTimePassed_;
        /// <summary>
        /// Scene target, created in OnPush only while null and so reused on later pushes;
        /// SetupComponents hands it to the ViewportDrawer.
        /// </summary>
        RenderTarget2D renderTarget_;
        /// <summary>
        /// Makes the next UpdateDrawingVariables recompute the rendered map area even if the player
        /// did not move; cleared right after that recompute.
        /// </summary>
        bool forceRenderUpdate_;
        DropInfoDrawer dropInfoDrawer_;
        BattleInfo turnInfoDrawer_;
        ViewportDrawer viewportDrawer_;

        private LiveDebugger liveDebugger_ = new LiveDebugger();

        /// <summary>
        /// Keeps the input handlers from being subscribed twice, since InitializePlayfield runs on
        /// every level change; Exit clears it after unsubscribing.
        /// </summary>
        private bool inputHandlingInitialized_;
        /// <summary>
        /// True while a direction is held and the repeat clock runs; any direction key or button
        /// release clears it.
        /// </summary>
        private bool keyHoldClocking_;
        /// <summary>
        /// Game time at which the current hold began or at which the last repeated command was
        /// issued.
        /// </summary>
        private TimeSpan startHoldKeyTime_;

        /// <summary>
        /// Only checks that the three sizes are positive; none of them is stored. Subscribing to
        /// LevelChangedEvent is what later builds the components, because the handler calls
        /// InitializePlayfield.
        /// </summary>
        public PlayfieldScreen(int width, int height, int tileSize, Player p)
            {
            if( width < 1 || height < 1 || tileSize < 1 )
                {
                throw new Exception("PlayfieldDrawer: wrong playfield dimensions.");
                }

            // The player is kept in the shared PlayerState, which the rest of this screen and its
            // handlers read.
            PlayerState.Player = p;
            PlayfieldManager.LevelChangedEvent += LevelChangeEvent;
            }

        public override void Draw()
            {
            // Off the playfield nothing is drawn, including the components that base.Draw would
            // draw.
            if( !PlayerState.PlayerOnPlayfield )
                {
                return;
                }

            // The scene and the manually drawn components go into renderTarget_. Setting the
            // target back to null returns drawing to the back buffer, where base.Draw draws the
            // auto-drawn components.
            Engine.GraphicsDevice.SetRenderTarget(renderTarget_);
            Engine.GraphicsDevice.Clear(Color.Black);

            DrawScene();

            DrawDynamicComponents();

            Engine.GraphicsDevice.SetRenderTarget(null);
            Engine.GraphicsDevice.Clear(Color.Black);

            Resolution.ResetViewport();

            base.Draw();
            }

        /// <summary>
        /// Draws the components that have AutoDraw off and are not handled in DrawScene: any
        /// component named "PickupDrawer", and any Animation. PickUpItem and PlayAnimation add
        /// these, so they end up inside the render target.
        /// </summary>
        private void DrawDynamicComponents()
            {
            foreach( Component comp in components )
                {
                if( comp.Name == "PickupDrawer" )
                    {
                    comp.Draw();
                    }
                else
                    {
                    var anim = comp as Animation;
                    if( anim != null )
                        {
                        anim.Draw();
                        }
                    }
                }
            }

        /// <summary>
        /// Painter's order: ground, ground objects, decorations and shadows first, then row by row
        /// obstacles, objects, creatures and the player, then effect animations, then overlays and
        /// drop info. Drawing row by row lets sprites in lower rows cover those in rows above.
        /// </summary>
        private void DrawScene()
            {
            // Nothing is drawn until UpdateDrawingVariables has computed a map area.
            if( GameState.RenderedMapArea == null )
                {
                return;
                }

            groundDrawer_.Draw();

            groundObjectDrawer_.DrawObjects(PlayfieldManager.ActivePlayfield);

            groundDecoDrawer_.Draw();
            groundShadowDrawer_.Draw();

            for( int row = 0; row < GameState.RenderedMapArea.Tiles.Count; ++row )
                {
                obstaclesDrawer_.DrawRow(GameState.RenderedMapArea.Tiles[row]);

                // The row's Y comes from its first tile, so each row of the rendered area is
                // expected to hold at least one tile.
                objectDrawer_.DrawObjects(PlayfieldManager.ActivePlayfield, GameState.RenderedMapArea.Tiles[row][0].Position.Y);
                creatureDrawer_.DrawCreatures(PlayfieldManager.ActivePlayfield, GameState.RenderedMapArea.Tiles[row][0].Position.Y);

                // A dead player is left out, while the rest of the scene still draws.
                if( !PlayerState.Player.IsDead )
                    {
                    playerDrawer_.DrawPlayer(GameState.RenderedMapArea.Tiles[row][0].Position.Y);
                    }
                }

            // Effect animations follow all rows so they sit above every sprite in the scene.
            creatureDrawer_.DrawCreaturesEffectAnimations(PlayfieldManager.ActivePlayfield);
            playerDrawer_.DrawPlayerEffectAnimations();

            // Overlays get a second pass over the rows so that they cover everything drawn before
            // them.
            for( int row = 0; row < GameState.RenderedMapArea.Tiles.Count; ++row )
                {
                overlayDrawer_.DrawRow(GameState.RenderedMapArea.Tiles[row]);
                }

            dropInfoDrawer_.Draw();
            }

        /// <summary>
        /// Reverses the constructor's and InitializeInputHandling's subscriptions, so this screen
        /// no longer reacts to level changes or input once it has left. Clearing the flag lets the
        /// handlers be subscribed again later.
        /// </summary>
        public override void Exit()
            {
            PlayfieldManager.LevelChangedEvent -= LevelChangeEvent;
            PlayerState.Player = null;

            GameState.Keyboard.KeyPressed -= KeyPressDetectedPlayfieldScreen;
            GameState.Keyboard.KeyReleased -= KeyReleaseDetected;
            GameState.Keyboard.KeyHeld -= KeyHoldDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetectedPlayfieldScreen;
            GameState.Gamepad.ButtonReleased -= ButtonReleaseDetected;
            GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
            inputHandlingInitialized_ = false;

            RemoveAllComponents();
            Tutor.Stop();
            }

        public override void OnPush()
            {
            if( renderTarget_ == null )
                {
                // 1200 by 880 target using the back buffer's format and a 24-bit depth buffer.
                renderTarget_ = new RenderTarget2D(
                    Engine.GraphicsDevice,
                    1200,
                    880,
                    false,
                    Engine.GraphicsDevice.PresentationParameters.BackBufferFormat,
                    DepthFormat.Depth24);
                }
            base.OnPush();
            }

        /// <summary>
        /// Brings the player back: revive, hand over the turn at once, notify nearby creatures, and
        /// force the next update to recompute the rendered area.
        /// </summary>
        public void RespawnPlayer()
            {
            PlayerState.Player.Revive();

            PlayfieldManager.ActivePlayfield.CreatureManager.ForceCreatureTakeTurn(PlayerState.Player);
            PlayerState.Player.NotifyNeighborhood();

            forceRenderUpdate_ = true;
            }

        public override void Update()
            {
            // Turns advance only when no blocking animation runs, no tile transition is under way
            // and the player is alive. A command queued during a transition therefore waits until
            // the transition ends.
            if( GameState.BlockingAnimations.Count == 0 && !GameState.InTileTransition && !PlayerState.Player.IsDead )
                {
                if( CheckForLevelChange() )
                    {
                    // A level change that has started skips the rest of this update, including
                    // animations and drawing variables, for this frame.
                    return;
                    }

                PlayfieldManager.ActivePlayfield.CreatureManager.ManageTurns();
                PlayerTakeAction();
                }

            // The shared stash opens only once the shared save device reports ready. Clearing the
            // trigger afterwards means one stash screen is pushed per request.
            if( GameState.InitializeSharedStashTrigger && StorageDeviceHandling.SharedSaveDevice.IsReady )
                {
                GameState.SharedStashContent = SaveGame.LoadStash(Objects.StashType.SharedStash);

                Patching.PatchStash(Objects.StashType.SharedStash);

                var sharedStashScreen = new StashScreen(PlayerState.Player, GameState.SharedStashContent, Objects.StashType.SharedStash);
                GameState.GameEngine.PushGameScreen(sharedStashScreen);

                GameState.InitializeSharedStashTrigger = false;
                }

            // These run every frame, even while turns are paused, so animations and the tile
            // transition keep moving.
            PlayfieldManager.ActivePlayfield.CreatureManager.UpdateAnimations();
            PlayerState.Player.Update();
            PlayfieldManager.ActivePlayfield.ObjectManager.Update();

            // The screen center has to be current before UpdateDrawingVariables, which reads it
            // through UpdateRenderedMapArea.
            PlayfieldManager.ActivePlayfield.UpdateScreenCenter();

            UpdateDrawingVariables();

            base.Update();
            }

        /// <summary>
        /// Compares the player's position with lastPlayerPosition_. A change whose GetDistance is 1
        /// starts a smooth transition, a larger change jumps the view at once, and an active
        /// transition advances by the frame's elapsed time. delta is taken before any branch moves
        /// lastPlayerPosition_, so all checks see the same change.
        /// </summary>
        private void UpdateDrawingVariables()
            {
            var delta = PlayerState.Player.Position - lastPlayerPosition_;

            // Amounts to "no area yet or an update was forced".
            if( GameState.RenderedMapArea == null || (GameState.RenderedMapArea != null && forceRenderUpdate_ ) )
                {
                UpdateRenderedMapArea();
                lastPlayerPosition_ = PlayerState.Player.Position;

                forceRenderUpdate_ = false;
                }

            // A new transition starts only if none is running. A one-tile step made during a
            // transition stays pending, because lastPlayerPosition_ is not advanced.
            if( delta.GetDistance() == 1 && !GameState.InTileTransition )
                {
                // The single-tile step, kept in GameState for the length of the transition.
                GameState.TileTransitionDirection = PlayerState.Player.Position - lastPlayerPosition_;
                PlayerState.Player.SetupAnimationSprite(true, false);

                lastPlayerPosition_ = PlayerState.Player.Position;
                UpdateRenderedMapArea();

                GameState.TileTransitionProgress = 0.0;
                GameState.InTileTransition = true;
                tileTransitionTimePassed_ = 0.0;

                // Player's tile position on the render target, recomputed from the tile after the
                // move.
                PlayerState.PlayerPositionOnRenderTarget = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();
                }

            // Jumps of more than one tile, such as those after a teleport, move the view at once
            // with no transition. This branch runs whether or not a transition is active.
            if( delta.GetDistance() > 1 )
                {
                lastPlayerPosition_ = PlayerState.Player.Position;

                UpdateRenderedMapArea();

                PlayerState.PlayerPositionOnRenderTarget = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();
                }

            if( GameState.InTileTransition )
                {
                // Progress is elapsed time over Constants.TileTransitionTime. With a time of 200
                // and 50 ms elapsed, progress is 0.25. Because the end check follows the
                // assignment, the last frame can exceed 1, for example 210 / 200 = 1.05.
                tileTransitionTimePassed_ += GameState.GameTime.ElapsedGameTime.TotalMilliseconds;

                GameState.TileTransitionProgress = tileTransitionTimePassed_ / Constants.TileTransitionTime;

                if( tileTransitionTimePassed_ > Constants.TileTransitionTime )
                    {
                    tileTransitionTimePassed_ = 0.0;
                    GameState.InTileTransition = false;
                    PlayerState.Player.SetupAnimationSprite(false, false);
                    }
                }
            }

        /// <summary>
        /// Cuts the part of the map around the playfield's screen center with GetMapPart and the
        /// arguments 7 and 5. The same Tiles list goes to the four ground drawers and the drop info
        /// drawer; the row drawers get their rows from DrawScene.
        /// </summary>
        private void UpdateRenderedMapArea()
            {
            centerTilePosition_ = PlayfieldManager.ActivePlayfield.ScreenCenter;

            GameState.RenderedMapArea = PlayfieldManager.ActivePlayfield.Map.GetMapPart(centerTilePosition_, 7, 5);

            groundDrawer_.TilesToDraw = GameState.RenderedMapArea.Tiles;
            groundObjectDrawer_.TilesToDraw = GameState.RenderedMapArea.Tiles;
            groundDecoDrawer_.TilesToDraw = GameState.RenderedMapArea.Tiles;
            groundShadowDrawer_.TilesToDraw = GameState.RenderedMapArea.Tiles;

            dropInfoDrawer_.TilesToDraw = GameState.RenderedMapArea.Tiles;
            }

        private IntTupel centerTilePosition_{ get; set; }
       
        /// <summary>
        /// Player position at the last rendered-area update; each frame's movement is measured
        /// against it.
        /// </summary>
        private IntTupel lastPlayerPosition_{ get; set; }
        private CreatureDrawer creatureDrawer_{ get; set; }
        private GroundDecoDrawer groundDecoDrawer_{ get; set; }
        private GroundDrawer groundDrawer_{ get; set; }
        private GroundShadowDrawer groundShadowDrawer_{ get; set; }
        private GroundObjectDrawer groundObjectDrawer_ { get; set; }
        private MessageDrawer messageDrawer_{ get; set; }
        private ObstaclesDrawer obstaclesDrawer_{ get; set; }
        private ObjectDrawer objectDrawer_{ get; set; }
        private OverlayDrawer overlayDrawer_{ get; set; }
        private PlayerDrawer playerDrawer_{ get; set; }
        private StatusPanel statusPanel_{ get; set; }

        private void CancelCurrentTutorialTask()
            {
            Tutor.CancelCurrentTask();
            }

        /// <summary>
        /// Returns true only when a level change has actually started. The request is cleared in
        /// both outcomes, so a refused request does not repeat every frame. On success the player
        /// leaves the creature manager and a LevelChanger at draw order 100 takes over, with the
        /// player marked busy.
        /// </summary>
        private bool CheckForLevelChange()
            {
            if( GameState.LevelChangeInfo != null )
                {
                if( PlayfieldManager.CheckLevelChangeAllowance(GameState.LevelChangeInfo, PlayerState.Player ) )
                    {
                    LevelChanger levelChanger = new LevelChanger(GameState.LevelChangeInfo);

                    PlayfieldManager.ActivePlayfield.CreatureManager.RemoveCreature(PlayerState.Player);

                    levelChanger.DrawOrder = 100;
                    AddComponent(levelChanger);
                    PlayerState.PlayerBusy = true;
                    GameState.LevelChangeInfo = null;
                    return true;
                    }
                else
                    {
                    GameState.QueueGameMessage("You have to receive a certain quest before...");
                    GameState.LevelChangeInfo = null;
                    }
                }
            return false;
            }

        /// <summary>
        /// Subscribes both input devices; paired with the unsubscriptions in Exit.
        /// </summary>
        private void InitializeInputHandling( )
            {
            GameState.Keyboard.KeyPressed += KeyPressDetectedPlayfieldScreen;
            GameState.Keyboard.KeyReleased += KeyReleaseDetected;
            GameState.Keyboard.KeyHeld += KeyHoldDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetectedPlayfieldScreen;
            GameState.Gamepad.ButtonReleased += ButtonReleaseDetected;
            GameState.Gamepad.ButtonHeld += ButtonHoldDetected;

            inputHandlingInitialized_ = true;
            }

        /// <summary>
        /// Runs on every level change. SetupComponents has to come first, since it creates
        /// statusPanel_ and the drawers. The player then gets the turn, music and volume are set
        /// for the new map, and the map name is shown. The previous render-target position is made
        /// equal to the current one, and a forced render update makes the next Update compute the
        /// new visible area.
        /// </summary>
        private void InitializePlayfield()
            {
            if(!inputHandlingInitialized_)
                {
                InitializeInputHandling( );
                }

            SetupComponents();

            statusPanel_.MonitoredPlayer = PlayerState.Player;

            PlayerState.PlayerBusy = false;

            PlayfieldManager.ActivePlayfield.CreatureManager.ForceCreatureTakeTurn(PlayerState.Player);
            PlayerState.PlayerIsOnTurn = true;

            PlayerState.Player.SetupAnimationSprite(false, false);

            PlayerState.Player.NotifyNeighborhood();

            MusicMaster.SelectMusicSet(PlayfieldManager.ActivePlayfield.MapInfo.Playlist);
            // The stored volume is divided by 100, so a setting of 75 gives a player volume of
            // 0.75.
            MediaPlayer.Volume = GameState.MusicVolume / 100.0f;

            PlayerState.PlayerPositionOnRenderTarget = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();
            PlayerState.LastPlayerPositionOnRenderTarget = PlayerState.PlayerPositionOnRenderTarget;

            // Map name as a screen message with delay 750 and duration 4000.
            ShowScreenMessage(PlayfieldManager.ActivePlayfield.MapInfo.Name, 750, 4000);

            forceRenderUpdate_ = true;

            FixSkills();
            }

        /// <summary>
        /// Brings the player's flags in line with the skill list: a skill id of 5 sets
        /// IsAdventurer, and a skill id of 10 sets HasNaturalResitances and then recalculates
        /// stats. A SkillSelector opens when the player has passed more learning levels than skills
        /// held. With learning levels 2, 5 and 10, a level 6 player with one skill has met two
        /// levels, so the selector opens.
        /// </summary>
        private void FixSkills()
            {
            if(PlayerState.Player.Skills.Contains(5) && !PlayerState.Player.IsAdventurer)
                {
                PlayerState.Player.IsAdventurer = true;
                }

            if(PlayerState.Player.Skills.Contains(10) && !PlayerState.Player.HasNaturalResitances)
                {
                PlayerState.Player.HasNaturalResitances = true;
                // Stats are recalculated right after the flag changes so they include it.
                PlayerState.Player.RecalculateStatsFromBase(false);
                }

            int countSkills = PlayerState.Player.Skills.Count;
            int learningLevelsMet = 0;

            foreach(int level in Constants.SkillLearningLevels)
                {
                if(level <= PlayerState.Player.Attributes.Level)
                    {
                    learningLevelsMet++;
                    }
                }

            if(learningLevelsMet > countSkills)
                {
                var skillSelector = new SkillSelector(PlayerState.Player);
                skillSelector.DrawOrder = 99;
                AddComponent(skillSelector);
                }
            }

        /// <summary>
        /// Raised by PlayfieldManager each time a level becomes active.
        /// </summary>
        private void LevelChangeEvent(object sender, PlayfieldManager.ChangeLevelEventArgs args)
            {
            InitializePlayfield();
            }

        /// <summary>
        /// Loads these sprite sheets into the content cache when the screen loads; the returned
        /// textures are not kept here.
        /// </summary>
        protected override void Load()
            {
            base.Load();

            Engine.Content.Load<Texture2D>("Spritesheets/creaturesXL");
            Engine.Content.Load<Texture2D>("Spritesheets/effects");
            Engine.Content.Load<Texture2D>("Spritesheets/effectsXL");
            }

        /// <summary>
        /// Opens the pickup view only when the player is not busy and items lie on the player's
        /// tile. Its name and the AutoDraw setting make DrawDynamicComponents draw it into the
        /// render target.
        /// </summary>
        private void PickUpItem()
            {
            var tile = PlayerState.Player.Tile;
            var items = PlayfieldManager.ActivePlayfield.ItemManager.GetItems(tile.Position);

            if(!PlayerState.PlayerBusy && items.Count > 0)
                {
                PickupDrawer pickupDrawer = new PickupDrawer(tile);

                pickupDrawer.Name = "PickupDrawer";
                pickupDrawer.DrawOrder = 50;
                pickupDrawer.AutoDraw = false;

                AddComponent(pickupDrawer);
                }
            }

        /// <summary>
        /// With AutoDraw off, the animation is drawn through DrawDynamicComponents into the render
        /// target rather than by base.Draw.
        /// </summary>
        public void PlayAnimation(Animation anim)
            {
            anim.AutoDraw = false;
            AddComponent(anim);
            }

        private void PlayerTakeAction()
            {
            // An empty string means no command. The command is cleared after the action, so each
            // press gives one action; holding a key re-queues it through CheckCommandTiming.
            if( PlayerState.Player.NextActionCommand != "" && PlayerState.Player.HasTurn && PlayerState.PlayerMayMove())
                {
                PlayerState.Player.TakeAction();
                PlayerState.Player.NextActionCommand = "";
                }
            }

        /// <summary>
        /// Starts from an empty component list, so every level change rebuilds every component.
        /// Drawers with AutoDraw off are drawn by hand in DrawScene. The others are drawn by
        /// base.Draw in DrawOrder: viewport 0, battle info 1, messages and tutorial 5, status panel
        /// 10.
        /// </summary>
        public void SetupComponents()
            {
            RemoveAllComponents();

            groundDrawer_ = new GroundDrawer();
            groundDrawer_.AutoDraw = false;
            AddComponent(groundDrawer_);

            groundDecoDrawer_ = new GroundDecoDrawer();
            groundDecoDrawer_.AutoDraw = false;
            AddComponent(groundDecoDrawer_);

            groundObjectDrawer_ = new GroundObjectDrawer();
            groundObjectDrawer_.AutoDraw = false;
            AddComponent(groundObjectDrawer_);

            groundShadowDrawer_ = new GroundShadowDrawer();
            groundShadowDrawer_.AutoDraw = false;
            AddComponent(groundShadowDrawer_);

            objectDrawer_ = new ObjectDrawer();
            objectDrawer_.AutoDraw = false;
            AddComponent(objectDrawer_);

            obstaclesDrawer_ = new ObstaclesDrawer();
            obstaclesDrawer_.AutoDraw = false;
            AddComponent(obstaclesDrawer_);

            creatureDrawer_ = new CreatureDrawer();
            creatureDrawer_.AutoDraw = false;
            AddComponent(creatureDrawer_);

            overlayDrawer_ = new OverlayDrawer();
            overlayDrawer_.AutoDraw = false;
            AddComponent(overlayDrawer_);

            playerDrawer_ = new PlayerDrawer(PlayerState.Player);
            playerDrawer_.AutoDraw = false;
            AddComponent(playerDrawer_);

            messageDrawer_ = new MessageDrawer();
            messageDrawer_.DrawOrder = 5;
            AddComponent(messageDrawer_);
            // The message drawer is published through GameState.
            GameState.MessageDrawer = messageDrawer_;

            statusPanel_ = new StatusPanel();
            statusPanel_.DrawOrder = 10;
            AddComponent(statusPanel_);

            statusPanel_.LevelImageId = PlayfieldManager.ActivePlayfield.MapInfo.PictureId;

            dropInfoDrawer_ = new DropInfoDrawer();
            dropInfoDrawer_.AutoDraw = false;
            AddComponent(dropInfoDrawer_);

            viewportDrawer_ = new ViewportDrawer(renderTarget_);
            viewportDrawer_.DrawOrder = 0;
            AddComponent(viewportDrawer_);

            turnInfoDrawer_ = new BattleInfo(PlayerState.Player);
            turnInfoDrawer_.DrawOrder = 1;
            AddComponent(turnInfoDrawer_);

            // The startup tutorial is initialized once. The tutorial drawer is added whenever the
            // tutor is running, so it comes back after each rebuild.
            if(GameState.StartupTutorial)
                {
                GameState.StartupTutorial = false;
                Tutor.Initialize();
                }
            if(Tutor.IsRunning)
                {
                var tutorialDrawer = new TutorialDrawer();
                tutorialDrawer.DrawOrder = 5;
                AddComponent(tutorialDrawer);
                }

            // Seed values for the view position and the last player position; the first
            // UpdateDrawingVariables measures movement against this lastPlayerPosition_.
            centerTilePosition_ = new IntTupel(1, 0);
            lastPlayerPosition_ = new IntTupel(0, 1);
            }

        private void ShowRealmMap()
            {
            // Realms whose map name is null or empty have no realm map, so nothing opens.
            if (PlayfieldManager.ActiveRealm.MapName == null || PlayfieldManager.ActiveRealm.MapName == "")
                {
                return;
                }

            Tutor.PlayerOpenedRealmMap();
                
            var realmMapDrawer = new RealmMapDrawer(PlayfieldManager.ActiveRealm.MapName, PlayfieldManager.ActiveRealm.Name, PlayfieldManager.ActivePlayfield.MapInfo.Marker);
            realmMapDrawer.DrawOrder = 10;
            AddComponent(realmMapDrawer);
            }

        /// <summary>
        /// Adds a ScreenMessageDrawer at draw order 10 with the given text, delay and duration.
        /// </summary>
        public void ShowScreenMessage(string text, int delay, int duration)
            {
            var screenMessageDrawer = new ScreenMessageDrawer(text, delay, duration);
            screenMessageDrawer.DrawOrder = 10;
            AddComponent(screenMessageDrawer);
            }

        /// <summary>
        /// Tells the tutor that special selection was opened, then shows the skill activator for
        /// the player.
        /// </summary>
        private void ShowSpecialActivator()
            {
            Tutor.PlayerActivatedSpecialSelection();

            SkillActivator activator = new SkillActivator(PlayerState.Player);
            activator.DrawOrder = 10;
            AddComponent(activator);
            }

        /// <summary>
        /// Adds a PathDrawer over the current rendered area, starting from the player's position on
        /// the render target.
        /// </summary>
        private void StartPathfinder()
            {
            var positionOfPlayerOnScreen = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();

            PathDrawer pathDrawer = new PathDrawer(GameState.RenderedMapArea, positionOfPlayerOnScreen);
            pathDrawer.Name = "PathDrawer";
            pathDrawer.DrawOrder = 99;
            AddComponent(pathDrawer);
            }

        /// <summary>
        /// Adds a TileDebugger over the current rendered area, using the caller's callback and
        /// target rule.
        /// </summary>
        public void StartTileDebugger(TileDebugger.TileSelectedCallbackFunction func, ValidTarget validTarget)
            {
            var positionOfPlayerOnScreen = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();

            TileDebugger tileDebugger = new TileDebugger(GameState.RenderedMapArea, func, validTarget);
            tileDebugger.Name = "TileDebugger";
            tileDebugger.DrawOrder = 10;
            AddComponent(tileDebugger);
            }

        /// <summary>
        /// Same as the three-argument overload, with null as the cancel callback.
        /// </summary>
        public void StartTileSelection(TileSelector.TileSelectedCallbackFunction func, ValidTarget validTarget)
            {
            StartTileSelection(func, null, validTarget);
            }

        /// <summary>
        /// Lets the player pick a tile from the current rendered area; TileSelector calls func or
        /// cancelFunc.
        /// </summary>
        public void StartTileSelection(TileSelector.TileSelectedCallbackFunction func, TileSelector.TileSelectedCallbackFunction cancelFunc, ValidTarget validTarget)
            {
            var positionOfPlayerOnScreen = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();

            TileSelector tileSelector = new TileSelector(GameState.RenderedMapArea, func, cancelFunc, validTarget);
            tileSelector.Name = "TileSelector";
            tileSelector.DrawOrder = 10;
            AddComponent(tileSelector);
            }

        /// <summary>
        /// Removes a component added through PlayAnimation.
        /// </summary>
        public void StopAnimation(Animation anim)
            {
            RemoveComponent(anim);
            }

        /// <summary>
        /// Acts only on a tile with no creature. It creates a monster with the arguments 27 and 20,
        /// puts it on the "GoodGuys" team with the player as its master, and places it on the
        /// chosen tile. A null monster is skipped.
        /// </summary>
        private void TileSelectionFinished(object sender, Tile tile)
            {
            if( tile.Playfield.CreatureManager.GetCreatureOnPosition(tile.Position) == null )
                {
                Monster hatchling = PlayfieldManager.ActivePlayfield.CreatureManager.CreateMonster(27, 20);
                if( hatchling != null )
                    {
                    hatchling.Team = "GoodGuys";
                    hatchling.Master = PlayerState.Player;
                    hatchling.Position = tile.Position;

                    hatchling.NotifyNeighborhood();
                    }
                }
            }

        /// <summary>
        /// The first hold event only starts the clock, since the press handler has already queued
        /// the move. Later hold events queue the command again each time more than
        /// Constants.KeyRepeatInterval has passed, and restart the clock. With an interval of 150,
        /// a move repeats about every 150 ms while the key stays down.
        /// </summary>
        private void CheckCommandTiming(string command)
            {
            if( keyHoldClocking_ )
                {
                if( (Engine.GameTime.TotalGameTime - startHoldKeyTime_).TotalMilliseconds > Constants.KeyRepeatInterval )
                    {
                    PlayerState.Player.NextActionCommand = command;
                    startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
                    }
                }
            else
                {
                startHoldKeyTime_ = Engine.GameTime.TotalGameTime;
                keyHoldClocking_ = true;
                }
            }

        /// <summary>
        /// Only the first held direction counts, checked in the order up, down, left, right, with
        /// W, S, A and D as alternatives to the arrow keys.
        /// </summary>
        public void KeyHoldDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
            {
            if( !PlayerState.PlayerMayMove() )
                {
                return;
                }

            string newCommand = string.Empty;

            if( e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W) )
                {
                newCommand = "moveUp";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S) )
                {
                newCommand = "moveDown";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsKeyDown(Keys.Left) || e.State.IsKeyDown(Keys.A) )
                {
                newCommand = "moveLeft";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsKeyDown(Keys.Right) || e.State.IsKeyDown(Keys.D) )
                {
                newCommand = "moveRight";
                CheckCommandTiming(newCommand);
                }
            }

        /// <summary>
        /// Each press event triggers at most one action, chosen in this priority order. Alt is
        /// checked first, so Alt pressed together with a direction only turns on drop annotations.
        /// The sender must be a KeyboardDevice.
        /// </summary>
        public void KeyPressDetectedPlayfieldScreen(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
            {
            if( !PlayerState.PlayerMayMove() )
                {
                return;
                }

            KeyboardDevice device = (KeyboardDevice)sender;

            if(device.WasKeyPressed(Keys.LeftAlt) || device.WasKeyPressed(Keys.RightAlt))
                {
                GameState.AnnotateDrops = true;
                }
            else if( device.WasKeyPressed(Keys.Up) || device.WasKeyPressed(Keys.W) )
                {
                PlayerState.Player.NextActionCommand = "moveUp";
                }
            else if( device.WasKeyPressed(Keys.Down) || device.WasKeyPressed(Keys.S) )
                {
                PlayerState.Player.NextActionCommand = "moveDown";
                }
            else if( device.WasKeyPressed(Keys.Left) || device.WasKeyPressed(Keys.A) )
                {
                PlayerState.Player.NextActionCommand = "moveLeft";
                }
            else if( device.WasKeyPressed(Keys.Right) || device.WasKeyPressed(Keys.D) )
                {
                PlayerState.Player.NextActionCommand = "moveRight";
                }
            else if( device.WasKeyPressed(Keys.Space) )
                {
                PlayerState.Player.NextActionCommand = "skip";
                }
            else if( device.WasKeyPressed(Keys.Enter) )
                {
                PickUpItem();
                }
            else if (device.WasKeyPressed(Keys.Back) )
                {
                CancelCurrentTutorialTask();
                }
            else if (device.WasKeyPressed(Keys.Tab) )
                {
                ShowSpecialActivator();
                }
            else if (device.WasKeyPressed(Keys.M) )
                {
                ShowRealmMap();
                }
            else if (device.WasKeyPressed(Keys.B) )
                {
                turnInfoDrawer_.SwitchBehaviour();
                }
            }

        /// <summary>
        /// Any direction release stops the hold clock. A queued move is cleared only if it matches
        /// the released direction, so releasing Left while Up is queued keeps Up. The Alt release
        /// is reached only when no direction branch matched.
        /// </summary>
        public void KeyReleaseDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
            {
            KeyboardDevice device = (KeyboardDevice)sender;
            bool resetNextCommand = false;

            if(device.WasKeyReleased(Keys.Up) || device.WasKeyReleased(Keys.Down) || device.WasKeyReleased(Keys.Left) || device.WasKeyReleased(Keys.Right) || device.WasKeyReleased(Keys.W) || device.WasKeyReleased(Keys.S) || device.WasKeyReleased(Keys.A) || device.WasKeyReleased(Keys.D) )
                {
                keyHoldClocking_ = false;
                }

            if( (device.WasKeyReleased(Keys.Up) || device.WasKeyReleased(Keys.W)) && PlayerState.Player.NextActionCommand == "moveUp" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasKeyReleased(Keys.Down) || device.WasKeyReleased(Keys.S)) && PlayerState.Player.NextActionCommand == "moveDown" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasKeyReleased(Keys.Left) || device.WasKeyReleased(Keys.A)) && PlayerState.Player.NextActionCommand == "moveLeft" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasKeyReleased(Keys.Right) || device.WasKeyReleased(Keys.D)) && PlayerState.Player.NextActionCommand == "moveRight" )
                {
                resetNextCommand = true;
                }
            else if(device.WasKeyReleased(Keys.LeftAlt) || device.WasKeyReleased(Keys.RightAlt) )
                {
                GameState.AnnotateDrops = false;
                }
            if(resetNextCommand)
                {
                PlayerState.Player.NextActionCommand = "";
                }
            }

        /// <summary>
        /// The D-pad or the left stick beyond Constants.ThumbstickThreshold counts as a hold, with
        /// positive Y as up. The stick has no press branch, so a stick move first queues a command
        /// once the repeat interval has passed.
        /// </summary>
        public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
            {
            if( !PlayerState.PlayerMayMove() )
                {
                return;
                }

            string newCommand = string.Empty;

            if( e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold )
                {
                newCommand = "moveUp";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold )
                {
                newCommand = "moveDown";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsButtonDown(Buttons.DPadLeft) || e.State.ThumbSticks.Left.X < -Constants.ThumbstickThreshold )
                {
                newCommand = "moveLeft";
                CheckCommandTiming(newCommand);
                }
            else if( e.State.IsButtonDown(Buttons.DPadRight) || e.State.ThumbSticks.Left.X > Constants.ThumbstickThreshold )
                {
                newCommand = "moveRight";
                CheckCommandTiming(newCommand);
                }
            }

        /// <summary>
        /// Same priority scheme as the keyboard handler. Only the D-pad queues moves on press, and
        /// the shoulder buttons, triggers, A, B and the right stick map to the other actions.
        /// </summary>
        public void ButtonPressDetectedPlayfieldScreen(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
            {
            if( !PlayerState.PlayerMayMove() )
                {
                return;
                }

            GamepadDevice device = (GamepadDevice)sender;

            if(device.WasButtonPressed(Buttons.DPadUp))
                {
                PlayerState.Player.NextActionCommand = "moveUp";
                }
            else if(device.WasButtonPressed(Buttons.DPadDown))
                {
                PlayerState.Player.NextActionCommand = "moveDown";
                }
            else if(device.WasButtonPressed(Buttons.DPadLeft))
                {
                PlayerState.Player.NextActionCommand = "moveLeft";
                }
            else if(device.WasButtonPressed(Buttons.DPadRight))
                {
                PlayerState.Player.NextActionCommand = "moveRight";
                }
            else if(device.WasButtonPressed(Buttons.LeftShoulder))
                {
                GameState.AnnotateDrops = true;
                }
            else if(device.WasButtonPressed(Buttons.RightShoulder))
                {
                PlayerState.Player.NextActionCommand = "skip";
                }
            else if(device.WasButtonPressed(Buttons.LeftTrigger))
                {
                ShowSpecialActivator();
                }
            else if(device.WasButtonPressed(Buttons.RightTrigger))
                {
                ShowRealmMap();
                }
            else if(device.WasButtonPressed(Buttons.A))
                {
                PickUpItem();
                }
            else if(device.WasButtonPressed(Buttons.B))
                {
                CancelCurrentTutorialTask();
                }
            else if( device.WasButtonPressed(Buttons.RightStick) )
                {
                turnInfoDrawer_.SwitchBehaviour();
                }
            }

        /// <summary>
        /// Mirrors KeyReleaseDetected: stick directions count as releases, a move is cleared only
        /// if it matches, and a LeftShoulder release turns drop annotations off when no direction
        /// branch matched.
        /// </summary>
        public void ButtonReleaseDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
            {
            GamepadDevice device = (GamepadDevice)sender;
            bool resetNextCommand = false;

            if( device.WasButtonReleased(Buttons.DPadUp) || device.WasButtonReleased(Buttons.DPadDown) || device.WasButtonReleased(Buttons.DPadLeft) || device.WasButtonReleased(Buttons.DPadRight) || device.WasButtonReleased(Buttons.LeftThumbstickUp) || device.WasButtonReleased(Buttons.LeftThumbstickDown) || device.WasButtonReleased(Buttons.LeftThumbstickLeft) || device.WasButtonReleased(Buttons.LeftThumbstickRight))
                {
                keyHoldClocking_ = false;
                }

            if( (device.WasButtonReleased(Buttons.DPadUp) || device.WasButtonReleased(Buttons.LeftThumbstickUp)) && PlayerState.Player.NextActionCommand == "moveUp" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasButtonReleased(Buttons.DPadDown) || device.WasButtonReleased(Buttons.LeftThumbstickDown)) && PlayerState.Player.NextActionCommand == "moveDown" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasButtonReleased(Buttons.DPadLeft) || device.WasButtonReleased(Buttons.LeftThumbstickLeft)) && PlayerState.Player.NextActionCommand == "moveLeft" )
                {
                resetNextCommand = true;
                }
            else if( (device.WasButtonReleased(Buttons.DPadRight) || device.WasButtonReleased(Buttons.LeftThumbstickRight)) && PlayerState.Player.NextActionCommand == "moveRight" )
                {
                resetNextCommand = true;
                }
            else if(device.WasButtonReleased(Buttons.LeftShoulder))
                {
                GameState.AnnotateDrops = false;
                }
            if(resetNextCommand)
                {
                PlayerState.Player.NextActionCommand = "";
                }
            }
        }
    }
