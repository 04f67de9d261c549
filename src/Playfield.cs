/**
 * Battlepaths
 * Playfield.cs
 * Represents the game world that the player navigates in.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Objects;

namespace Battlepaths
{
	/// <summary>
	/// This class represents the game world that the player navigates in.
	/// </summary>
	public class Playfield
	{
		private bool firstInitialization_ = true;
		private ItemManager itemManager_ = new ItemManager();
		private CreatureManager creatureManager_ = new CreatureManager();
		private ObjectManager objectManager_ = new ObjectManager();
		private IntTupel screenCenter_ = new IntTupel();

		/// Property CreatureManager
		public CreatureManager CreatureManager
		{
			get { return creatureManager_; }
		}
		/// Property ItemManager
		public ItemManager ItemManager
		{
			get { return itemManager_; }
		}
		/// Property Map
		public Map Map { get; set; }
		/// Property MapInfo
		public MapInfo MapInfo { get; set; }
		/// Property ObjectManager
		public ObjectManager ObjectManager
		{
			get { return objectManager_; }
		}
		/// Property Realm
		public Realm Realm { get; set; }
		/// <summary>
		/// Returns the screen center position.
		/// </summary>
		public IntTupel ScreenCenter
		{
			get { return screenCenter_; }
		}
		/// <summary>
		/// Returns the lower right corner screen position.
		/// </summary>
		public IntTupel ScreenLowerRight
		{
			get
			{
				// The visible window spans 15 by 11 tiles around the center, so the corners sit 7
				// columns and 5 rows away.
				return new IntTupel(this.ScreenCenter.X + 7, this.ScreenCenter.Y + 5);
			}
		}
		/// <summary>
		/// Returns the upper left corner screen position.
		/// </summary>
		public IntTupel ScreenUpperLeft
		{
			get
			{
				return new IntTupel(this.ScreenCenter.X - 7, this.ScreenCenter.Y - 5);
			}
		}

		/// <summary>
		/// Standard constructor. Sets up the map info and an empty map and links the managers
		/// to this playfield.
		/// </summary>
		public Playfield()
		{
			MapInfo = new MapInfo();
			Map = new Map(null);

			creatureManager_.Playfield = this;
			itemManager_.Playfield = this;
			objectManager_.Playfield = this;
		}

		/// <summary>
		/// Beams a creature to a specific location. Returns false if the target destination is not on the playfield.
		/// </summary>
		public bool BeamToTile(CreatureBase c, IntTupel p)
		{
			if (p.X >= this.Map.Extents.X || p.Y >= this.Map.Extents.Y || p.X < 0 || p.Y < 0)
				return false;

			c.Position = p;

			return true;
		}

		/// <summary>
		/// Checks if there are any enemy creatures nearby.
		/// </summary>
		public bool CheckHostilePresence()
		{
			List<CreatureBase> c = GameState.ViewportMapArea.GetCreatures(true);

			// Each entry is cast to Creature, so the viewport list must hold only Creature
			// instances or the loop throws InvalidCastException.
			foreach (Creature creature in c)
			{
				if (creature.Team != "GoodGuys")
					return true;
			}

			return false;
		}

		/// <summary>
		/// Checks if between two points is a clear line of sight, meaning: no walls in the way.
		/// </summary>
		public bool CheckLineOfSight(IntTupel a, IntTupel b)
		{
			if (a.AreComponentsPositive() && b.AreComponentsPositive())
			{
				// Tiles are 80 pixels wide; the ray runs from the center of tile a toward the
				// center of tile b. Example: a=(1,1), b=(4,1) gives a length of 240 pixels.
				Vector2 dir = new Vector2((b.X - a.X) * Constants.TileSize, (b.Y - a.Y) * Constants.TileSize);
				float len = dir.Length();
				// When a equals b the length is zero; the loop still checks the start tile once
				// before the length test ends it.
				dir.Normalize();

				Vector2 start = new Vector2(a.X * Constants.TileSize + 40, a.Y * Constants.TileSize + 40);
				Vector2 here = new Vector2(0, 0);

				float x = 0;
				float y = 0;
				int tileX = 0;
				int tileY = 0;

				do
				{
					// Calculate current position
					x = start.X + here.X;
					y = start.Y + here.Y;

					// Current tile
					tileX = (int)(x / Constants.TileSize);
					tileY = (int)(y / Constants.TileSize);

					// Check transparency of current tile
					if (!this.Map.Tiles[tileY][tileX].IsTransparent)
						return false;

					// We must average 3 steps per tile
					here += dir * 3;
				}
				while (here.Length() < len);

				return true;
			}
			else
				throw new Exception("CheckLineOfSight with illegal parameters.");
		}

		/// <summary>
		/// Initializes the map.
		/// </summary>
		public void InitializeMap()
		{
			// The loaded playfield only serves as a source; its map is always taken, but its
			// managers only on the first call.
			Playfield pf = PlayfieldLoader.LoadPlayfield(MapInfo.Filename);

			this.Map = pf.Map;

			// Later calls keep the existing managers so creatures, items and objects survive a map
			// reload; only the tile data is replaced.
			if (firstInitialization_)
			{
				this.itemManager_ = pf.itemManager_;
				this.itemManager_.Playfield = this;

				this.creatureManager_ = pf.CreatureManager;
				this.creatureManager_.SetPlayfield(this);
				// The player is added after the loaded creatures replace the default manager, or
				// it would be lost with the old one.
				this.creatureManager_.AddCreature(PlayerState.Player);

				this.objectManager_ = pf.ObjectManager;
				this.objectManager_.SetPlayfield(this);

				this.firstInitialization_ = false;
			}

			// Add pointers to map data etc
			for (int i = 0; i < this.Map.Tiles.Count; i++)
			{
				for (int j = 0; j < this.Map.Tiles[i].Count; j++)
				{
					this.Map.Tiles[i][j].Playfield = this;

					ObjectBase o = this.objectManager_.GetObjectOnPosition(this.Map.Tiles[i][j].Position);
					if (o != null)
					{
						this.Map.Tiles[i][j].IsPassable = !o.IsBlocking;

						Door d = o as Door;
						if (d != null)
						{
							// Only blocking doors also block sight; other blocking objects stop
							// movement but stay see-through.
							if (d.IsBlocking)
								this.Map.Tiles[i][j].IsTransparent = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Completely free all map data.
		/// </summary>
		public void Free()
		{
			// After Free the managers are null, so any later access through this playfield throws
			// until it is rebuilt.
			itemManager_.Free();
			itemManager_ = null;

			creatureManager_.Free();
			creatureManager_ = null;

			objectManager_.Free();
			objectManager_ = null;

			FreeMap();
		}

		/// <summary>
		/// Frees the map data, but keeps the playfield info itself.
		/// </summary>
		public void FreeMap()
		{
			if (this.Map != null)
			{
				this.Map.Free();
				this.Map = null;
			}
		}

		/// <summary>
		/// Pre-initialized the map.
		/// </summary>
		public void PreInitializedMap()
		{
			// Running a full initialization once sets up the managers, then the tile data is
			// dropped to save memory until the map is entered.
			InitializeMap();
			FreeMap();
		}

		/// <summary>
		/// Returns a reference to the requested tile.
		/// </summary>
		public Tile RequestTile(CreatureBase c, IntTupel p)
		{
			if (p.X >= this.Map.Extents.X || p.Y >= this.Map.Extents.Y || p.X < 0 || p.Y < 0)
				return null;

			Tile t = this.Map.Tiles[p.Y][p.X];

			if (t.IsPassable)
			{
				CreatureBase o = this.CreatureManager.GetCreatureOnPosition(p);
				// The creature moves only if the tile is passable and empty, but the tile is
				// returned either way so the caller can react to what is there.
				if (o == null)
					c.Position = p;
			}

			return t;
		}

		/// <summary>
		/// Checks if a given tile is free to move on. Returns true if free.
		/// </summary>
		public bool CanMoveOnTile(IntTupel p)
		{
			if (p.X >= this.Map.Extents.X || p.Y >= this.Map.Extents.Y || p.X < 0 || p.Y < 0)
				return false;

			Tile t = this.Map.Tiles[p.Y][p.X];

			if (t.IsPassable)
			{
				CreatureBase o = this.CreatureManager.GetCreatureOnPosition(p);
				if (o == null)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Calculates the current screen center as given by the player position.
		/// </summary>
		public void UpdateScreenCenter()
		{
			screenCenter_.X = PlayerState.Player.Position.X;
			screenCenter_.Y = PlayerState.Player.Position.Y;

			// The center is clamped by the map, with 6 and 4 passed as margins, so the view does
			// not run past the map edges.
			this.Map.ValidateCenter(ref screenCenter_, 6, 4);
		}
	}
}
