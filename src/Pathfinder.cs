using System;
using System.Linq;
using Battlepaths;

namespace Battlepaths {
    /// <summary>
    /// Builds a breadth-first distance grid over a (2 * radius + 1) square window centered on the
    /// destination. A local index equals the map offset from the destination plus the radius.
    /// </summary>
    class Pathfinder {

        public struct TileLocation {
            public bool visited;
            public int distance;
            public Tile tile;
            public bool blocking;
            public bool isOnPath;
        }

        private int radius_;
        private int diameter_;
        private int center_;
        private Map map_;

        private TileLocation[,] tileLocations_;

        /// <summary>
        /// Creates a distance map of all reachable map tiles in a radius around a destination.
        /// </summary>
        /// <param name="map">The playfield we search on</param>
        /// <param name="destinationTilePosition">The destination where we want to reach.</param>
        /// <param name="radius">The maximum distance to the destination that the search algorithm accepts.</param>
        /// <param name="ignoreCreatures">Whether creatures on tiles are ignored when checking for blocking tiles.</param>
        public Pathfinder(Map map, IntTupel destinationTilePosition, int radius, bool ignoreCreatures) {
            if (map == null) throw new Exception("Map is null, cannot initiate search.");
            map_ = map;

            int destX = destinationTilePosition.X;
            int destY = destinationTilePosition.Y;

            // Abort if not on the map...
            if (destX < 0 || destX >= map_.Extents.X || destY < 0 || destY >= map_.Extents.Y) {
                throw new Exception("Destination tile out of bounds.");
            }
            // Map tiles are indexed row first, as [y][x].
            Tile destinationTile = map_.Tiles[destY][destX];

            // Set up the tile locations...
            radius_ = radius;
            // For example, radius 3 gives a 7x7 grid with the destination at local [3,3].
            diameter_ = radius * 2 + 1;
            center_ = radius;

            tileLocations_ = new TileLocation[diameter_, diameter_];
            for (int x = -1 * radius_; x <= radius_; ++x) {
                for (int y = -1 * radius_; y <= radius_; ++y) {
                    if (destX + x >= 0 && destX + x < map_.Extents.X &&
                        destY + y >= 0 && destY + y < map_.Extents.Y) {
                        Tile curTile = map_.Tiles[destY + y][destX + x];
                                                
                        // Initial values for each tile...                        
                        tileLocations_[x + radius_, y + radius_].visited = false;
                        tileLocations_[x + radius_, y + radius_].distance = -1;
                        tileLocations_[x + radius_, y + radius_].tile = curTile;

                        // Check for blocking states...
                        if (curTile != destinationTile && !curTile.MayMoveOn(ignoreCreatures)) {
                            tileLocations_[x + radius, y + radius].blocking = true;
                        }

                        if (curTile == destinationTile) {
                            tileLocations_[x + radius_, y + radius_].visited = true;
                            tileLocations_[x + radius_, y + radius_].distance = 0;
                        }
                    }
                    else {
                        // Cells outside the map keep a null tile. Every later search skips cells
                        // with a null tile.
                        tileLocations_[x + radius_, y + radius_].tile = null;
                    }
                }
            }

            // Now create the distance map...
            // Mark the neighborhoods of each distance level...
            int d = 1;
            // Each pass spreads from the cells at distance d - 1. The loop stops once a pass finds
            // no such cell.
            while (DrawLocationDistances(d))
                ++d;
        }


