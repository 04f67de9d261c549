/*
 * Keeps the active realm and playfield as static state and moves the player between maps.
 * StartInstance loads a realm and one of its maps. InstantLevelChange picks a destination from a
 * plain level id, a teleporter's destination or the wormhole, then goes through EnterLevel.
 * EnterLevel frees the old map, switches the active playfield, places the player and activates
 * teleporters. GetMapInfo follows the same destination rules but changes nothing, and
 * LevelChangedEvent is raised after each move.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Battlepaths.Creatures;
using Battlepaths.Objects;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths
{
	public static class PlayfieldManager
	{
		public class ChangeLevelEventArgs : EventArgs
		{
			public ChangeLevelEventArgs()
				: base()
			{
			}
		}

		// declare delegate -- defines required signature:
		public delegate void LevelChangedEventHandler(object sender, ChangeLevelEventArgs e);

		// declare event -- uses the delegate as its type:
		public static event LevelChangedEventHandler LevelChangedEvent;

		private static Playfield activePlayfield_;
		private static Realm activeRealm_;

		public static Playfield ActivePlayfield
		{
			get { return activePlayfield_; }
			set { activePlayfield_ = value; }
		}

		public static void ActivateTeleporters(Playfield playfield, Player player)
		{
			List<ObjectBase> teleporters = playfield.ObjectManager.FindObjects(ObjectType.Teleporter);

			foreach (ObjectBase o in teleporters)
			{
				Teleporter t = o as Teleporter;

				// Teleporters with a flag below 50, or ones that are not village teleporters, are
				// always activated. A village teleporter with flag 60 activates only if the
				// player's ActivatedTeleporters contains 60.
				if (t.Flag < 50 || !t.isVillageTeleporter)
				{
					t.Activate();
				}
				else if (player.ActivatedTeleporters.Contains(t.Flag))
				{
					t.Activate();
				}
			}
		}

		public static Realm ActiveRealm
		{
			get { return activeRealm_; }
			set { activeRealm_ = value; }
		}

		public static bool CheckLevelChangeAllowance(
			LevelChangeInfo levelChangeInfo, Player player)
		{
			// Only the first guard whose destination matches decides. It passes if the required
			// quest is active or completed. When no guard matches, the change is allowed.
			foreach (LevelChangeGuard g in activePlayfield_.Map.LevelChangeGuards)
			{
				if (g.destinationLevel == levelChangeInfo.DestinationLevel)
				{
					if (player.QuestManager.IsQuestActive(g.requiredQuestSeriesId, g.requiredQuestId) ||
						player.QuestManager.IsQuestCompleted(g.requiredQuestSeriesId, g.requiredQuestId))
					{
						return true;
					}
					else
					{
						return false;
					}
				}
			}

			return true;
		}

		private static void EnterLevel(int previousLevelId, int id, Player player, IntTupel position)
		{
			Tutor.PlayerChangedMap();
			// The old map is freed while activePlayfield_ still points to it, before it is
			// replaced.
			FreeActiveMap();

			activePlayfield_ = activeRealm_.GetPlayfield(id);
			InitializePlayfield(previousLevelId, player, position);

			// The spawn point becomes wherever InitializePlayfield just placed the player.
			player.SetSpawnPosition(player.Position);
		}

		private static void EnterRealm(string name, int mapId, Player player)
		{
			FreeActiveMap();

			activeRealm_ = PlayfieldArchive.GetRealm(name);
			// The realm is initialized before its playfield is fetched and set up.
			activeRealm_.Initialize();
			activePlayfield_ = PlayfieldArchive.GetPlayfield(name, mapId);

			// Previous level 0 and a null position place the player through GetEntryPosition(0).
			InitializePlayfield(0, player, null);
		}

		public static void FreeActiveMap()
		{
			if (activePlayfield_ != null)
			{
				activePlayfield_.FreeMap();
			}
		}

		public static MapInfo GetMapInfo(LevelChangeInfo lci)
		{
			// Neither a teleporter nor the wormhole is involved, so the destination id is looked
			// up directly.
			if (lci.Teleporter == null && lci.WormholeTravel == false)
			{
				return activeRealm_.GetPlayfield(lci.DestinationLevel).MapInfo;
			}
			else
			{
				if (lci.Teleporter != null)
				{
					// Returns the first playfield that holds a destination for this teleporter on
					// a map other than the departure map. If none exists, control falls through to
					// the final throw.
					foreach (Playfield p in activeRealm_.Playfields)
					{
						ObjectBase dest = p.ObjectManager.GetTeleporterDestination(lci.Teleporter);

						if (dest != null)
						{
							int id = dest.Playfield.MapInfo.MapId;

							if (id != lci.DepartureLevel)
							{
								return activeRealm_.GetPlayfield(id).MapInfo;
							}
						}
					}
				}
				else if (lci.WormholeTravel)
				{
					// Outside the home village, the wormhole leads to the first playfield in the
					// realm that has a terminal. Inside it, the wormhole returns to the stored
					// WormholeMapId.
					if (!activePlayfield_.MapInfo.IsHomeVillage)
					{
						foreach (Playfield p in activeRealm_.Playfields)
						{
							List<ObjectBase> terminals = p.ObjectManager.FindObjects(ObjectType.WormholeTerminal);

							if (terminals.Count > 0)
							{
								WormholeTerminal terminal = (WormholeTerminal)terminals[0];

								return terminal.Playfield.MapInfo;
							}
						}

						throw new Exception("No wormhole terminal found.");
					}
					else
					{
						return activeRealm_.GetPlayfield(PlayerState.WormholeMapId).MapInfo;
					}
				}
			}

			throw new Exception("Could not find the requested map.");
		}

		private static void InitializePlayfield(int previousLevel, Player player, IntTupel position)
		{
			// The order is fixed: the map is initialized, the player is added and given the
			// playfield, the position is set, and then teleporters are activated against that
			// player.
			activePlayfield_.InitializeMap();
			activePlayfield_.CreatureManager.AddCreature(player);

			player.Playfield = activePlayfield_;

			if (position == null)
			{
				// A null position places the player at the map's entry point for the level they
				// came from.
				player.Position = activePlayfield_.Map.GetEntryPosition(previousLevel);
			}
			else
			{
				player.Position = position;
			}

			ActivateTeleporters(activePlayfield_, player);
		}

		public static void InstantLevelChange(LevelChangeInfo lci, Player player)
		{
			// Monsters on the level being left regain part of their health.
			activePlayfield_.CreatureManager.HealAllMonsters(Constants.HealingPercentageOnPlayerLeave);

			if (lci.Teleporter == null && lci.WormholeTravel == false)
			{
				EnterLevel(lci.DepartureLevel, lci.DestinationLevel, player, null);
				// The event is raised with null sender and null args.
				LevelChangedEvent(null, null);
				return;
			}

			if (lci.Teleporter != null)
			{
				foreach (Playfield p in activeRealm_.Playfields)
				{
					ObjectBase dest = p.ObjectManager.GetTeleporterDestination(lci.Teleporter);

					if (dest != null)
					{
						int id = dest.Playfield.MapInfo.MapId;

						if (id != lci.DepartureLevel)
						{
							// The player appears on the destination object's position in the found
							// map.
							EnterLevel(lci.DepartureLevel, id, player, dest.Position);
							LevelChangedEvent(null, null);
							return;
						}
					}
				}

				throw new Exception("No teleporter destination found.");
			}
			else if (lci.WormholeTravel)
			{
				if (!activePlayfield_.MapInfo.IsHomeVillage)
				{
					foreach (Playfield p in activeRealm_.Playfields)
					{
						List<ObjectBase> terminals = p.ObjectManager.FindObjects(ObjectType.WormholeTerminal);

						if (terminals.Count > 0)
						{
							WormholeTerminal terminal = (WormholeTerminal)terminals[0];

							// The first terminal found is activated, and the player is placed on
							// its position.
							terminal.Activate();
							int id = terminal.Playfield.MapInfo.MapId;

							EnterLevel(lci.DepartureLevel, id, player, terminal.Position);
							LevelChangedEvent(null, null);
							return;
						}

					}

					throw new Exception("No wormhole terminal found.");
				}
				else
				{
					// Returning from the home village uses the stored wormhole map and position,
					// with previous level 0.
					EnterLevel(0, PlayerState.WormholeMapId, player, PlayerState.WormholePosition);
					LevelChangedEvent(null, null);
				}
			}
		}

		public static void StartInstance(string realm, int mapId, Player player)
		{
			EnterRealm(realm, mapId, player);

			// The event is raised only when it has subscribers.
			if (LevelChangedEvent != null)
			{
				LevelChangedEvent(null, null);
			}
		}
	}
}
