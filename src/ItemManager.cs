using System;
using System.Collections.Generic;
using System.Linq;

using Battlepaths.Items;
using Battlepaths.Util;

namespace Battlepaths {
    /// <summary>
    /// A class linking items on the playfield with an interactable location.
    /// </summary>
    public class ItemLocation {

        /// <summary>
        /// Creates an empty ItemLocation instance.
        /// </summary>
        public ItemLocation() { }

        /// <summary>
        /// The list of items on the map at the given position.
        /// </summary>
        public List<Item> Items { get; set; }

        /// <summary>
        /// The position of the items on the playfield.
        /// </summary>
        public IntTupel Position { get; set; }
}


    /// <summary>
    /// A class managing all items and gold deposits on a playfield.
    /// </summary>
    public class ItemManager {

        /// <summary>
        /// Creates an empty ItemManager instance. To use this class, it must be associated
        /// with a playfield instance using the Playfield property.
        /// </summary>
        public ItemManager() { }

        /// <summary>
        /// Gets the associated playfield instance.
        /// </summary>
        public Playfield Playfield { get; set; }

        /// <summary>
        /// Frees this Itemmanager instance.
        /// </summary>
        public void Free() {
            // Since items lists and goldDeposits only reference items without having
            // ownership over them, it is enough to set this objects variables to null
            // in order to get a clean instance to work with.

            // First, clean up the lists containing items...
            for (int i = 0; i < locations_.Count; ++i) {
                // After Free, both collections are null. Any further call on this instance then
                // throws a NullReferenceException.
                locations_[i].Items.Clear();
                locations_[i].Items = null;
            }
            locations_ = null;

            // Now clean up the gold...
            goldDeposits_.Clear();
            goldDeposits_ = null;
        }


        /// <summary>
        /// Adds a gold deposit to the playfield.
        /// </summary>
        /// <param name="amount">The amount of gold to be added at the given playfield location.</param>
        /// <param name="position">The playfield position where the gold is added.</param>
        public void AddGold(int amount, IntTupel position) {
            // The stored key is a separate instance from the caller's tuple.
            IntTupel clonedPosition = new IntTupel(position);
            // Zero or negative amounts are ignored, including gold drops truncated to 0. So no
            // deposit ever holds 0.
            if (amount <= 0) return;
            // Keys are matched with the == operator by a linear scan, the same comparison the
            // other gold methods use. Dictionary hashing is not relied on.
            foreach (IntTupel key in goldDeposits_.Keys) {
                if (key == clonedPosition) {
                    goldDeposits_[key] = goldDeposits_[key] + amount;
                    return;
                }
            }
            goldDeposits_[clonedPosition] = amount;
        }

        /// <summary>
        /// Gets the amount of gold that is available on the given playfield location.
        /// </summary>
        /// <param name="position">The location where the gold deposit is located.</param>
        /// <returns>The amount of gold available at that location (or 0 if there is no gold).</returns>
        public int GetGoldDeposit(IntTupel position) {
            foreach (IntTupel key in goldDeposits_.Keys) {
                if (key == position) return goldDeposits_[key];
            }
            return 0;
        }

        /// <summary>
        /// Removes available gold deposit from the given playfield position.
        /// </summary>
        /// <param name="position">The playfield location of the gold deposit.</param>
        /// <returns>The amount of gold available at that location (or 0 if there is no gold).</returns>
        public int RemoveGoldDeposit(IntTupel position) {
            int gold = 0;
            IntTupel key = null;
            foreach (IntTupel iTup in goldDeposits_.Keys) {
                if (iTup == position) {
                    key = iTup;
                    gold = goldDeposits_[iTup];
                }
            }
            // Only positive deposits exist, so gold 0 means there was no entry to remove.
            if (gold > 0) goldDeposits_.Remove(key);
            return gold;
        }