        /// <summary>
        /// Gets the next tile to move on when we want to move towards the destination.
        /// </summary>
        /// <param name="currentTilePosition">The current tile we are on.</param>
        /// <returns>The next tile towards the destination, or null if there is none.</returns>
        public Tile GetNextTileTowardsDestination(IntTupel currentTilePosition) {
            if (tileLocations_ == null) throw new Exception("Search not initiated.");
            if (currentTilePosition.X < 0 || currentTilePosition.X >= map_.Extents.X ||
                currentTilePosition.Y < 0 || currentTilePosition.Y >= map_.Extents.Y) throw new Exception("Tile position out of bounds.");

            for (int x = 0; x < diameter_; ++x) {
                for (int y = 0; y < diameter_; ++y) {
                    // Returns null when the current position lies outside the window or has no
                    // neighbor closer to the destination.
                    if (tileLocations_[x, y].tile != null && tileLocations_[x, y].tile.Position == currentTilePosition) {
                        IntTupel nextLoc = GetNextLocationTowardsDestination(x, y);
                        if (nextLoc != null) return tileLocations_[nextLoc.X, nextLoc.Y].tile;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the backwards path from the specified location to the destination.
        /// The path is marked by setting the according value in the isOnPath member
        /// of each tile to true.
        /// </summary>
        /// <param name="startX">The x coordinate of the path start.</param>
        /// <param name="startY">The y coordinate of the path start.</param>
        public void MarkPathToDestination(int startX, int startY) {
            TileLocation tl = tileLocations_[startX, startY];
            IntTupel nextLoc = new IntTupel(startX, startY);
            // Takes one step per distance level. The start cell itself is not marked, but the
            // destination is.
            for (int d = tl.distance; d > 0; --d) {
                nextLoc = GetNextLocationTowardsDestination(nextLoc.X, nextLoc.Y);
                if (nextLoc == null) throw new Exception("Error in distance map.");
                tileLocations_[nextLoc.X, nextLoc.Y].isOnPath = true;
            }
        }

        /// <summary>
        /// The tile locations of the distance map.
        /// </summary>
        public TileLocation[,] TileLocations {
            get { return tileLocations_; }
        }



        private bool DrawLocationDistances(int d) {
            bool addedNewMarks = false;
            for (int x = 0; x < diameter_; ++x) {
                for (int y = 0; y < diameter_; ++y) {
                    TileLocation tl = tileLocations_[x, y];
                    // Blocking cells receive a distance but never spread it further, so no path
                    // runs through them.
                    if (tl.distance == d - 1 && tl.visited && !tl.blocking && tl.tile != null) {
                        addedNewMarks = true;
                        MarkNeighborhood(x, y);
                    }
                }
            }
            return addedNewMarks;
        }

        private IntTupel GetNextLocationTowardsDestination(int fromX, int fromY) {
            if (fromX < 0 || fromX >= diameter_ || fromY < 0 || fromY >= diameter_) throw new Exception("Location out of bounds.");

            TileLocation curLocation = tileLocations_[fromX, fromY];
            int newX = 0;
            int newY = 0;

            for (int x = -1; x <= 1; ++x) {
                for (int y = -1; y <= 1; ++y) {
                        // Only orthogonal neighbors count. The first neighbor found with a smaller
                        // distance wins, scanning x from -1 to 1 and then y.
                        if (x == 0 || y == 0) {
                        newX = fromX + x;
                        newY = fromY + y;
                        if (newX >= 0 && newX < diameter_ && newY >= 0 && newY < diameter_) {
                            TileLocation loc2 = tileLocations_[newX, newY];
                            if (loc2.distance >= 0 && loc2.distance < curLocation.distance &&
                                !loc2.blocking && loc2.tile != null) {
                                return new IntTupel(newX, newY);
                            }
                        }
                    }
                }
            }
            return null;
        }

        private void MarkNeighborhood(int x, int y) {
            TileLocation tl = tileLocations_[x, y];
            int newDist = tl.distance + 1;
            int newX = 0, newY = 0;

            for (int a = -1; a <= 1; ++a) {
                for (int b = -1; b <= 1; ++b) {
                    if (a != 0 && b != 0) continue;

                    newX = x + a;
                    newY = y + b;
                    if (newX >= 0 && newX < diameter_ && newY >= 0 && newY < diameter_) {
                        // Levels are processed in increasing order, so the first visit already
                        // gives the shortest distance. Blocking and off-map cells also get visited
                        // and given a distance here.
                        if (!tileLocations_[newX, newY].visited) {
                            tileLocations_[newX, newY].visited = true;
                            tileLocations_[newX, newY].distance = newDist;
                        }
                    }
                }
            }
        }
    }
}
