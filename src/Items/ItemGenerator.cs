/**
 * Battlepaths
 * ItemGenerator.cs
 * Provides the interface for creating items.
 */
using System;
using System.Collections.Generic;
using Battlepaths.Util;

namespace Battlepaths.Items
{
	/// <summary>
	/// This class provides the interface for creating items. It takes care of
	/// generating base items and their magic attributes.
	/// </summary>
	public static class ItemGenerator
	{
		/// <summary>
		/// Enum describing different magic item qualities.
		/// </summary>
		public enum MagicQuality { Unique = 0, PreNPostfixed = 1, Prefixed = 2, Postfixed = 3, None = 4 };

		// Pool of all equipable base items
		private static List<Item> EquipableItemPool { get; set; }
		// Pool of all unique items
		private static List<Item> UniqueItemPool { get; set; }
		// Pool of all potions
		private static List<Item> PotionPool { get; set; }
		// Pool of all stones
		private static List<Item> StonePool { get; set; }

		/// <summary>
		/// Initializes the item pools.
		/// </summary>
		public static void Initialize()
		{
			List<Item> weapons = ItemLoader.LoadFromFile("content/data/items/weapons.xml");
			List<Item> armor = ItemLoader.LoadFromFile("content/data/items/armors.xml");
			List<Item> amulet = ItemLoader.LoadFromFile("content/data/items/amulets.xml");


			EquipableItemPool = new List<Item>();

			// Each loop casts to EquipableItem, so every entry in these files must load as that
			// type.
			foreach (EquipableItem item in weapons)
				EquipableItemPool.Add(item);
			foreach (EquipableItem item in armor)
				EquipableItemPool.Add(item);
			foreach (EquipableItem item in amulet)
				EquipableItemPool.Add(item);

			List<Item> uniqueArmors = ItemLoader.LoadFromFile("content/data/items/unique_armors.xml");
			List<Item> uniqueWeapons = ItemLoader.LoadFromFile("content/data/items/unique_weapons.xml");
			List<Item> uniqueAmulets = ItemLoader.LoadFromFile("content/data/items/unique_amulets.xml");
			List<Item> actionfigures = ItemLoader.LoadFromFile("content/data/items/ActionFigures.xml");

			// The unique armor list itself becomes the pool, and the other unique lists are
			// appended to it.
			UniqueItemPool = uniqueArmors;
			foreach (Item item in uniqueWeapons)
				UniqueItemPool.Add(item);
			foreach (Item item in uniqueAmulets)
				UniqueItemPool.Add(item);
			foreach (Item item in actionfigures)
				UniqueItemPool.Add(item);

			PotionPool = ItemLoader.LoadFromFile("content/data/items/suitemdata.xml");
			StonePool = ItemLoader.LoadFromFile("content/data/items/stones.xml");
		}

