using System;
using System.Collections.Generic;
using System.Linq;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths
{
    /// <summary>
    /// The map of a playfield. The actual visual representation is done by the instantiated
    /// tiles, which are saved in a two-dimensional list.
    /// This list can either be completely used or only in a specific range
    /// for displaying around the player. An extents property indicates the overall size
    /// of a map.
    /// </summary>
    public class Map
    {
          /// <summary>
          /// Will be filled with positions of level change guards that determine
          /// where a player enters a map depending on the level he left from.
          /// </summary>
          Dictionary<int, IntTupel> entryPositions_;
          
          /// <summary>
          /// These settings are only stored here. Nothing in this class reads them.
          /// </summary>
          public int AutoOvergrow { get; set; }
          public bool AutoWallShadows { get; set; }
          public bool AutoWallEndings { get; set; }
          public int AutoWaterEndings { get; set; }
          /// <summary>
          /// Contains the extents of the map in a two-dimensional fashion.
          /// </summary>
          public IntTupel Extents { get; set; }
          List<LevelChangeGuard> levelChangeGuards_ = new List<LevelChangeGuard>();

          /// <summary>
          /// Allows to customize the captions for the signs.
          /// </summary>
          Dictionary<int, string> signCaptions_ = new Dictionary<int,string>();

        /// <summary>
        /// The 2-dimensional map of tiles in its native format.
        /// </summary>
        public List<List<Tile>> Tiles { get; set; }


          public List<LevelChangeGuard> LevelChangeGuards
          {
               get { return levelChangeGuards_; }
          }

          /// <summary>
          /// Returns the area in which actors can be moved - this is a map extent
          /// reduced by one square on every side (so it becomes a width x height value)
          /// </summary>
          public IntTupel MapLimits
          {
               get
               {
                    // Example: extents 20x15 give limits 19x14.
                    return new IntTupel(Extents.X - 1, Extents.Y - 1);
               }

          }

          public Dictionary<int, string> SignCaptions
          {
               get
               {
                    return signCaptions_;
               }
          }
        

        public Map(IntTupel extents)
        {
            Extents = extents;
            entryPositions_ = new Dictionary<int, IntTupel>();
            AutoWallEndings = true;
        }

        /// <summary>
        /// Dictionary.Add throws when the same fromLevel is added twice.
        /// </summary>
        public void AddEntryPosition(int fromLevel, IntTupel position)
        {
                 if (entryPositions_ == null)
                 {
                      entryPositions_ = new Dictionary<int, IntTupel>();
                 }

            // The null check allows entries to be added again after Free.
            entryPositions_.Add(fromLevel, position);
        }

          public void AddSignCaption(int number, string text)
          {
               signCaptions_[number] = text;
          }

          /// <summary>
          /// Frees every tile and drops all references. The map cannot be used again after this,
          /// except for adding entry positions.
          /// </summary>
          public void Free()
          {
               levelChangeGuards_ = null;
               signCaptions_ = null;
               entryPositions_ = null;

               if (Tiles != null)
               {
                    for (int i = 0; i < Tiles.Count; i++)
                    {
                         for (int j = 0; j < Tiles[i].Count; j++)
                         {
                              Tiles[i][j].Free();
                              Tiles[i][j] = null;
                         }

                         Tiles[i] = null;
                    }

                    Tiles = null;
               }
          }

          /// <summary>
          /// Returns all creatures that are currently standing on the map's tiles.
          /// </summary>
          /// <param name="monstersOnly">If true, only monsters are returned.</param>
          /// <returns>A list of creatures on the map.</returns>
          public List<CreatureBase> GetCreatures(bool monstersOnly)
          {
               List<CreatureBase> creatures = new List<CreatureBase>();

               // Throws if Tiles has not been set or the map has been freed.
               foreach (var row in Tiles)
               {
                    foreach (var tile in row)
                    {
                         // Each tile asks its own playfield's creature manager, so a tile can
                         // report a creature only from the playfield that tile belongs to.
                         CreatureBase c = tile.Playfield.CreatureManager.GetCreatureOnPosition(tile.Position);

                         if (c != null)
                         {
                              if (!monstersOnly || c is Monster)
                              {
                                   creatures.Add(c);
                              }
                         }
                    }
               }

               return creatures;
          }

        /// <summary>
        /// Gets the position on the map that represents the player's entry by using a level change
        /// guard. If the guard doesn't exist, the default position is returned,
        /// which is the level 0 entry.
        /// </summary>
        /// <param name="fromLevel">The level a character left from.</param>
        /// <returns>The position that a level change guard is located at on the
        /// playfield.</returns>
        public IntTupel GetEntryPosition(int fromLevel)
        {
            if (entryPositions_.ContainsKey(fromLevel))
                return entryPositions_[fromLevel];

            // Throws KeyNotFoundException if there is no level 0 entry.
            return entryPositions_[0];
        }

        /// <summary>
        /// Creates a small map from this map. Only the tiles are cut out of that map and
        /// constitute a visible part of a map.
        /// </summary>
        /// <param name="centerCoordinates">the centre of the map part cut out from the upper map.
        /// The new (smaller) map gets the extents w * 2 + 1 and h * 2 + 1.</param>
        /// <param name="w">The new map's width in both positive and negative direction.</param>
        /// <param name="h">The new map's height in both positive and negative direction.</param>
        /// <returns>A map that is a sub map of this map.</returns>
        public Map GetMapPart(IntTupel centerCoordinates, int w, int h)
        {
            // The height is clamped so that the window is at most one row taller than the map. The
            // width is not clamped.
            if (h * 2 > Extents.Y)
            {
                h = Extents.Y / 2;
            }

            IntTupel c = new IntTupel(centerCoordinates.X, centerCoordinates.Y);

            ValidateCenter(ref c, w, h);
            // The extents are always 2w+1 by 2h+1, but the tile rows may be cut short at the right
            // and bottom edges. Example: w 5 and h 4 give extents 11x9.
            Map newMap = new Map(new IntTupel(w * 2 + 1, h * 2 + 1));
            newMap.Tiles = new List<List<Tile>>();

            // Rows and columns are cut off at the map edge. The start (c - w, c - h) relies on
            // ValidateCenter keeping it at 0 or above.
            int right = Math.Min(Extents.X - 1, c.X + w);
            int bottom = Math.Min(Extents.Y - 1, c.Y + h);

            for (int y = c.Y - h; y <= bottom; y++)
            {
                List<Tile> line = new List<Tile>();

                for (int x = c.X - w; x <= right; x++)
                {
                    // Shares the tile objects with this map rather than copying them, so freeing
                    // the part would free tiles of the whole map.
                    line.Add(Tiles[y][x]);
                }

                newMap.Tiles.Add(line);
            }

            return newMap;
        }

        /// <summary>
        /// Creates a map part from a map and returns it as a flat list.
        /// </summary>
        /// <param name="coordinates">The center coordinates of the tile list.</param>
        /// <param name="w">The width that is cut out of this map to from a tile list.</param>
        /// <param name="h">The height that is cut out of this map to from a tile list.</param>
        /// <returns>A map part as a list of tiles.</returns>
        public List<Tile> GetMapPartAsTileList(IntTupel coordinates, int w, int h)
        {
            // Same clamping and bounds rules as GetMapPart. Tiles are listed row by row, top to
            // bottom.
            if (h * 2 > Extents.Y)
            {
                h = Extents.Y / 2;
            }

            IntTupel c = new IntTupel(coordinates.X, coordinates.Y);
            ValidateCenter(ref c, w, h);
            List<Tile> newMap = new List<Tile>();

            int right = Math.Min(Extents.X - 1, c.X + w);
            int bottom = Math.Min(Extents.Y - 1, c.Y + h);

            for (int y = c.Y - h; y <= bottom; y++)
            {
                for (int x = c.X - w; x <= right; x++)
                {
                    newMap.Add(Tiles[y][x]);
                }
            }

            return newMap;
        }

        /// <summary>
        /// Returns a tile at the given position.
        /// </summary>
        /// <param name="position">The tile's position within the map's range.</param>
        /// <returns>The tile at the given position. Null, if the position is outside
        /// the map's extents.</returns>
        public Tile GetTile(IntTupel position)
        {
            // Positions are read as (column, row), and Tiles is indexed [Y][X].
            if (position.X >= Extents.X || position.Y >= Extents.Y
                || position.X < 0 || position.Y < 0)
            {
                return null;
            }

            return Tiles[position.Y][position.X];
        }

        /// <summary>
        /// Corrects some coordinates so that they fit into a map when copying part of the map
        /// in the neighborhood of coordinates.
        /// </summary>
        /// <param name="coordinates">the coordinates to check</param>
        /// <param name="w">The horizontal radius to check.</param>
        /// <param name="h">The vertical radius to check.</param>
        public void ValidateCenter(ref IntTupel coordinates, int w, int h)
        {
            // Using <= also moves a center whose window would start exactly at 0. Example: w 5 and
            // X 3 give X 5, so the window is columns 0 to 10.
            if (coordinates.X - w <= 0)
            {
                coordinates.X = w;
            }
            else if (coordinates.X + w > Extents.X - 1)
            {
                coordinates.X = Math.Max(w, Extents.X - w - 1);
            }

            if (coordinates.Y - h <= 0)
            {
                // If the map is smaller than the window, the center stays at the radius in either
                // branch and the far edge is left to the Math.Min clamp in the callers.
                coordinates.Y = h;
            }
            else if (coordinates.Y + h > Extents.Y - 1)
            {
                coordinates.Y = Math.Max(h, Extents.Y - h - 1);
            }

        }
    }
}
