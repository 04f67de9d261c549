/*
 * Upgrades items loaded from older save games. It rewrites outdated attribute names in item
 * description strings and sets categories for certain items by name, then saves the character or
 * stash again if either pass reports a change. Each pass runs only when SaveGame.SaveGameVersion
 * sorts below its threshold string. Any exception in the two entry points is swallowed, so loading
 * continues unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlepaths.Creatures;
using Battlepaths.Items;

namespace Battlepaths
{
    public static class Patching
    {
        /// <summary>
        /// Each key is replaced by its value inside every description string.
        /// </summary>
        private static Dictionary<string, string> replacements_ = new Dictionary<string, string>()
        {
            { "Physical Resistance", "Physical Damage Absorption" }
        };

        /// <summary>
        /// Names are matched with Contains, so "Grand Chaos Hammer" also matches the "Chaos Hammer"
        /// key; both keys give the same category.
        /// </summary>
        private static Dictionary<string, string> categoryFixes_ = new Dictionary<string, string>()
        {
            { "Arctic Tanto", "piercing" },
            { "Chaos Hammer", "bludgeon" },
            { "Grand Chaos Hammer", "bludgeon" },
            { "Chaos Katana", "piercing" },
            { "Grand Chaos Katana", "piercing" },
            { "Truncheon", "bludgeon" },
            { "Hide Bandana", "headarmor" },
            { "Hide Shoes", "legarmor" }
        };

        public static void PatchPlayer(Player p, int slotIndex)
        {
            try
            {
                bool hasChanged = false;

                // Each later call sits on the left of ||, so all four passes run even after an
                // earlier one returned true.
                hasChanged = RenameItemDescriptions(p.EquippedItems);
                hasChanged = RenameItemDescriptions(p.Inventory.Items) || hasChanged;
                hasChanged = FixItemCategories(p.Inventory.Items) || hasChanged;
                hasChanged = FixItemCategories(p.EquippedItems) || hasChanged;

                if (hasChanged)
                    SaveGame.SaveCharacter(p, slotIndex);
            }
            catch { }
        }

        public static void PatchStash(Objects.StashType type)
        {
            try
            {
                bool hasChanged = false;
                Inventory inventory = null;

                // Any other stash type leaves inventory null; the exception that follows ends in
                // the empty catch with nothing saved.
                if (type == Objects.StashType.PlayerStash)
                    inventory = GameState.StashContent;
                else if (type == Objects.StashType.SharedStash)
                    inventory = GameState.SharedStashContent;

                hasChanged = RenameItemDescriptions(inventory.Items);
                hasChanged = FixItemCategories(inventory.Items) || hasChanged;

                if (hasChanged)
                    SaveGame.SaveStash(inventory, type);
            }
            catch { }
        }

        // Item descriptions of older save games use outdated attribute names that need to be replaced.
        public static bool RenameItemDescriptions(Item[] itemList)
        {
            // Patch descriptions only once
            if (SaveGame.SaveGameVersion.CompareTo("1.4") >= 0)
                return false;

            // Reached only when the version sorts below "1.4" as a string, not as a number: "1.35"
            // is patched, "1.45" is not.
            foreach (Item item in itemList)
            {
                if (item != null)
                {
                    for (int i = 0; i < item.DescriptionStrings.Count; i++)
                    {
                        foreach (string key in replacements_.Keys)
                            item.DescriptionStrings[i] = item.DescriptionStrings[i].Replace(key, replacements_[key]);
                    }
                }
            }

            // Returns true whenever the version check passed, even if no description held a key.
            return true;
        }

        // Fix item categories of older save games
        public static bool FixItemCategories(Item[] itemList)
        {
            // Patch categories only once
            if (SaveGame.SaveGameVersion.CompareTo("1.45") >= 0)
                return false;

            // Reached only for versions sorting below "1.45" as strings, such as "1.4". An
            // exception part-way leaves earlier items changed but returns false, so the caller
            // saves only if another pass reported a change.
            try
            {
                foreach (Item item in itemList)
                {
                    if (item != null)
                    {
                        foreach (string itemName in categoryFixes_.Keys)
                        {
                            if (item.Name.Contains(itemName))
                                item.SetCategory(categoryFixes_[itemName]);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