		public static Item GetItemById(int id)
		{
			foreach (EquipableItem item in EquipableItemPool)
			{
				if (item.Id == id)
				{
					// The pool entry is never handed out; callers always get a fresh copy they are
					// free to modify.
					EquipableItem i = new EquipableItem(item);
					return new EquipableItem(i);
				}
			}
			// PotionPool is searched by id but StonePool is not, so stones can only be found by
			// name.
			foreach (SingleUseItem item in PotionPool)
			{
				if (item.Id == id)
				{
					SingleUseItem i = new SingleUseItem(item);
					return new SingleUseItem(i);
				}
			}

			foreach (EquipableItem item in UniqueItemPool)
			{
				if (item.Id == id)
				{
					EquipableItem i = new EquipableItem(item);
					return new EquipableItem(i);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a copy of the item with the given name, or null if there is none.
		/// </summary>
		public static Item GetItemByName(string name)
		{
			foreach (EquipableItem item in EquipableItemPool)
			{
				if (item.Name == name)
				{
					EquipableItem i = new EquipableItem(item);
					return new EquipableItem(i);
				}
			}
			foreach (SingleUseItem item in PotionPool)
			{
				if (item.Name == name)
				{
					SingleUseItem i = new SingleUseItem(item);
					return new SingleUseItem(i);
				}
			}

			foreach (EquipableItem item in UniqueItemPool)
			{
				if (item.Name == name)
				{
					EquipableItem i = new EquipableItem(item);
					return new EquipableItem(i);
				}
			}

			foreach (SingleUseItem item in StonePool)
			{
				if (item.Name == name)
				{
					SingleUseItem i = new SingleUseItem(item);
					return new SingleUseItem(i);
				}
			}

			return null;
		}

		/// <summary>
		/// Generates a series of test drops and counts weapons, armors and uniques.
		/// </summary>
		public static void testDrops()
		{
			int[] nWeapons = new int[30];
			int[] nArmors = new int[30];
			int nUniques = 0;

			for (int level = 0; level < 30; level++)
			{
				// This runs one sample per level; it only counts and does not return or log the
				// totals.
				for (int i = 0; i < 1; i++)
				{
					EquipableItem item = GenerateRandomMagicItem(level + 1, 6.0f, true, ItemQuality.Masterpiece, 5);

					switch (item.Type)
					{
						case ItemType.Armor:
							nArmors[level]++;
							break;
						case ItemType.Weapon:
							nWeapons[level]++;
							break;
					}

					if (item.Rarity == ItemRarity.Unique)
						nUniques++;
				}
			}
		}

		/// <summary>
		/// Generates a basic, randomly chosen equipable item
		/// </summary>
		/// <param name="dropLevel">Indicates the level of the session.</param>
		public static EquipableItem GenerateRandomEquipableItem(int dropLevel, bool addDescriptions, ItemQuality quality)
		{
			EquipableItem basicItem = null;
			int itemLevel = 0;

			// Keeps rolling item levels until one has at least one droppable base item. If no
			// level in 1 to 54 near dropLevel has any, this never ends.
			while (basicItem == null)
			{
				// Pick a random item level
				itemLevel = PickRandomItemLevel(dropLevel);

				// Choose a base item of required level
				basicItem = PickRandomBaseItem(itemLevel);
			}

			return GenerateEquipableItem(basicItem.Id, addDescriptions, quality);
		}

		/// <summary>
		/// Generates a weapon or armor of the given ID.
		/// </summary>
		public static EquipableItem GenerateEquipableItem(int id, bool addDescriptions, ItemQuality quality)
		{
			EquipableItem basicItem = (EquipableItem)GetItemById(id);

			// The price is set before quality enhancement, because EnhanceItem scales the existing
			// price.
			GeneratePrice(basicItem);

			EnhanceItem(ref basicItem, quality);

			if (addDescriptions)
				basicItem.GenerateStandardDescriptions();

			return basicItem;
		}

		/// <summary>
		/// Generates the price for the given item.
		/// </summary>
		private static void GeneratePrice(EquipableItem item)
		{
			// Base price is 150 per item level. Example: level 10 gives 1500; as body armor, 2250;
			// as a weapon, 1950; as an amulet, 3000.
			item.Price = (int)(item.ItemLevel * Constants.PricePerLevel);

			if (item.Slot == EquipableItemSlot.Body)
				item.Price = (int)(item.Price * Constants.PriceArmorModifer);
			else if (item.Type == ItemType.Weapon)
				item.Price = (int)(item.Price * Constants.PriceWeaponModifier);
			else if (item.Type == ItemType.Amulet)
			{
				// Amulets have their Id reassigned here, so the returned amulet no longer carries
				// the Id it was generated from.
				if (item.Name.Contains("Chaos"))
					item.Id = 159;
				else
					item.Id = 160 + BpRandom.GetRandomInteger(1, 5);

				item.Price = (int)(item.Price * Constants.PriceAmuletModifier);
			}
		}

		/// <summary>
		/// Generates a magic item given its drop level and magic modifier.
		/// </summary>
		/// <param name="dropLevel">The current game level.</param>
		/// <param name="magicModifier">A modifier for magic attributes, default value is 1.</param>
		public static EquipableItem GenerateRandomMagicItem(int dropLevel, float magicModifier, bool allowUniques, ItemQuality quality,
			int heroLevel)
		{
			EquipableItem result = null;
			MagicQuality magicQuality = PickRandomMagicQuality(magicModifier);

			if (Constants.TurnMagicToUnique || (magicQuality == MagicQuality.Unique && allowUniques))
			{
				int n = 0;
				// Searches ever lower drop levels until a unique fits. If no droppable unique
				// exists at any level, this never ends.
				while (result == null)
				{
					result = PickRandomUniqueItem(dropLevel - n);
					n++;
				}
			}
			else
			{
				// Unique was rolled but is not allowed here, so the quality is rerolled until it
				// is something else.
				while (magicQuality == MagicQuality.Unique)
				{
					magicQuality = PickRandomMagicQuality(magicModifier);
				}

				result = GenerateRandomEquipableItem(dropLevel, false, quality);
				EnchantItem(ref result, magicQuality, heroLevel);
			}

			result.GenerateStandardDescriptions();

			return result;
		}

		#region Other Item Generation

		/// <summary>
		/// Generates a single special treasure key.
		/// </summary>
		public static Item GenerateTreasureKey()
		{
			Item result = new Item();

			result.Rarity = ItemRarity.Unique;
			result.SetRarity("unique");
			result.Name = "TreasureKey";
			result.Id = 151;

			return result;
		}

		/// <summary>
		/// Returns a highest-level healing potion to avoid waiting deaths. Returns null if dropLevel is too deep.
		/// </summary>
		public static SingleUseItem GetHealingPotion(int dropLevel)
		{
			List<SingleUseItem> healPotions = new List<SingleUseItem>();
			int highestPotionLevel = 0;

			foreach (SingleUseItem potion in PotionPool)
			{
				if (potion.Enchantments != null)
				{
					// Check if healing
					if (potion.Enchantments[0].Name == "Healing")
					{
						// Check if low enough
						if (potion.ItemLevel <= dropLevel)
						{
							healPotions.Add(potion);
							if (potion.ItemLevel > highestPotionLevel)
								highestPotionLevel = potion.ItemLevel;
						}
					}
				}
			}

			foreach (SingleUseItem potion in healPotions)
			{
				if (potion.ItemLevel == highestPotionLevel)
				{
					return new SingleUseItem(potion);
				}
			}

			return null;
		}

		/// <summary>
		/// Returns a random potion based on the given level and excluding healing potions if wanted.
		/// </summary>
		public static SingleUseItem GetRandomPotion(int dropLevel, bool includeHealingPotions)
		{
			List<SingleUseItem> potions = new List<SingleUseItem>();
			int minDropLevel = Math.Max(1, dropLevel - 9);

			foreach (SingleUseItem potion in PotionPool)
			{
				// The ten levels up to dropLevel qualify, and level-0 potions always do. Example:
				// dropLevel 15 accepts levels 6 to 15.
				if ((potion.ItemLevel <= dropLevel && potion.ItemLevel >= minDropLevel) || potion.ItemLevel == 0)
				{
					// Optionally exclude healing potions from drop list
					if (!includeHealingPotions && potion.Enchantments != null && potion.Enchantments[0].Name == "Healing")
						continue;

					potions.Add(potion);
				}
			}

			if (potions.Count == 0)
				return null;

			int randomPotion = BpRandom.GetRandomInteger(0, potions.Count - 1);
			return new SingleUseItem(potions[randomPotion]);
		}

		/// <summary>
		/// Returns a random stone.
		/// </summary>
		public static SingleUseItem GetRandomStone()
		{
			int[] stoneWeighting = new int[StonePool.Count];

			int i;
			for (i = 0; i < StonePool.Count; i++)
			{
				stoneWeighting[i] = StonePool[i].DropWeight;
			}

			int randomStone = BpRandom.PickFromWeightedList(stoneWeighting);
			return new SingleUseItem((SingleUseItem)StonePool[randomStone]);
		}

		#endregion // Other Item Generation

		#region Private Methods

		/// <summary>
		/// Enchants a given item with a given MagicQuality.
		/// </summary>
		public static void EnchantItem(ref EquipableItem item, MagicQuality quality,
			int heroLevel)
		{
			if (quality == MagicQuality.Prefixed || quality == MagicQuality.PreNPostfixed)
			{
				MagicAttribute magicPre = MagicAttributeManager.GetRandomPrefixAttribute(item.Type, heroLevel);
				item.Enchant(magicPre);
			}

			if (quality == MagicQuality.Postfixed ||
				quality == MagicQuality.PreNPostfixed)
			{
				MagicAttribute magicPost = MagicAttributeManager.GetRandomPostfixAttribute(item.Type, heroLevel);
				item.Enchant(magicPost);
			}
		}

		/// <summary>
		/// Improves the item's power given by its quality factor.
		/// </summary>
		private static void EnhanceItem(ref EquipableItem item, ItemQuality quality)
		{
			float qualityFactor = 0.0f;
			string itemQualityString = string.Empty;

			switch (quality)
			{
						// 10% improvement
					case ItemQuality.Enhanced:
						qualityFactor = Constants.EnhancedBonus;
						itemQualityString = "Enhanced ";
						item.Rarity = ItemRarity.Enhanced;
						item.AddDescriptionString("[prime]Improved Quality", false);
						item.Price = (int)(item.Price * Constants.PriceEnhancedModifier);
						break;
					// 20% improvement
					case ItemQuality.Superior:
						qualityFactor = Constants.SuperiorBonus;
						itemQualityString = "Superior ";
						item.Rarity = ItemRarity.Enhanced;
						item.AddDescriptionString("[prime]Prime Quality", false);
						item.Price = (int)(item.Price * Constants.PriceSuperiorModifier);
						break;
					// 33% improvement
					case ItemQuality.Masterpiece:
						qualityFactor = Constants.MasterpieceBonus;
						itemQualityString = "Master's ";
						item.Rarity = ItemRarity.Masterpiece;
						item.AddDescriptionString("[prime]Masterpiece", false);
						item.Price = (int)(item.Price * Constants.PriceMasterpieceModifier);
						break;
					case ItemQuality.Normal:
					default:
						break;
			}

			// Check if item quality is different from normal
			if (qualityFactor > 0)
			{
				// Add bonus according to factor
				AddQualityBonus(item, qualityFactor);
				item.Name = itemQualityString + item.Name;
			}
		}

		/// <summary>
		/// Improves an item's armor / damage by the given factor.
		/// </summary>
		private static void AddQualityBonus(EquipableItem item, float bonusFactor)
		{
			if (item.Type == ItemType.Armor)
			{
				int bonusAc = (int)(item.Attributes.Stats.AC * bonusFactor);
				// Bonuses have a floor of factor times 10, so low-stat items still gain something.
				// Example: Masterpiece 0.33 on AC 20 gives 6, raised to the floor 3.3, so 6 stays;
				// on AC 5 it gives 1, raised to 3.
				if (bonusAc < bonusFactor * 10)
					bonusAc = (int)(bonusFactor * 10);

				item.Attributes.Stats.AC += bonusAc;

				if (item.Attributes.Stats.AD > 0)
					item.Attributes.Stats.AD += (int)((bonusFactor * 10));
			}
			else if (item.Type == ItemType.Weapon)
			{
				int bonusMin = (int)(item.Attributes.DmgBaseMin * bonusFactor);
				int bonusMax = (int)(item.Attributes.DmgBaseMax * bonusFactor);
				if (bonusMin < bonusFactor * 10)
					bonusMin = (int)(bonusFactor * 10);
				if (bonusMax < bonusFactor * 10)
					bonusMax = (int)(bonusFactor * 10);

				item.Attributes.DmgBaseMin += bonusMin;
				item.Attributes.DmgBaseMax += bonusMax;
			}
		}

		/// <summary>
		/// Selects a random item from the master list.
		/// </summary>
		/// <returns></returns>
		private static EquipableItem PickRandomBaseItem(int itemLevel)
		{
			List<EquipableItem> baseItems = new List<EquipableItem>();

			// Pick only dropable, non-unique items that match the item level.
			foreach (EquipableItem item in EquipableItemPool)
			{
				if (item.ItemLevel == itemLevel && item.Rarity != ItemRarity.Unique && item.IsDropable)
					baseItems.Add(item);
			}


			int randomBaseItemIndex;

			if (baseItems.Count > 0)
			{
				// The random range here is 1 to Count, then shifted to a zero-based index.
				randomBaseItemIndex = BpRandom.GetRandomInteger(1, baseItems.Count) - 1;
				return new EquipableItem(baseItems[randomBaseItemIndex]);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Picks a random item level depending on the global game level. Simulates a bell curve.
		/// </summary>
		private static int PickRandomItemLevel(int baseLevel)
		{
			int[] weightedLevels = { 5, 10, 20, 25, 20, 8, 4, 2, 1 };
			int result = 0;
			int itemLevel = 0;

			do
			{
				// The weights cover offsets -4 to +4, peaking at 0, so most drops land near the
				// base level.
				result = BpRandom.PickFromWeightedList(weightedLevels) - 4;	// Simulates a bell curve
				itemLevel = baseLevel + result;
			}
			while (itemLevel < 1 || itemLevel > Constants.MaxItemDropLevel);

			return itemLevel;
		}

		/// <summary>
		/// Picks a random magic quality, favouring uniques and double enchantments by the magic modifier.
		/// </summary>
		/// <param name="magicModifier"></param>
		/// <returns></returns>
		private static MagicQuality PickRandomMagicQuality(float magicModifier)
		{
			// Collect weightings
			double totalWeight = 0;
			int nOptions = Constants.MagicQualityWeights.GetLength(0);
			double[] weightings = new double[nOptions];
			int i;

			for (i = 0; i < nOptions; i++)
			{
				totalWeight += Constants.MagicQualityWeights[i];
				// The weights are stored as running totals, so each threshold includes all options
				// before it.
				weightings[i] = totalWeight;
			}

			// Apply magic modifier to unique and prenpostfixed chances
			weightings[0] = weightings[0] * (1 + magicModifier);
			weightings[1] = weightings[1] * (1 + magicModifier);

			// Pick from weighted options
			double randomValue = BpRandom.GetRandomDouble(0, totalWeight);

			if (randomValue <= weightings[0])
				return MagicQuality.Unique;
			else if (randomValue <= weightings[1])
				return MagicQuality.PreNPostfixed;
			else if (randomValue <= weightings[2])
			{
				double pickPrefix = BpRandom.GetRandomDouble();
				// Single-affix items are prefixed about two times in three.
				if (pickPrefix < 0.66)
					return MagicQuality.Prefixed;
				else
					return MagicQuality.Postfixed;
			}
			else
				throw new Exception("Method should return a MagicQuality.");
		}

		/// <summary>
		/// Picks a random, level-appropriate unique item from the uniqueItemPool.
		/// </summary>
		/// <param name="dropLevel"></param>
		/// <returns></returns>
		private static EquipableItem PickRandomUniqueItem(int dropLevel)
		{
			List<EquipableItem> availableItems = new List<EquipableItem>();
			int minDropLevel = Math.Max(1, dropLevel - 3);
			int maxDropLevel = dropLevel + 3;

			foreach (EquipableItem item in UniqueItemPool)
			{
				if (item.ItemLevel >= minDropLevel &&
					item.ItemLevel <= maxDropLevel &&
					item.IsDropable)
				{
					availableItems.Add(item);
				}
			}

			if (availableItems.Count == 0)
				return null;

			int randomUniqueIndex = BpRandom.GetRandomInteger(0, availableItems.Count - 1);


			EquipableItem uniqueItem = availableItems[randomUniqueIndex];
			// Price is written onto the shared pool entry before it is copied, so the pool item's
			// Price is overwritten each time. Example: level 10 gives 107750, or 161625 as body
			// armor.
			uniqueItem.Price = (int)(uniqueItem.ItemLevel * Constants.PriceUniqueBase);
			if (uniqueItem.Slot == EquipableItemSlot.Body)
				uniqueItem.Price = (int)(uniqueItem.Price * Constants.PriceArmorModifer);
			else if (uniqueItem.Type == ItemType.Weapon)
				uniqueItem.Price = (int)(uniqueItem.Price * Constants.PriceWeaponModifier);
			else if (uniqueItem.Type == ItemType.Amulet)
				uniqueItem.Price = (int)(uniqueItem.Price * Constants.PriceAmuletModifier);

			return new EquipableItem(availableItems[randomUniqueIndex]);
		}

		#endregion // Private Methods
	}
}
