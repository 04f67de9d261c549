using System.Collections.Generic;
using Battlepaths.Items;
using Battlepaths.Screens;
using BpEngine;
using Battlepaths.Objects;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using System;
using Battlepaths.Screens.Drawers;

namespace Battlepaths
{
	/// <summary>
	/// Describes a pending level change: realm, departure and destination levels, and how the
	/// player travels.
	/// </summary>
	public class LevelChangeInfo
	{
		public int DepartureLevel;
		public int DestinationLevel;
		public string Realm;
		public bool WormholeTravel;
		public Teleporter Teleporter;

		public LevelChangeInfo(string realm, int departureLevel,
			int destinationLevel, Teleporter teleporter, bool wormholeTravel)
		{
			DepartureLevel = departureLevel;
			DestinationLevel = destinationLevel;
			Realm = realm;
			Teleporter = teleporter;
			WormholeTravel = wormholeTravel;
		}
	}

	/// <summary>
	/// Global game state and player settings shared across screens. All of it is static, so it
	/// lasts until Initialize resets it.
	/// </summary>
	public static class GameState
	{
		public static string SettingVersionString = null;

		public static bool InTileTransition;

		public static GameTime GameTime;

		public static MessageDrawer MessageDrawer = null;

		/// <summary>
		/// One shared KeyboardDevice, created by some class and used by
		/// multiple other classes. KeyboardState state() is guaranteed to
		/// return correct values after the first creator's Update().
		/// </summary>
		public static KeyboardDevice Keyboard;

		/// <summary>
		/// One shared GamepadDevice, created by some class and used by
		/// multiple other classes. Its state is guaranteed to
		/// return correct values after the first creator's Update().
		/// </summary>
		public static GamepadDevice Gamepad;

		/// <summary>
		/// One shared MouseDevice, created by some class and used by
		/// multiple other classes. Its state is guaranteed to
		/// return correct values after the first creator's Update().
		/// </summary>
		public static MouseDevice Mouse;

		private static List<object> blockingAnimations_ = new List<object>();

		/// <summary>
		/// The running info of the current game.
		/// </summary>
		private static GameInfo gameInfo_ = new GameInfo();

		/// <remarks>
		/// For informational use only.
		/// </remarks>
		private static List<string> callbackHistory_ =
			new List<string>();

		public static bool AnnotateDrops
		{
			set;
			get;
		}

		/// <remarks>
		/// Blocking animations: animations that block the input-response
		/// cycle of the game (the game is busy playing a video or something)
		/// </remarks>
		public static List<object> BlockingAnimations
		{
			get { return blockingAnimations_; }
		}

		/// <remarks>
		/// For informational use only.
		/// </remarks>
		public static List<string> CallbackHistory
		{
			get { return callbackHistory_; }
		}

		/// <summary>
		/// Number of currently active/existing projectiles (arrows, magic
		/// missiles).
		/// </summary>
		public static int FlyingProjectiles
		{
			set;
			get;
		}

		public static BpEngine.Engine GameEngine
		{
			set;
			get;
		}

		public static GameInfo GameInfo
		{
			set { gameInfo_ = value; }
			get { return gameInfo_; }
		}

		/// <summary>
		/// Indicates whether the game has been reset, for example, by pressing
		/// Ctrl+F3.
		/// </summary>
		/// <remarks>
		/// Resetting the game should reset all static variables and show the
		/// intro screen.
		/// </remarks>
		public static bool GameReset
		{
			set;
			get;
		}

		public static LevelChangeInfo LevelChangeInfo
		{
			set;
			get;
		}

		public static PlayerIndex PlayerIndex
		{
			set;
			get;
		}

		public static bool PlayerUsesGamepad
		{
			set;
			get;
		}

		public static bool InitializeSharedStashTrigger
		{
			get;
			set;
		}

		public static PlayfieldScreen PlayfieldScreen
		{
			set;
			get;
		}

		/// <summary>
		/// Provides display-info on the rectangle of the map currently rendered
		/// on the screen, see also <see cref="ViewportMapArea" />.
		/// </summary>
		public static Map RenderedMapArea
		{
			set;
			get;
		}

		public static Inventory SharedStashContent
		{
			set;
			get;
		}

		/// <remarks>
		/// Activated e.g. by Ctrl+R. When active, level-requirements of items
		/// and skills are shown in inventory item list and skill list and that
		/// inventory-only modifiers are shown in normal HUD.
		/// </remarks>
		public static bool ShowRequirements
		{
			set;
			get;
		}

		public static SignedInGamer SignedInGamer
		{
			set;
			get;
		}

		public static Inventory StashContent
		{
			set;
			get;
		}

		public static bool SwappedMouseButtons
		{
			set;
			get;
		}