        /// <summary>
        /// Adds an item to the playfield.
        /// </summary>
        /// <param name="item">The item to be added.</param>
        /// <param name="position">The playfield position where the item is added.</param>
        public void AddItem(Item item, IntTupel position) {
            foreach (ItemLocation il in locations_) {
                if (il.Position == position) {
                    il.Items.Add(item);
                    return;
                }
            }

            // No item is on this tile so far, add new entry.
            ItemLocation loc = new ItemLocation();
            loc.Items = new List<Item>();
            loc.Items.Add(item);
            loc.Position = position;
            locations_.Add(loc);
        }

        /// <summary>
        /// Removes an item from the playfield.
        /// </summary>
        /// <param name="item">The item to be removed.</param>
        /// <param name="position">The playfield position where the item is located.</param>
        public void RemoveItem(Item item, IntTupel position) {
            // Rebuilds the list, dropping every reference equal to item at that position. A
            // location whose list ends up empty is dropped as well.
            List<ItemLocation> newLocations = new List<ItemLocation>();
            foreach (ItemLocation il in locations_) {
                List<Item> newItems = null;
                if (il.Position == position) {
                    foreach (Item it in il.Items) {
                        if (it != item) {
                            if (newItems == null) newItems = new List<Item>();
                            newItems.Add(it);
                        }
                    }
                    if (newItems != null) {
                        il.Items = newItems;
                        newLocations.Add(il);
                    }
                }
                else newLocations.Add(il);
            }
            locations_ = newLocations;
        }

        /// <summary>
        /// Removes all items from the playfield that equal the given item name.
        /// </summary>
        /// <param name="name">The name of the items to be removed.</param>
        /// <param name="position">The position where the item(s) are located.</param>
        /// <returns>A list of items that were removed. If no item is removed, the list is empty.</returns>
        public List<Item> RemoveItemsByName(string name, IntTupel position) {
            List<Item> removedItems = new List<Item>();

            bool itemRemoved = false;
            foreach (ItemLocation il in locations_) {
                if (il.Position == position) {
                    List<Item> newItems = new List<Item>();
                    foreach (Item it in il.Items) {
                        if (it.Name != name) {
                            newItems.Add(it);
                        }
                        else {
                            removedItems.Add(it);
                            itemRemoved = true;
                        }
                    }
                    il.Items = newItems;
                }
            }

            // Locations emptied by this removal are dropped, so a stored location never has an
            // empty item list.
            if (itemRemoved) {
                // Remove item locations with no items in it...
                List<ItemLocation> newLocs = new List<ItemLocation>();
                foreach (ItemLocation il in locations_) {
                    if (il.Items.Count > 0) newLocs.Add(il);
                }

                // Exchange lists...
                locations_ = newLocs;
            }

            // Return removed items...
            return removedItems;
        }

        /// <summary>
        /// Checks all tiles of the playfield to find out if any items are on them.
        /// </summary>
        /// <param name="position">The location to look for items on.</param>
        /// <returns>A list of all items on the tile at given position. If no items are on this tile, the list is empty.</returns>
        public List<Item> GetItems(IntTupel position) {
            foreach (ItemLocation il in locations_) {
                // Returns the stored list itself, so changes by the caller affect the items on the
                // map. When nothing is found, a new empty list is returned.
                if (il.Position == position) return il.Items;
            }
            return new List<Item>();
        }

        /// <summary>
        /// Checks all tiles of the playfield to find out if any are items on them.
        /// </summary>
        /// <param name="upperLeft">The top left coordinate of the search area.</param>
        /// <param name="lowerRight">The bottom right coordinate of the search area.</param>
        /// <returns>A list of item locations. An item location contains a tile position
        /// and a list of all items on this tile. If no items are found in this area, the
        /// list is empty.</returns>
        public List<ItemLocation> GetItemLocations(IntTupel upperLeft, IntTupel lowerRight) {
            List<ItemLocation> itemLocations = new List<ItemLocation>();
            foreach (ItemLocation il in locations_) {
                // Both corner positions count as inside the search area.
                if (il.Position.IsInOrOnRectangle(upperLeft, lowerRight)) {
                    itemLocations.Add(il);
                }
            }
            return itemLocations;
        }

