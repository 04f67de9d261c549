/*
 * Holds the player object and the global flags that say what the player is doing, all as static
 * members shared across the game. Screens set flags such as PlayerInShop or PlayerBusy, and
 * PlayerMayMove combines them to decide whether movement is allowed. The proximity helpers search
 * the area around the player for shops and stashes. Initialize resets the player reference and
 * flags but leaves the wormhole data and render positions as they are.
 */
#region using directives
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

using Battlepaths.Creatures;
using Battlepaths.Items;

#endregion

namespace Battlepaths
{
	/// <summary>
	/// Game state.
	/// </summary>
	public static class PlayerState
	{

		#region Constructor
		/// <summary>
		/// Initializes member variables.
		/// </summary>
		public static void Initialize()
		{
            // Player becomes null here, so members that dereference Player need a new player
            // assigned first.
            MoveCommand = MoveCommand.None;
            Player = null;

            PlayerBusy = false;
            PlayerInHelpScreen = false;
            PlayerInInventory = false;
            PlayerInMenu = false;
            PlayerInShop = false;
            PlayerInStash = false;
			PlayerIsOnTurn = false;
            PlayerLevelingUp = false;
            LevelUpPending = false;
            PlayerOnPlayfield = false;
            PlayerSelectingTile = false;
		}
		#endregion

		#region Functions


		/// <summary>
		/// Overwrites the players next action command attribute with "".
		/// </summary>
		public static void ClearNextPlayerAction()
		{
			// Needs Player to be set.
			Player.NextActionCommand = "";
		}

        public static IntTupel SpriteUpperLeft;

        public static IntTupel LastPlayerPositionOnRenderTarget
        {
            get;
            set;
        }

        public static double LastLevelChangeTimePoint;

        public static bool LevelUpPending
        {
            get;
            set;
        }

        public static MoveCommand MoveCommand
        {
            get;
            set;
        }

        public static Player Player
        {
            get;
            set;
        }

        public static bool PlayerBusy
        {
            get;
            set;
        }

        public static bool PlayerInHelpScreen
        {
            get;
            set;
        }

        public static bool PlayerInInventory
        {
            get;
            set;
        }

        public static bool PlayerInMenu
        {
            get;
            set;
        }

        public static bool PlayerInShop
        {
            get;
            set;
        }

        public static bool PlayerInStash
        {
            get;
            set;
        }

        public static bool PlayerIsOnTurn
        {
            get;
            set;
        }

        public static bool PlayerLevelingUp
        {
            get;
            set;
        }

        /// <summary>
        /// Checks if the character has a shop nearby.
        /// </summary>
        /// <returns>True if a shop is near, false otherwise.</returns>
        public static bool PlayerNearShop()
        {
            // Searches the map part around the player's position and returns true if a Smith or
            // Alchemist is in it.
            Map sr = Player.Playfield.Map.GetMapPart(Player.Position, 1, 1);

            List<CreatureBase> creatures = sr.GetCreatures(false);

            foreach (CreatureBase cb in creatures)
            {
                if (cb is Npcs.Smith || cb is Npcs.Alchemist)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if the character has a stash nearby.
        /// </summary>
        /// <returns>True if a stash is near, false otherwise.</returns>
        public static bool PlayerNearStash(out Objects.StashType stashType)
        {
            IntTupel cp = Player.Position;

            // The square around the player: from (5, 7) its corners are (4, 6) and (6, 8).
            IntTupel upperLeft = new IntTupel(cp.X - 1, cp.Y - 1);
            IntTupel lowerRight = new IntTupel(cp.X + 1, cp.Y + 1);

            List<ObjectLocation> objects = PlayfieldManager.ActivePlayfield.ObjectManager.GetObjectLocations(upperLeft, lowerRight);

            // The first stash found decides stashType.
            foreach (ObjectLocation ol in objects)
            {
                Objects.Stash s = ol.Object as Objects.Stash;

                if (s != null)
                {
                    stashType = s.StashType;
                    return true;
                }
            }

            // With no stash, stashType is still assigned because out requires it, so callers must
            // check the return value.
            stashType = Objects.StashType.PlayerStash;
            return false;
        }

        public static IntTupel PlayerPositionOnRenderTarget
        {
            get;
            set;
        }

        public static bool PlayerOnPlayfield = false;

        public static bool PlayerSelectingTile
        {
            get;
            set;
        }

        /// <summary>
        /// Checks if the character is allowed to move.
        /// That means it is not busy doing something else.
        /// </summary>
        /// <returns>True if able to move, false if not.</returns>
        public static bool PlayerMayMove()
        {
            // Player is checked for null first, so the later checks never touch a null player. Any
            // open screen, busy state, tile selection, level-up or flying projectile blocks
            // movement.
            return (Player != null && !Player.IsDead
                && !PlayerBusy
                && !PlayerInMenu && !PlayerInHelpScreen
                && !PlayerSelectingTile
                && !PlayerInInventory
                && !PlayerInStash
                && !PlayerInShop
                && !PlayerLevelingUp
                && GameState.FlyingProjectiles == 0);
        }

        public static int WormholeMapId { get; set; }

        public static IntTupel WormholePosition { get; set; }
        #endregion

	}
}