		/// <summary>
		/// Provides the currently visible part of the map on the current
		/// level (defined by a 13x9 matrix). Used for state persistence.
		/// </summary>
		public static Map ViewportMapArea
		{
			get
			{
				// Shifts the top-left tile by 6 and 4 to the center of the 13x9 view. GetMapPart
				// takes the center plus half sizes 6 and 4, which covers 13x9.
				IntTupel topLeftTile = new IntTupel(GetTopLeftVisibleTile()
					.Position);
				topLeftTile.X += 6;
				topLeftTile.Y += 4;
				return PlayfieldManager.ActivePlayfield.Map.GetMapPart(
					topLeftTile, 6, 4);
			}
		}

		public static Tile ViewportTopLeftTile
		{
			set;
			get;
		}

		public static bool YSwitchToInventory
		{
			set;
			get;
		}

		/// <summary>
		/// Initializes the state of all static game-elements.
		/// </summary>
		public static void Initialize()
		{
			AnnotateDrops = false;
			// A new list is made instead of clearing the old one, so any reference taken earlier
			// from BlockingAnimations keeps the old contents.
			blockingAnimations_ = new List<object>();
			callbackHistory_.Clear();
			FlyingProjectiles = 0;
			// The playfield screen is exited before the stack is popped, and the count is read
			// once so the loop pops exactly the screens there at the start.
			if (PlayfieldScreen != null)
			{
				PlayfieldScreen.Exit();
			}
			if (GameEngine != null)
			{
				int popCount = GameEngine.GameScreens.Count;
				for (int n = 0; n < popCount; n++)
					GameEngine.PopGameScreen();
			}
			PlayfieldScreen = null;
			gameInfo_ = new GameInfo();
			LevelChangeInfo = null;
			PlayfieldScreen = null;
			StashContent = null;
			YSwitchToInventory = false;
		}

		public static void AddCallbackEvent(string eventString)
		{
		}

		/// <summary>
		/// Gets the topmost, leftmost tile of the map currently visible on the
		/// screen.
		/// </summary>
		/// <returns>
		/// Topmost, leftmost visible tile.
		/// </returns>
		public static Tile GetTopLeftVisibleTile()
		{
			// Clamps the 13x9 view so it stays inside the map. For example, with a map 40 wide and
			// the player at x 36, xPos becomes 27. The view is centered on the player when not
			// near an edge.
			IntTupel levelMapSizeDelta = PlayfieldManager.ActivePlayfield.Map.Extents;
			IntTupel playerPosition = PlayerState.Player.Position;
			int vpDeltaX = 6;
			int xPos = playerPosition.X - vpDeltaX;
			if (playerPosition.X < vpDeltaX)
			{
				xPos = 0;
			}
			// This is checked after the left clamp, so on a map narrower than 13 tiles xPos goes
			// negative and indexing the tiles fails.
			if (playerPosition.X >= levelMapSizeDelta.X - vpDeltaX)
			{
				xPos = levelMapSizeDelta.X - Constants.ViewportTileWidth;
			}
			int vpDeltaY = 4;
			int yPos = playerPosition.Y - vpDeltaY;
			if (playerPosition.Y < vpDeltaY)
			{
				yPos = 0;
			}
			if (playerPosition.Y >= levelMapSizeDelta.Y - vpDeltaY)
			{
				yPos = levelMapSizeDelta.Y - Constants.ViewportTileHeight;
			}

			// Tiles are indexed by row first, then column.
			return PlayfieldManager.ActivePlayfield.Map.Tiles[ yPos ][ xPos ];
		}

		public static void AddBlockingAnimation(
			object animation)
		{
			// Stops duplicates from being added, so a single Remove call always takes an animation
			// out fully.
			if (!blockingAnimations_.Contains( animation ))
			{
				blockingAnimations_.Add( animation );
			}
		}

		public static void QueueGameMessage(string message)
		{
			// Messages are dropped silently while no MessageDrawer is set.
			if (MessageDrawer != null)
				MessageDrawer.QueueGameMessage(message);
		}

		public static void QueueGameMessage(string message, int duration)
		{
			if (MessageDrawer != null)
				MessageDrawer.QueueGameMessage(message, duration);
		}

		public static void RemoveBlockingAnimation(
			object animation)
		{
			blockingAnimations_.Remove( animation );
		}

		// The playfield view on screen, 13x9 tiles of 80 px; shop boxes and the tile selector are
		// kept inside it.
		public const int FieldWidth = Constants.ViewportWidth;
		public const int FieldHeight = Constants.ViewportHeight;

		public static int TotalHP
		{
			set;
			get;
		}

		public static IntTupel TileTransitionDirection = new IntTupel();

		public static double TileTransitionProgress;

		public static bool SaveGameTrigger = false;

		public static bool ReturnToMainMenuTrigger = false;

		public static bool StartupTutorial = false;

		public static BattleInfoBehaviour BattleInfoBehaviour =
			BattleInfoBehaviour.AutoShow;

		public static bool FullScreen = true;

		public static bool LargeMessageFont = true;

		public static bool ShowMisses = true;

		public static int MusicVolume = 40;

		public static bool TrialMode = true;
	}
}