        /// <summary>
        /// Generates random items from a creature drop.
        /// </summary>
        /// <param name="position">The tile position where to put this item.</param>
        /// <param name="dropTypes">The types of items to be dropped.</param>
        /// <param name="itemQualities">The qualities of the dropped items.</param>
        /// <param name="dropLevel">The level of the drop.</param>
        /// <param name="magicModifier">The modifier applied onto magical item drops.</param>
        /// <param name="goldModifier">The modifier applied onto gold drops.</param>
        /// <param name="heroLevel">The level of the hero.</param>
        public void SpawnDrops(IntTupel position, List<DropType> dropTypes, List<ItemQuality> itemQualities,
                               int dropLevel, float magicModifier, float goldModifier, int heroLevel) {

            // dropTypes and itemQualities are read with the same index, so itemQualities must be
            // at least as long as dropTypes.
            for (int i = 0; i < dropTypes.Count(); ++i) {
                if (dropTypes[i] == DropType.NormalItem) {
                    Tutor.ItemDropped();
                    EquipableItem equipment = ItemGenerator.GenerateRandomEquipableItem(dropLevel, true, itemQualities[i]);
                    AddItem(equipment, position);
                }
                else if (dropTypes[i] == DropType.MagicItem) {
                    Tutor.ItemDropped();
                    EquipableItem equipment = ItemGenerator.GenerateRandomMagicItem(dropLevel, magicModifier, true, itemQualities[i], heroLevel);
                    AddItem(equipment, position);
                }
                else if (dropTypes[i] == DropType.Gold) {

                    // Example: dropLevel 4 gives base 20 and a random amount from about 10 to 30.
                    // That amount is then scaled by goldModifier and truncated to a short.
                    int goldBase = dropLevel * 5;
                    short gold = (short)BpRandom.GetRandomInteger((int)(goldBase * 0.5), (int)(goldBase * 1.5));
                    gold = (short)(gold * goldModifier);
                    AddGold(gold, position);
                }
                else if (dropTypes[i] == DropType.HealingPotion) {
                    Tutor.ItemDropped();
                    SingleUseItem item = ItemGenerator.GetHealingPotion(dropLevel);
                    AddItem(item, position);
                }
                else if (dropTypes[i] == DropType.OtherPotion) {
                    Tutor.ItemDropped();
                    SingleUseItem item = ItemGenerator.GetRandomPotion(dropLevel, false);
                    if (item == null) {
                        // When no potion is generated, gold is dropped instead, based on 12 per
                        // level and not scaled by goldModifier.
                        int goldBase = dropLevel * 12;
                        short gold = (short)BpRandom.GetRandomInteger((int)(goldBase * 0.5), (int)(goldBase * 1.5));
                        AddGold(gold, position);
                    }
                    else {
                        AddItem(item, position);
                    }
                }
                else if (dropTypes[i] == DropType.TreasureKey) {
                    // Treasure keys and stones do not notify the Tutor, unlike the other item
                    // drops.
                    Item item = ItemGenerator.GenerateTreasureKey();
                    AddItem(item, position);
                }

                else if (dropTypes[i] == DropType.Stone) {
                    SingleUseItem item = ItemGenerator.GetRandomStone();
                    if (item != null) AddItem(item, position);
                }
            }
        }

        /// <summary>
        /// All positions of gold deposits on the local playfield instance.
        /// </summary>
        private Dictionary<IntTupel, int> goldDeposits_ = new Dictionary<IntTupel, int>();

        /// <summary>
        /// All items and their positions on the local playfield instance.
        /// </summary>
        private List<ItemLocation> locations_ = new List<ItemLocation>();
    }
}
