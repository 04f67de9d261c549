/*
 * Builds a Playfield from a tile-map XML file under Content/Maps. It streams the file with an
 * XmlReader: map size, map properties and tileset first-gids are read from attributes, and each
 * layer's comma-separated data becomes tile numbers that AddLayer applies to a shared Tile grid.
 * Creature, object and NPC cells are held in static dictionaries until the flags layer is read,
 * where ProcessFlag spawns them or places loot. After parsing, optional passes chosen by map
 * properties derive wall layers, wall endings, shadows, water endings and overgrowth from a
 * bitmask of each tile's eight neighbours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Util;
using Battlepaths.Npcs;
namespace Battlepaths
{
	public static class PlayfieldLoader
	{
		/// <summary>
		/// Object type number from the objects layer that ProcessFlag treats as an entry point: the
		/// tile is registered with the map under its flag value and made passable again.
		/// </summary>
		const int MAGIC_WALL_ID = 8;


		/// <summary>
		/// Pending spawns keyed by tile position (X = column, Y = row) holding the raw type number
		/// from the creatures, npcs and objects layers. AddLayer fills them, ProcessFlag reads them
		/// while the flags layer is applied, and LoadPlayfield clears them before returning, so
		/// those layers must come before the flags layer in the file.
		/// </summary>
		static Dictionary<IntTupel, int> monstersToAdd = new Dictionary<IntTupel, int>();
		static Dictionary<IntTupel, int> npcsToAdd = new Dictionary<IntTupel, int>();
		static Dictionary<IntTupel, int> objectsToAdd = new Dictionary<IntTupel, int>();


		/// <summary>
		/// Width (X) and height (Y) in tiles, read from the map element; every layer's data block
		/// must hold exactly X * Y values.
		/// </summary>
		private static IntTupel mapExtents { get; set; }
		/// <summary>
		/// Tile grid indexed [row][col], created by the first AddLayer call of a load and handed to
		/// the Map once parsing ends.
		/// </summary>
		private static List<List<Tile>> Tiles { get; set; }

		/// <summary>
		/// Loads and post-processes one map; relies on the static fields, which it resets at the
		/// start (grid, extents) and end (spawn dictionaries).
		/// </summary>
		public static Playfield LoadPlayfield(string filename)
		{
			Playfield playfield = new Playfield();
			// Clearing the grid makes AddLayer build a fresh one for this map instead of layering
			// onto the previous map's tiles.
			Tiles = null;

			string layerName = null;
			mapExtents = new IntTupel();
			Dictionary<String, int> tilesetGidMapping = new Dictionary<string, int>();
			int lastFirstgid = 0;

			using (XmlReader reader = XmlReader.Create("Content/Maps/" + filename))
			{
				while (reader.Read())
				{
					switch (reader.NodeType)
					{
						case XmlNodeType.Element:
							if (reader.Name == "map")
							{
								// Attribute names are matched exactly; a missing width or height
								// leaves that extent at its default.
								while (reader.MoveToNextAttribute()) // next attribute
								{
									if (reader.Name == "width")
									{
										mapExtents.X = Convert.ToInt32(reader.Value);
									}
									if (reader.Name == "height")
									{
										mapExtents.Y = Convert.ToInt32(reader.Value);
									}
								}
								break;
							}
							if (reader.Name == "property")
							{
								ReadMapProperty(playfield.Map, reader);
								break;
							}
							if (reader.Name == "tileset")
							{
								// Attributes are read in document order, so firstgid has to come
								// before name for the name to be mapped to this tileset's gid
								// rather than the previous one's. A repeated tileset name makes
								// Dictionary.Add throw.
								while (reader.MoveToNextAttribute()) // next attribute
								{
									if (reader.Name == "firstgid")
									{
										lastFirstgid = Convert.ToInt32(reader.Value);
									}
									if (reader.Name == "name")
									{
										tilesetGidMapping.Add(reader.Value, lastFirstgid);
									}
								}
								break;
							}
							if (reader.Name == "layer")
							{
								while (reader.MoveToNextAttribute()) // next attribute
								{
									if (reader.Name == "name")
									{
										layerName = reader.Value;
										// Any name containing ground-deco, ground_deco or overlay
										// (any case) is reduced to a single canonical name, which
										// is both what AddLayer switches on and the key used to
										// find the layer's tileset gid.
										if (layerName.ToLower().Contains("ground-deco") || layerName.ToLower().Contains("ground_deco"))
										{
											layerName = "ground-deco";
										}
										if (layerName.ToLower().Contains("overlay"))
										{
											layerName = "overlay";
										}
									}
								}
								break;
							}
							break;
						// Text nodes are taken to be the current layer's CSV tile data.
						case XmlNodeType.Text:
							string[] data = reader.Value.Split(',');
							// The gid offset is looked up by layer name, so every layer needs a
							// tileset with the same (canonical) name; otherwise the indexer throws
							// KeyNotFoundException.
							ReadDataBlock(playfield, layerName, tilesetGidMapping[layerName], data);
							break;
						
					}
				}
			}

			// The Map receives the grid only after all layers are read; the passes below work on
			// map.Tiles and need the objects that were placed during the flags layer.
			playfield.Map.Extents = mapExtents;
			playfield.Map.Tiles = Tiles;

			// Runs before CreateWallEndings; it inserts extra wall ids at the front of WallLayers,
			// so the original wall stays last, where CreateWallEndings reads it.
			FinalizeWallLayers(playfield.Map);

			if (playfield.Map.AutoWallEndings)
			{
				CreateWallEndings(playfield.Map);
			}
			if (playfield.Map.AutoWallShadows)
			{
				CreateShadows(playfield.Map);
			}
			// Water endings run before overgrowth, and both write Tile.Overgrow only when it is
			// still 0, so values from the map's overgrow layer come first, then water endings,
			// then overgrowth.
			if (playfield.Map.AutoWaterEndings > 0)
			{
				CreateWaterEndings(playfield.Map);
			}
			if (playfield.Map.AutoOvergrow > 0)
			{
				CreateOvergrow(playfield.Map);
			}
			// The dictionaries are static, so leaving entries behind would spawn this map's
			// creatures and objects again in the next load.
			if (monstersToAdd != null)
				monstersToAdd.Clear();
			if (objectsToAdd != null)
				objectsToAdd.Clear();
			if (npcsToAdd != null)
				npcsToAdd.Clear();
			
			return playfield;
		}


		/// <summary>
		/// Converts one layer's flat CSV values into rows of tileset-local numbers and applies them
		/// through AddLayer. A count other than width * height throws; a non-numeric value makes
		/// Convert.ToInt32 throw.
		/// </summary>
		static List<List<int>> ReadDataBlock(Playfield playfield, string layerName, int layerGid, string[] data)
		{
			// decode the layer data
			if (data.Length != mapExtents.X * mapExtents.Y)
				throw new Exception("inconsistent mapdata (extents)");

			List<List<int>> layerData = new List<List<int>>();
			for (int row = 0; row < mapExtents.Y; row++)
			{
				List<int> thisRow = new List<int>();
				for (int col = 0; col < mapExtents.X; col++)
				{
					// Row-major order: cell (row, col) is at row * width + col. Example: width 20,
					// row 2, col 3 gives index 43.
					int tileNo = Convert.ToInt32(data[row * mapExtents.X + col]);
					if (tileNo > 0)
					{
						// position in tileset = currentID - (firstGID - 1)
						tileNo -= (layerGid - 1);
					}
					thisRow.Add(tileNo);
				}
				layerData.Add(thisRow);
			}

			AddLayer(layerName, layerData, playfield);

			return layerData;
		}


		/// <summary>
		/// Applies one map property element to the Map. Names are matched exactly for the Auto*
		/// flags and by lowercase substring for signs and level-change guards; int.Parse throws on
		/// a non-numeric value.
		/// </summary>
		static void ReadMapProperty(Map map, XmlReader reader)
		{
			String propName = reader.GetAttribute("name");
			if (propName == "AutoOvergrow")
			{
				map.AutoOvergrow = int.Parse(reader.GetAttribute("value"));
			}
			if (propName == "AutoWallEndings")
			{
				// AutoWallEndings is on for any positive number, while AutoWallShadows below is on
				// only for the exact string 1.
				map.AutoWallEndings = int.Parse(reader.GetAttribute("value")) > 0;
			}
			if (propName == "AutoWaterEndings")
			{
				map.AutoWaterEndings = int.Parse(reader.GetAttribute("value"));
			}
			if (propName == "AutoWallShadows")
			{
				map.AutoWallShadows = (reader.GetAttribute("value") == "1");
			}
			if (propName.ToLower().Contains("sign"))
			{
				// Everything after the first four characters is the sign number. Example: Sign12
				// gives signID 12, and its value becomes that sign's caption.
				string signNo = propName.Substring(4);
				int signID = int.Parse(signNo);
				map.AddSignCaption(signID, reader.GetAttribute("value"));
			}
			if (propName.ToLower().Contains("levelchangeguard"))
			{
				// The 16-character prefix is cut off and the rest is the destination level; the
				// value holds quest series id and quest id. Example: LevelChangeGuard3 with value
				// 2,7 gives destination 3, series 2, quest 7.
				int destinationLevel = int.Parse(propName.Substring(16));
				string questCond = reader.GetAttribute("value");
				String[] cond = questCond.Split(',');
				int questSeriesId = int.Parse(cond[0]);
				int questId = int.Parse(cond[1]);

				LevelChangeGuard lcg = new LevelChangeGuard();
				lcg.destinationLevel = destinationLevel;
				lcg.requiredQuestId = questId;
				lcg.requiredQuestSeriesId = questSeriesId;
				map.LevelChangeGuards.Add(lcg);
			}
		}

		/// <summary>
		/// Writes one layer's numbers into the tile grid, building the grid of width by height
		/// Tiles first if needed. Zero cells are skipped for every layer except flags, and layer
		/// names not listed are ignored.
		/// </summary>
		static void AddLayer(string layerName, List<List<int>> layerData, Playfield playfield)
		{
			if (Tiles == null)
			{
				Tiles = new List<List<Tile>>();
				for (int row = 0; row < mapExtents.Y; row++)
				{
					List<Tile> thisRow = new List<Tile>();
					for (int col = 0; col < mapExtents.X; col++)
					{
						thisRow.Add(new Tile(col, row, playfield));
					}
					Tiles.Add(thisRow);
				}
			}
			int currentDataValue;
			Tile currentTile;
			for (int row = 0; row < mapExtents.Y; row++)
			{
				for (int col = 0; col < mapExtents.X; col++)
				{
					currentTile = Tiles[row][col];
					currentDataValue = layerData[row][col];
					if (currentDataValue != 0)
						switch (layerName.ToLower())
						{
							case "ground":
								currentTile.GroundLayer = currentDataValue;
								break;
							case "ground-deco":
								currentTile.AddGroundDecoLayer(currentDataValue);
								break;
							case "walls":
								currentTile.WallLayers.Add(currentDataValue);
								// Wall tiles block both movement and sight; obstacle tiles below
								// block only movement.
								currentTile.IsPassable = false;
								currentTile.IsTransparent = false;
								break;
							case "obstacles":
								currentTile.ObstacleLayer = currentDataValue;
								currentTile.IsPassable = false;
								break;
							case "overgrow":
								currentTile.Overgrow = currentDataValue;
								break;
							case "creatures":
							{
								// Creature cells must be above 1 to be queued, while object cells
								// are queued for any non-zero value.
								if (currentDataValue > 1)
								{
									monstersToAdd.Add(new IntTupel(col, row), currentDataValue);
								}
								break;
							}
							case "objects":
							{
								objectsToAdd.Add(new IntTupel(col, row), currentDataValue);
								break;
							}
							case "npcs":
							{
								if (currentDataValue > 0)
								{
									npcsToAdd.Add(new IntTupel(col, row), currentDataValue);
								}
								break;
							}
							case "overlay":
								currentTile.AddOverlayLayer(currentDataValue);
								break;
							case "groups":
								// Group numbers are passed to both the creature and the object
								// manager for the same position.
								playfield.CreatureManager.SetGroupIdOnPosition(col, row, currentDataValue);
								playfield.ObjectManager.SetGroupIdOnPosition(col, row, currentDataValue);
								break;
						}
					// Outside the non-zero check, so ProcessFlag runs for every cell of the flags
					// layer, including cells with value 0.
					if (layerName.ToLower() == "flags")
					{
						ProcessFlag(playfield, currentDataValue, currentTile);
					}
				}
			}

		}


		/// <summary>
		/// Resolves one flags-layer cell. If a creature, object or NPC is queued at the tile, the
		/// flag value is passed as its parameter; otherwise the flag itself becomes loot: a
		/// treasure key, a quest item or gold.
		/// </summary>
		static void ProcessFlag(Playfield playfield, int currentDataValue, Tile currentTile)
		{
			bool doLootGeneration = true;

			IntTupel currentTilePos = new IntTupel(currentTile.Position.X, currentTile.Position.Y);

			if (monstersToAdd != null)
			{
				if (monstersToAdd.ContainsKey(currentTilePos))
				{
					// The queued creature number selects the monster and the flag value is passed
					// as the second argument; the position is set only when a monster is returned.
					Monster monster = playfield.CreatureManager.CreateMonster(monstersToAdd[currentTilePos], currentDataValue);
					if (monster != null)
						monster.Position = currentTilePos;
					doLootGeneration = false;
				}
			}

			if (objectsToAdd != null && objectsToAdd.ContainsKey(currentTilePos))
			{
				// A magic wall's flag value is the id of a map entry position, and the tile is
				// made passable even if the walls layer blocked it.
				if (objectsToAdd[currentTilePos] == MAGIC_WALL_ID) // magic wall
				{
					playfield.Map.AddEntryPosition(currentDataValue, currentTilePos);
					currentTile.IsPassable = true;
				}
				ObjectBase objectBase = ObjectCreator.CreateObject(objectsToAdd[currentTilePos], currentDataValue, playfield, currentTilePos);
				playfield.ObjectManager.AddObject(objectBase, currentTile.Position);
				
				doLootGeneration = false;
			}
			else if (npcsToAdd != null && npcsToAdd.ContainsKey(currentTilePos))
			{
				// NPCs are checked only when no object is queued at the tile.
				NpcBase npc = NpcCreator.CreateNpc(currentTile, npcsToAdd[currentTilePos], currentDataValue);
				playfield.CreatureManager.AddCreature(npc);
				doLootGeneration = false;
			}


			if (doLootGeneration)
			{
				// special key
				if (currentDataValue == Constants.TreasureKeyFlag)
				{
					currentTile.Playfield.ItemManager.AddItem(ItemGenerator.GenerateTreasureKey(), currentTile.Position);
				}
				else if (currentDataValue >= Constants.ActionFigureFirstFlag) // quest items
				{
					// Flag values from ActionFigureFirstFlag upward are shifted by
					// ActionFigureFlagIdOffset into item ids and cast to EquipableItem.
					EquipableItem item = (EquipableItem)ItemGenerator.GetItemById(currentDataValue + Constants.ActionFigureFlagIdOffset);
					currentTile.Playfield.ItemManager.AddItem(item, currentTile.Position);
				}
				else
				{
					// Gold is drawn around ten times the flag value. Example: flag 5 passes 45 and
					// 55 to the random generator; flag 0 passes 0 and 0.
					int minGold = currentDataValue * 10 - currentDataValue;
					int maxGold = currentDataValue * 10 + currentDataValue;
					int gold = BpRandom.GetRandomInteger(minGold, maxGold);
					currentTile.Playfield.ItemManager.AddGold(gold, currentTile.Position);
				}
				
			}
		}

		/// <summary>
		/// Sets ShadowLayer on open tiles beside walls: the tile to a wall's left gets 5, 4 or 6
		/// depending on whether the tiles above are walls, the tile below-left may get 3, and the
		/// tile below gets 2 or 1. Tiles are visited row by row, so a later wall can overwrite a
		/// shadow set earlier.
		/// </summary>
		static void CreateShadows(Map map)
		{
			List<List<Tile>> tiles = map.Tiles;
			for (int row = 0; row < tiles.Count; row++)
			{
				for (int col = 0; col < tiles[row].Count; col++)
				{
					if (tiles[row][col].WallLayers.Count > 0)
					{
						/*
						 * XXX OOO
						 * XAO OOO
						 * XXO XXX
						 */
						Tile t_left = null, t_right = null, t_up = null, t_down = null;
						if (col - 1 > 0)
							t_left = tiles[row][col - 1];
						if (col + 1 < tiles[row].Count)
							t_right = tiles[row][col + 1];
						if (row - 1 > 0)
							t_up = tiles[row - 1][col];
						if (row + 1 < tiles.Count)
							t_down = tiles[row + 1][col];

						// schatten horizontal
						if (t_left != null && t_left.WallLayers.Count == 0)
						{
							if (t_up != null && t_up.WallLayers.Count == 0)
							{
								t_left.ShadowLayer = 5;
							}
							else if (row > 0 && tiles[row - 1][col - 1].WallLayers.Count == 0)
							{
								t_left.ShadowLayer = 4;
							}
							else
							{
								t_left.ShadowLayer = 6;
							}
							// diagonal shadow
							if (row > 0 && row + 1 < tiles.Count && col - 1 > 0 && t_down.WallLayers.Count == 0)
							{
								tiles[row + 1][col - 1].ShadowLayer = 3;
							}
						}

						// schatten vertikal
						if (row + 1 < tiles.Count && tiles[row + 1][col].WallLayers.Count == 0)
						{
							// Shadow 2 is used when both the tile below and the tile to the right
							// are open; otherwise the tile below gets 1.
							if (t_down != null && t_down.WallLayers.Count == 0 && t_right != null && t_right.WallLayers.Count == 0)
							{
								t_down.ShadowLayer = 2;
							}
							else
							{
								t_down.ShadowLayer = 1;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Replaces wall ids whose value mod 25 is 8 with an ending sprite picked from the 3x3
		/// neighbourhood, where each neighbour with no wall or a wall id mod 25 below 8 sets one
		/// bit. Ids come in blocks of 25 per wall colour, so id / 25 is the colour index.
		/// </summary>
		static void CreateWallEndings(Map map)
		{
			List<List<Tile>> tiles = map.Tiles;
			for (int row = 0; row < tiles.Count; row++)
			{
				for (int col = 0; col < tiles[row].Count; col++)
				{
					
					int sum = 0;
					int currentWall = 0;
					if (tiles[row][col].WallLayers.Count > 0)
					{
						// Only the last wall layer is considered, both for this tile and for its
						// neighbours.
						currentWall = tiles[row][col].WallLayers.Last();
					}

					if (currentWall % 25 == 8)
					{
						int mult = 0;
						// checking the 3x3 neighboorhood, if there is either no wall or one of the lower classes in that tile. if so, it's wall c)
						for (int rowNeighbor = row - 1; rowNeighbor <= row + 1; rowNeighbor++)
						{
							for (int colNeighbor = col - 1; colNeighbor <= col + 1; colNeighbor++)
							{
								if (rowNeighbor >= 0 && rowNeighbor < map.Extents.Y && colNeighbor >= 0 && colNeighbor < map.Extents.X
									&& (tiles[rowNeighbor][colNeighbor].WallLayers.Count == 0 || tiles[rowNeighbor][colNeighbor].WallLayers.Last() % 25 < 8)) // bitmaskierungs-magic
								{
									// Neighbour slots 0 to 8 are numbered row-major around the
									// tile; the centre (4) is skipped and higher slots shift down,
									// giving bits 1 top-left, 2 top, 4 top-right, 8 left, 16
									// right, 32 bottom-left, 64 bottom, 128 bottom-right.
									// Neighbours outside the map never set a bit.
									mult = 3*(rowNeighbor - (row - 1)) + colNeighbor - (col - 1);
									if (mult != 4)
									{
										if (mult > 4)
											mult--;
										sum += (int)Math.Pow(2, mult);
									}
								}
							}
						}

						// Example: wall 33 (33 mod 25 = 8) with only the right neighbour open
						// gives sum 16, sprite offset 2, so the wall becomes 35. The tile's wall
						// layers are replaced by this single id.
						int addSprite = GetSpriteIdFromNeighborhoodSum(sum) + currentWall;
						tiles[row][col].WallLayers.Clear();
						tiles[row][col].WallLayers.Add(addSprite);

						int cornerSprite = GetWallCornerIdFromNeighborhoodSum(sum);
						if (cornerSprite > 0)
						{
							int wallColorIndex = currentWall / 25;
							// Corner sprites are 15 per colour. Example: wall 33 with only the
							// top-left neighbour open gives sum 1, sprite offset 0 (the wall stays
							// 33) and corner 1 + 15 * 1 = 16.
							tiles[row][col].WallEndingCorner = cornerSprite + 15 * wallColorIndex;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds grass-style borders to dry tiles next to shallow water, ground id mod 15 = 5. Each
		/// AutoOvergrow value selects a block of 16 sprites, and the neighbourhood bits are built
		/// as in CreateWallEndings.
		/// </summary>
		static void CreateOvergrow(Map map)
		{
			List<List<Tile>> tiles = map.Tiles;
			int baseOvergrowId = (map.AutoOvergrow - 1) * 16;

			for (int row = 0; row < tiles.Count; row++)
			{
				for (int col = 0; col < tiles[row].Count; col++)
				{

					int sum = 0;
					Tile tile = tiles[row][col];
					ObjectBase obj = tile.Playfield.ObjectManager.GetObjectOnPosition(tile.Position);
					if (tile.GroundLayer % 15 != 5 // 5 is shallow water
						&& !(obj is Fluid)) // and not fluid in general
					{
						int mult = 0;
						// checking the 3x3 neighboorhood, if there is shallow water in that tile.
						for (int rowNeighbor = row - 1; rowNeighbor <= row + 1; rowNeighbor++)
						{
							for (int colNeighbor = col - 1; colNeighbor <= col + 1; colNeighbor++)
							{
								if (rowNeighbor >= 0 && rowNeighbor < map.Extents.Y && colNeighbor >= 0 && colNeighbor < map.Extents.X
									&& ( tiles[rowNeighbor][colNeighbor].GroundLayer % 15 == 5))
								{
									mult = 3 * (rowNeighbor - (row - 1)) + colNeighbor - (col - 1);
									if (mult != 4)
									{
										if (mult > 4)
											mult--;
										sum += (int)Math.Pow(2, mult);
									}
								}
							}
						}

						int addSpriteSum = GetSpriteIdFromNeighborhoodSum(sum);
						int addSprite = addSpriteSum + baseOvergrowId;
						// Only tiles without overgrowth get one. Example: AutoOvergrow 2 gives
						// base 16; shallow water only to the left gives sum 8, offset 4, Overgrow
						// 20.
						if (tile.Overgrow == 0)
						{
							if (sum > 0 && addSpriteSum > 0)
							{
								tile.Overgrow = addSprite;
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// Gives each tile holding a Fluid object a border sprite in Tile.Overgrow, where every
		/// in-bounds neighbour without a Fluid sets a bit. AutoWaterEndings selects a block of 16
		/// sprites; the value 1 gives base 0 and uses the special table instead of the standard
		/// one.
		/// </summary>
		static void CreateWaterEndings(Map map)
		{
			List<List<Tile>> tiles = map.Tiles;
			int baseEndingsId = (map.AutoWaterEndings - 1) * 16;

			for (int row = 0; row < tiles.Count; row++)
			{
				for (int col = 0; col < tiles[row].Count; col++)
				{

					int sum = 0;
					Tile tile = tiles[row][col];
					ObjectBase obj = tiles[row][col].Playfield.ObjectManager.GetObjectOnPosition(tile.Position);
					if (obj is Fluid)
					{
						int mult = 0;
						// checking the 3x3 neighboorhood
						// if there is water in that tile, its value is 0000. if not, the value is 1111! :D
						for (int rowNeighbor = row - 1; rowNeighbor <= row + 1; rowNeighbor++)
						{
							for (int colNeighbor = col - 1; colNeighbor <= col + 1; colNeighbor++)
							{
								if (rowNeighbor >= 0 && rowNeighbor < map.Extents.Y && colNeighbor >= 0 && colNeighbor < map.Extents.X)
								{
									ObjectBase obj2 = tiles[rowNeighbor][colNeighbor].Playfield.ObjectManager.GetObjectOnPosition(new IntTupel(colNeighbor, rowNeighbor));
									if (!(obj2 is Fluid))
									{
										mult = 3 * (rowNeighbor - (row - 1)) + colNeighbor - (col - 1);
										if (mult != 4)
										{
											if (mult > 4)
												mult--;
											sum += (int)Math.Pow(2, mult);
										}
									}
								}
							}
						}

						// Example: AutoWaterEndings 3 gives base 32; a non-fluid tile only above
						// gives sum 2, offset 1, Overgrow 33. With AutoWaterEndings 1, sum 12
						// gives 16 from the special table, where the standard table gives 4.
						int addSprite = 0;
						// checking if map uses special waterend-set or not
						if (baseEndingsId != 0)
						{
							addSprite = GetSpriteIdFromNeighborhoodSum(sum);
						}
						else
						{
							addSprite = GetSpecialWaterendingSpriteIdFromNeighborhoodSum(sum);
						}
						

						if (tile.Overgrow == 0
							&& sum > 0)
						{
							if (addSprite > 0)
							{
								tile.Overgrow = addSprite + baseEndingsId;
							}
						}

					}
				}
			}
		}

		/// <summary>
		/// For walls whose first id mod 25 is 9, 12, 13, 15, 16 or 19, adds slot 24 of the same
		/// colour block in front of the tile's layers once for each horizontal neighbour whose
		/// first wall id mod 25 is below 8.
		/// </summary>
		static void FinalizeWallLayers(Map map)
		{
			List<List<Tile>> tiles = map.Tiles;
			for (int row = 0; row < tiles.Count; row++)
			{
				for (int col = 0; col < tiles[row].Count; col++)
				{
					if (tiles[row][col].WallLayers.Count > 0)
					{
						int index = tiles[row][col].WallLayers[0];
						switch (index % 25)
						{
							case 9:
							case 12:
							case 13:
							case 15:
							case 16:
							case 19:
								if (col > 0 && tiles[row][col - 1].WallLayers.Count > 0 && tiles[row][col - 1].WallLayers[0] % 25 < 8)
								{
									// Example: first wall 34 (34 mod 25 = 9, block 25) inserts 25
									// + 24 = 49.
									int addLayer = ((index / 25) * 25) + 24;
									tiles[row][col].WallLayers.Insert(0, addLayer);
								}
								if (col + 1 < map.Extents.X && tiles[row][col + 1].WallLayers.Count > 0 && tiles[row][col + 1].WallLayers[0] % 25 < 8)
								{
									int addLayer = ((index / 25) * 25) + 24;
									tiles[row][col].WallLayers.Insert(0, addLayer);
								}
								break;
						}
					}
				}
			}
		}


		/// <summary>
		/// Maps a neighbourhood bitmask to a sprite offset in a 16-tile block, 0 meaning no sprite.
		/// Each case group fixes a set of edge bits (top 2, left 8, right 16, bottom 64) and lists
		/// combinations of corner bits (1, 4, 32, 128). Example: 8, 9, 40 and 172 all contain the
		/// left bit with corner bits only and return 4.
		/// </summary>
		static int GetSpriteIdFromNeighborhoodSum(int sum)
		{
			switch (sum)
			{
				case 8:		// 00000 10001 00111 01000 01001 11111 10101 11001 01111 11011 11010
				case 9:
				case 40:
				case 41:
				case 12:
				case 13:
				case 44:
				case 45:
				case 136:
				case 137:
				case 168:
				case 169:
				case 140:
				case 141:
				case 172:
				case 173:
					return 4;
					// atlas id 4

				case 2:	// 00000 10001 00101 00010 00011 11011 01001 10011 10111 01111 01010
				case 3:
				case 6:
				case 7:
				case 130:
				case 131:
				case 134:
				case 135:
				case 34:
				case 35:
				case 38:
				case 39:
				case 162:
				case 163:
				case 166:
				case 167:
					return 1;
					// atlas id 1

				case 64:	// 00000 10000 00011 00111 01000 01110 11100 11000 10100 01100 11001
				case 96:
				case 192:
				case 224:
				case 65:
				case 97:
				case 193:
				case 225:
				case 68:
				case 100:
				case 196:
				case 228:
				case 69:
				case 101:
				case 197:
				case 229:
					return 3;
					// atlas id 3

				case 16:	// 00000 10000 01010 01110 10100 01111 01011 10010 10011 01101 01100
				case 20:
				case 144:
				case 148:
				case 48:
				case 52:
				case 176:
				case 180:
				case 17:
				case 21:
				case 145:
				case 149:
				case 49:
				case 53:
				case 177:
				case 181:
					return 2;
					// atlas id 2

				case 24:	// 00000 10000 10001 11101 01111 00111 01011 11001 11000 10100 10101 11110 10110 11010 00010 11111 00101 01100 10100 01100 11001
				case 25:
				case 28:
				case 29:
				case 56:
				case 57:
				case 60:
				case 61:
				case 152:
				case 153:
				case 156:
				case 157:
				case 184:
				case 185:
				case 188:
				case 189:
					return 10;
					// atlas id 10

				case 66:	// 00000 10000 00100 00101 01011 11011 01001 01000 00111 01101 11100 00011 11001 01110 11110 01110 10101 01100 10100 01100 11001
				case 67:
				case 70:
				case 71:
				case 98:
				case 99:
				case 102:
				case 103:
				case 194:
				case 195:
				case 198:
				case 199:
				case 226:
				case 227:
				case 230:
				case 231:
					return 9;
					// atlas id 9

				case 80:	// 00000 10000 10000 01010 10100 01110 00010 01110 11001 11100 11000 01101 01110 00101 00111 00110 10100 01100 10100 01100 11001
				case 84:
				case 112:
				case 116:
				case 208:
				case 212:
				case 240:
				case 244:
				case 372:
					return 7;
					// atlas id 7

				case 72:	// 00000 10000 01000 01001 10110 01111 00001 01010 11001 11000 00101 01101 11100 00010 00011 00111 01000 01001 10100 01100 11001
				case 73:
				case 104:
				case 105:
				case 204:
				case 232:
				case 233:
				case 265:	// new!! used for lvl 6
					return 8;
					// atlas id 8

				case 18:	// 00000 10000 10000 00001 00011 01011 00011 01111 11001 11000 00101 00010 01010 11111 11011 01010 10010 01101 01100 10100 11001
				case 19:
				case 22:
				case 23:
				case 150:
				case 151:
					return 6;
					// atlas id 6

				case 10:	// 00000 10000 10001 00101 00111 11011 01001 11111 11011 00010 11111 10101 10010 11111 00011
				case 11:
				case 15:
				case 43:
				case 47:
				case 170:
					return 5;
					// atlas id 5

				case 81:	// 00000 10000 10000 01011 10111 01111 00011 11111 01111 11100 11100 01101 11110 00111 00111 00110 10100 11111 10100 01100 11001
				case 85:
				case 113:
				case 117:
				case 209:
				case 213:
				case 241:
				case 245:
				case 373:
					return 7;
					// atlas id 7

				
				case 76:	// additions  00000 10000 01000 01011 11011 01001 00011 01000 00111 01101 11100 00010 00011 00111 01100 10000 01100 00110 00100 00110 00010
				case 77:
				case 108:
				case 109:
				case 201:
				case 236:
				case 237:
				case 269:	// new!! used for lvl 6
					return 8;
					// atlas id 8

				case 50:	// 00000 10000 10001 00001 00011 01011 00011 01111 11001 11000 00101 00010 01010 11111 11011 01010 11111 01101 01100 10100 10000
				case 51:
				case 54:
				case 55:
				case 182:
				case 183:
					return 6;
					// atlas id 6

				case 138:	// 00000 10000 01000 01011 11011 01001 00011 01000 00111 00010 11011 10101 01010 11111 00010 10000 11000 00110 11011 01100 10100
				case 139:
				case 143:
				case 171:
				case 175:
					return 5;
					// atlas id 5

				default:
					// Sums with no case label are looked up in these lists in order, so a sum that
					// appears in more than one list takes the first match; anything else returns
					// 0.
					List<int> listEckoben = new List<int>(){88, 89, 92, 93, 120, 121, 124, 125, 153, 220, 221, 248, 249, 252, 253};
					List<int> listEckunten = new List<int>(){74, 75, 79, 106, 107, 110, 111, 207, 224, 234, 235, 238, 239};
					List<int> listEckrechts = new List<int>(){26, 27, 31, 59, 60, 63, 155, 156, 158, 159, 187, 190, 191, 192, 196};
					List<int> listEcklinks = new List<int>(){82, 83, 86, 87, 114, 115, 118, 119, 214, 215, 219, 242, 243, 246, 247};
					List<int> listIn = new List<int>(){90, 91, 94, 95, 122, 123, 126, 127, 222, 223, 250, 251, 254, 255};

					if (listEckoben.Contains(sum))
						return 13;
					if (listEckunten.Contains(sum))
						return 14;
					if (listEckrechts.Contains(sum))
						return 11;
					if (listEcklinks.Contains(sum))
						return 12;
					if (listIn.Contains(sum))
						return 15;
					
					return 0;
			}
		}

		/// <summary>
		/// Maps the same bitmask to a wall corner sprite from 1 to 15, or 0 for none. Example: only
		/// top-left open (1) gives 1, only bottom-right (128) gives 3, and both (129) gives 6.
		/// </summary>
		static int GetWallCornerIdFromNeighborhoodSum(int sum)
		{
			switch (sum)
			{
				case 1:
				case 17:
				case 21:
				case 65:
				case 81:
				case 145:
				case 149:
				case 193:
				case 209:
				case 213:
				case 225:
				case 241:
				case 245:
					return 1;

				case 4:
				case 12:
				case 13:
				case 44:
				case 45:
				case 68:
				case 76:
				case 100:
				case 108:
				case 109:
				case 196:
				case 204:
				case 228:
				case 236:
				case 237:
					return 2;

				case 5:
				case 69:
				case 101:
				case 197:
				case 229:
					return 5;

				case 128:
				case 130:
				case 131:
				case 134:
				case 135:
				case 137:
				case 138:
				case 139:
				case 143:
				case 168:
				case 169:
				case 170:
				case 171:
				case 175:
					return 3;

				case 32:
				case 34:
				case 35:
				case 38:
				case 39:
				case 48:
				case 50:
				case 51:
				case 52:
				case 54:
				case 55:
				case 176:
				case 180:
				case 182:
				case 183:
					return 4;

				case 129:
					return 6;

				case 33:
				case 49:
				case 53:
				case 177:
				case 181:
					return 7;

				case 132:
				case 140:
				case 141:
				case 172:
				case 173:
					return 8;

				case 160:
				case 162:
				case 163:
				case 166:
				case 167:
					return 10;

				case 36:
					return 9;

				case 133:
					return 11;
				case 164:
					return 12;
				case 161:
					return 13;
				case 37:
					return 14;
				case 165:
					return 15;


				default:
					return 0;
			}
		}

		/// <summary>
		/// Water-ending variant of GetSpriteIdFromNeighborhoodSum, used when AutoWaterEndings is 1.
		/// Most groups match the standard table, but many sums containing the top-right bit 4
		/// return 16. Example: 12 returns 16 here and 4 in the standard table.
		/// </summary>
		static int GetSpecialWaterendingSpriteIdFromNeighborhoodSum(int sum)
		{
			switch (sum)
			{
				// 16 000 000 000 000 100 100 010 110 011 101 100
				case 4:
				case 5:
				case 12:
				case 13:
				case 36:
				case 37:
				case 44:
				case 45:
				case 68:
				case 69:
				case 76:
				case 77:
				case 78:
				case 100:
				case 101:
				case 108:
				case 109:
				case 132:
				case 133:
				case 140:
				case 141:
				case 164:
				case 165:
				case 172:
				case 173:
				case 196:
				case 197:
				case 204:
				case 205:
				case 228:
				case 229:
				case 236:
				case 237:
					return 16;

				//16 000 000 000 000 100
				case 8:
				case 9:
				case 40:
				case 41:
				case 136:
				case 137:
				case 168:
				case 169:
					return 4;
				//16 000 000 000 000 001
				case 2:
				case 3:
				case 6:
				case 7:
				case 130:
				case 131:
				case 134:
				case 135:
				case 34:
				case 35:
				case 38:
				case 39:
				case 162:
				case 163:
				case 166:
				case 167:
					return 1;
				//16 000 000 000 100 000
				case 64:
				case 96:
				case 192:
				case 224:
				case 65:
				case 97:
				case 193:
				case 225:
					return 3;
				//16 000 000 010 000 
				case 16:
				case 20:
				case 144:
				case 148:
				case 48:
				case 52:
				case 176:
				case 180:
				case 17:
				case 21:
				case 145:
				case 149:
				case 49:
				case 53:
				case 177:
				case 181:
					return 2;
				// 16 000 001 100 000
				case 24:
				case 25:
				case 28:
				case 29:
				case 56:
				case 57:
				case 60:
				case 61:
				case 152:
				case 153:
				case 156:
				case 157:
				case 184:
				case 185:
				case 188:
				case 189:
					return 10;
				// 16 000 000 100 001 
				case 66:
				case 67:
				case 70:
				case 71:
				case 98:
				case 99:
				case 102:
				case 103:
				case 194:
				case 195:
				case 198:
				case 199:
				case 226:
				case 227:
				case 230:
				case 231:
					return 9;
				//16 00 001 010 000
				case 80:
				case 84:
				case 112:
				case 116:
				case 208:
				case 212:
				case 240:
				case 244:
					return 7;
				//16 000 001 000 100
				case 72:
				case 73:
				case 104:
				case 105:
				case 232:
				case 233:
					return 8;
				//16 000 000 010 010
				case 18:
				case 19:
				case 22:
				case 23:
				case 150:
				case 151:
				case 155:
					return 6;
				//16 000 000 001 010
				case 10:
				case 11:
				case 15:
				case 43:
				case 47:
					return 5;
				// 16 00 001 01 0011 
				case 81:
				case 85:
				case 113:
				case 117:
				case 209:
				case 213:
				case 241:
				case 245:
					return 7;
				//16 000 000 010 011 
				case 50:
				case 51:
				case 54:
				case 55:
				case 182:
				case 183:
					return 6;
				//16 000 000 001 011
				case 138:
				case 139:
				case 143:
				case 171:
				case 175:
					return 5;


				default:
					List<int> listEckoben = new List<int>(){88, 89, 92, 93, 120, 121, 124, 125, 153, 220, 221, 248, 249, 252, 253};
					List<int> listEckunten = new List<int>(){74, 75, 79, 106, 107, 111, 207, 234, 235, 239};
					List<int> listEckrechts = new List<int>(){26, 27, 31, 59, 60, 63, 158, 159, 187, 191, 192, 196};
					List<int> listEcklinks = new List<int>(){82, 83, 86, 87, 114, 115, 118, 119, 214, 215, 219, 242, 243, 246, 247};
					List<int> listIn = new List<int>(){90, 91, 94, 95, 122, 123, 126, 127, 222, 223, 250, 251, 254, 255};

					if (listEckoben.Contains(sum))
						return 13;
					if (listEckunten.Contains(sum))
						return 14;
					if (listEckrechts.Contains(sum))
						return 11;
					if (listEcklinks.Contains(sum))
						return 12;
					if (listIn.Contains(sum))
						return 15;

					return 0;
			}
		}
	}
}
