/*
 * Checks item data, item saves, inventory stacking and marks, stone combining and the stat formula
 * directly, without drawing. Each test gets a new class instance, so the constructor waits for the
 * shared engine and reloads the item data first. The data check runs the random generators on a
 * worker task under a time limit, because a level without fitting items would make them loop
 * forever.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Battlepaths.Creatures;
using Battlepaths.Items;
using Xunit;

namespace Game.Tests
{
    public class ItemTests
    {
        /// <summary>
        /// Ready also sets the working directory that the item files are read from, so it has to
        /// come before Initialize.
        /// </summary>
        public ItemTests()
        {
            TestEngine.Ready();
            ItemGenerator.Initialize();
        }

        [Fact]
        public async Task ItemDataHasTheNamedItemsAndDropsEndAtEveryLevel()
        {
            foreach (string name in new[] { "Minor Healing Potion", "Wormhole Potion", "Tiny Firebomb", "Bat Essence", "Elixir of Life" })
                Assert.NotNull(ItemGenerator.GetItemByName(name));
            Assert.Equal(EquipableItemSlot.Weapon, ItemGenerator.GenerateEquipableItem(1, true, ItemQuality.Normal).Slot);
            Assert.Equal("Mysterious Key", ItemGenerator.GetItemById(171).Name);
            Assert.Equal("Healing", ItemGenerator.GetHealingPotion(1).Enchantments[0].Name);

            // The generators retry until the data has a fitting item, so missing levels hang them.
            Task drops = Task.Run(() =>
            {
                // Levels spread over the range. The magic item result is random, so twenty draws
                // per level reach more of the data than one would.
                foreach (int level in new[] { 1, 12, 27, 40, 54 })
                {
                    Assert.NotNull(ItemGenerator.GenerateRandomEquipableItem(level, true, ItemQuality.Normal));
                    for (int i = 0; i < 20; i++)
                        Assert.NotNull(ItemGenerator.GenerateRandomMagicItem(level, 6f, true, ItemQuality.Normal, level));
                }
                Assert.NotNull(ItemGenerator.GetRandomStone());
            });
            // WhenAny returns the task that ends first. If the 30-second delay wins, the
            // generators are taken to hang and the test fails here without waiting for them.
            Assert.Same(drops, await Task.WhenAny(drops, Task.Delay(TimeSpan.FromSeconds(30))));
            // Awaiting the finished task rethrows any assert that failed inside it.
            await drops;
        }

        [Fact]
        public void SavedItemsLoadBackAsTheyWereWritten()
        {
            EquipableItem sword = ItemGenerator.GenerateEquipableItem(1, true, ItemQuality.Normal);
            sword.Enchant(MagicAttributeManager.CreateMagicAttribute("Sharp", 2));
            Item potion = ItemGenerator.GetItemByName("Minor Healing Potion");
            Inventory inventory = new Inventory(27);
            inventory.AddItem(potion);
            inventory.AddItem(ItemGenerator.GetItemByName("Minor Healing Potion"));
            // The inventory element follows the Character element, so once the equipped items are
            // read, the reader is placed for ImportFromXML.
            string save = "<Savegame><Character><EquippedItems>" + sword.ToXML() + "</EquippedItems></Character>"
                + inventory.ToXML() + "</Savegame>";

            using (XmlReader reader = XmlReader.Create(new StringReader(save)))
            {
                // The same calls SaveGame, Player.EquipFromXML and Inventory make on a save.
                reader.ReadToFollowing("EquippedItems");
                // ReadSubtree gives ItemLoader a reader bounded by the EquippedItems element.
                List<Item> equipped = ItemLoader.Load(reader.ReadSubtree());
                Inventory loaded = new Inventory(27);
                loaded.ImportFromXML(reader);

                EquipableItem loadedSword = (EquipableItem)equipped[0];
                // Comparing the ToXML output checks every saved field at once.
                Assert.Equal(sword.ToXML(), loadedSword.ToXML());
                Assert.Equal(EquipableItemSlot.Weapon, loadedSword.Slot);
                // The Sharp enchantment at strength 2 comes back as a minimum damage of 2.
                Assert.Equal(2, loadedSword.Enchantments[0].Stats.DmgMin);
                Assert.Equal(potion.ToXML(), loaded.Items[0].ToXML());
                // The two potions came back as one slot with a count of 2.
                Assert.Equal(2, loaded.GetSlotQuantity(0));
            }
        }

        [Fact]
        public void InventoryStacksOnItsSlotAndItsMarksStayWithTheirItems()
        {
            // Items taken from a stash are marked; a cleared or sorted bag takes back only those.
            Inventory inventory = new Inventory(5);
            inventory.AddItem(ItemGenerator.GetItemByName("Wormhole Potion"), true);
            inventory.Clear();
            inventory.AddItem(ItemGenerator.GetItemByName("Minor Healing Potion"));
            // Adding onto slot 0, which already holds the same potion, stacks there and returns
            // true.
            Assert.True(inventory.AddItemAtPosition(ItemGenerator.GetItemByName("Minor Healing Potion"), 0));
            inventory.AddItem(ItemGenerator.GetItemByName("Tiny Firebomb"));
            inventory.AddItem(ItemGenerator.GetItemByName("Bat Essence"), true);
            inventory.RemoveItem(1);
            inventory.Sort();
            inventory.AddItem(ItemGenerator.GetItemByName("Wormhole Potion"));
            // Trace: Clear removed the first marked potion, and RemoveItem(1) took the Firebomb
            // beside the healing stack. This call drops the marked Bat Essence, which leaves the
            // two healing potions in slot 0 and the later, unmarked Wormhole Potion.
            inventory.RemoveMarkedItems();

            Assert.Equal(new[] { "Minor Healing Potion", "Wormhole Potion" }, inventory.Items.Where(i => i != null).Select(i => i.Name));
            Assert.Equal(2, inventory.GetSlotQuantity(0));
        }

        [Fact]
        public void RefinementStoneRaisesNormalItemsButNotAmulets()
        {
            Item stone = ItemGenerator.GetItemByName("Stone of Refinement");
            EquipableItem cap = ItemGenerator.GenerateEquipableItem(21, true, ItemQuality.Normal);
            EquipableItem amulet = ItemGenerator.GenerateEquipableItem(161, true, ItemQuality.Normal);

            Assert.True(ItemCombiner.IsValidCombination(stone, cap));
            // The refinement stone accepts the cap but not the amulet.
            Assert.False(ItemCombiner.IsValidCombination(stone, amulet));
            EquipableItem refined = ItemCombiner.CombineItems(stone, cap, 5);
            Assert.Equal("Enhanced Leather Cap", refined.Name);
            Assert.True(refined.Attributes.Stats.AC > cap.Attributes.Stats.AC);
            Assert.Contains("[prime]Improved Quality", refined.DescriptionStrings);
        }

        [Fact]
        public void StatsFollowFromAttributesAndKeepTheOthers()
        {
            Attributes attributes = new Attributes(10, 11, 8, 8, 8, 1, 120, 2, 5);
            attributes.Stats.AD = 3;
            attributes.Stats.EXP = 40;
            // AD and EXP are set before the recalculation, which derives HP, AR, AC, MC and damage
            // from the attributes and must leave those two values unchanged.
            attributes.calculateResultingStats();

            Assert.Equal(175, attributes.Stats.HPMax);
            // HP is filled up to the new maximum.
            Assert.Equal(175, attributes.Stats.HP);
            Assert.Equal(17, attributes.Stats.AR);
            Assert.Equal(9, attributes.Stats.AC);
            Assert.Equal(54, attributes.Stats.MC);
            Assert.Equal(3, attributes.Stats.DmgMin);
            Assert.Equal(7, attributes.Stats.DmgMax);
            Assert.Equal(3, attributes.Stats.AD);
            Assert.Equal(40, attributes.Stats.EXP);
        }

    }
}
