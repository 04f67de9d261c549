/*
 * Turns a combining item and an equipable target into a new item, chosen by the combining item's
 * CombineEffect. IsValidCombination decides whether a pair is allowed, and CombineItems then
 * dispatches to a Refine, Convert, Augment or Disenchant helper. Each helper builds a fresh item
 * from the target's Id through ItemGenerator instead of changing the target, and returns it. The
 * target's quality tier is read from the text of its description strings. Its enchantment slots
 * are read from the Position of its MagicAttributes. Attributes that are carried over have
 * IsInvoked cleared on the target's own objects before they are put on the new item.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Battlepaths.Util;
using Battlepaths.Screens;

namespace Battlepaths.Items
{
    public enum CombineEffect
    {
        None,
        Refine,
        Convert,
        Augment,
        Disenchant,
    }

    public static class ItemCombiner
    {
        /// <summary>
        /// Returns the new item for the combining item's effect, or null for None. The helpers
        /// assume the target fits the effect, as IsValidCombination checks. Only Disenchant asks
        /// ItemGenerator for descriptions at once; the other paths add their enchantments first and
        /// generate descriptions at the end.
        /// </summary>
        public static EquipableItem CombineItems(Item combiningItem, EquipableItem targetItem, int heroLevel)
        {
            EquipableItem result = null;

            switch (combiningItem.CombineEffect)
            {
                case CombineEffect.Refine:
                    result = RefineItem(targetItem);
                    break;

                case CombineEffect.Convert:
                    result = ConvertItem(targetItem, heroLevel);
                    break;

                case CombineEffect.Augment:
                    result = AugmentItem(targetItem, heroLevel);
                    break;

                case CombineEffect.Disenchant:
                    result = DisenchantItem(targetItem, true);
                    break;
            }

            return result;
        }



        /// <summary>
        /// Adds one random enchantment in the free position and keeps the existing one. A target
        /// with only a prefix gets a fresh base item, then a random postfix from EnchantItem, then
        /// its old prefix back. An unenchanted target gets either a prefix or a postfix, chosen by
        /// coin flip.
        /// </summary>
        private static EquipableItem AugmentItem(EquipableItem targetItem, int heroLevel)
        {
            EquipableItem newItem = null;

            bool prefixed;
            bool postfixed;
            CheckEnchantmentPositions(targetItem, out prefixed, out postfixed);

            MagicAttribute prefix = null;
            MagicAttribute postfix = null;

            // remember prefix and postfix

            foreach (MagicAttribute ma in targetItem.MagicAttributes)
            {
                // If several attributes share a position, the last one found is the one kept.
                if (ma.Position == MAPosition.Prefix)
                {
                    prefix = ma;
                    prefix.IsInvoked = false;
                }
                if (ma.Position == MAPosition.Postfix)
                {
                    postfix = ma;
                    postfix.IsInvoked = false;
                }
            }

            ItemGenerator.MagicQuality magicQuality = ItemGenerator.MagicQuality.None;

            if (!prefixed && !postfixed)
            {
                if (BpRandom.FlipCoin()) magicQuality = ItemGenerator.MagicQuality.Prefixed;
                else magicQuality = ItemGenerator.MagicQuality.Postfixed;
            }

            if (prefixed)
            {
                magicQuality = ItemGenerator.MagicQuality.Postfixed;
            }
            else if (postfixed)
            {
                magicQuality = ItemGenerator.MagicQuality.Prefixed;
            }

            // The base is a plain copy at the same quality tier; its description is generated only
            // after all enchantments are on it.
            newItem = DisenchantItem(targetItem, false);
            ItemGenerator.EnchantItem(ref newItem, magicQuality, heroLevel);

            if (prefixed)
            {
                newItem.Enchant(prefix);
            }
            if (postfixed)
            {
                newItem.Enchant(postfix);
            }
            newItem.GenerateStandardDescriptions();

            return newItem;
        }

        /// <summary>
        /// Rerolls the enchantments. The new item gets random ones in the same positions the target
        /// had, so a prefix and postfix stay a pair, and none of the old attributes are kept.
        /// </summary>
        private static EquipableItem ConvertItem(EquipableItem targetItem, int heroLevel)
        {
            EquipableItem newItem = null;

            bool prefixed;
            bool postfixed;
            CheckEnchantmentPositions(targetItem, out prefixed, out postfixed);

            ItemGenerator.MagicQuality magicQuality = ItemGenerator.MagicQuality.None;

            if (prefixed && postfixed)
            {
                magicQuality = ItemGenerator.MagicQuality.PreNPostfixed;
            }
            else if (prefixed)
            {
                magicQuality = ItemGenerator.MagicQuality.Prefixed;
            }
            else if (postfixed)
            {
                magicQuality = ItemGenerator.MagicQuality.Postfixed;
            }

            newItem = DisenchantItem(targetItem, false);
            ItemGenerator.EnchantItem(ref newItem, magicQuality, heroLevel);

            newItem.GenerateStandardDescriptions();

            return newItem;
        }

        /// <summary>
        /// Raises the quality tier by one step: a normal item becomes Enhanced, and an enhanced one
        /// becomes Superior, or Masterpiece when GetRandomDouble returns below 0.05. All old magic
        /// attributes are then put back. IsValidCombination admits only normal and enhanced items
        /// for Refine, the two cases that set refinedItem.
        /// </summary>
        private static EquipableItem RefineItem(EquipableItem item)
        {
            bool normal = IsNormalQualityItem(item);
            bool enhanced = IsEnhancedQualityItem(item);

            // refined item
            EquipableItem refinedItem = null;

            // magic attributes of that item
            List<MagicAttribute> magicAttrs = new List<MagicAttribute>();
            foreach (MagicAttribute ma in item.MagicAttributes)
            {
                ma.IsInvoked = false;
                magicAttrs.Add(ma);
            }

            // item improvement
            if (normal)
            {
                refinedItem = ItemGenerator.GenerateEquipableItem(item.Id, false, ItemQuality.Enhanced);
            }

            // item improvement
            if (enhanced)
            {
                if (BpRandom.GetRandomDouble() < 0.05)
                {
                    refinedItem = ItemGenerator.GenerateEquipableItem(item.Id, false, ItemQuality.Masterpiece);
                }
                else
                {
                    refinedItem = ItemGenerator.GenerateEquipableItem(item.Id, false, ItemQuality.Superior);
                }
            }

            foreach (MagicAttribute ma in magicAttrs)
            {
                refinedItem.Enchant(ma);
            }
            refinedItem.GenerateStandardDescriptions();

            return refinedItem;
        }

        /// <summary>
        /// Creates a plain item with the same Id and quality tier, dropping every magic attribute.
        /// The four checks cover every case, because an item without any of the three quality
        /// markers counts as normal, so one branch always assigns newItem.
        /// </summary>
        private static EquipableItem DisenchantItem(EquipableItem item, bool generateDescription)
        {
            bool normal = IsNormalQualityItem(item);
            bool enhanced = IsEnhancedQualityItem(item);
            bool superior = IsSuperiorQualityItem(item);
            bool masterpiece = IsMasterpieceQualityItem(item);

            EquipableItem newItem = null;

            // normal quality
            if (normal)
            {
                newItem = ItemGenerator.GenerateEquipableItem(item.Id, generateDescription, ItemQuality.Normal);
            }
            // enhanced quality
            else if (enhanced)
            {
                newItem = ItemGenerator.GenerateEquipableItem(item.Id, generateDescription, ItemQuality.Enhanced);
            }
            // superior quality
            else if (superior)
            {
                newItem = ItemGenerator.GenerateEquipableItem(item.Id, generateDescription, ItemQuality.Superior);
            }
            // masterpiece quality
            else if (masterpiece)
            {
                newItem = ItemGenerator.GenerateEquipableItem(item.Id, generateDescription, ItemQuality.Masterpiece);
            }

            return newItem;
        }

        /// <summary>
        /// Rejects nulls, items whose name contains "Chaos", and Unique items. Refine needs a
        /// normal or enhanced item that is no amulet. Convert and Disenchant need Magic or Rare
        /// rarity, and Augment defers to IsAugmentable. CombineEffect.None is never valid.
        /// </summary>
        public static bool IsValidCombination(Item combiningItem, EquipableItem targetItem)
        {
            if (combiningItem == null || targetItem == null || targetItem.Name.Contains("Chaos"))
            {
                return false;
            }

            if (targetItem != null && targetItem.Rarity != ItemRarity.Unique)
            {
                switch (combiningItem.CombineEffect)
                {
                    case CombineEffect.Refine:
                        if ( (IsNormalQualityItem(targetItem) || IsEnhancedQualityItem(targetItem))
                                    && (targetItem.Type != ItemType.Amulet) )
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    case CombineEffect.Convert:
                        if (targetItem.Rarity == ItemRarity.Magic || targetItem.Rarity == ItemRarity.Rare)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }

                    case CombineEffect.Augment:
                        return IsAugmentable(targetItem);

                    case CombineEffect.Disenchant:
                        if (targetItem.Rarity == ItemRarity.Magic || targetItem.Rarity == ItemRarity.Rare)
                        {
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                }
            }

            return false;
        }

        /// <summary>
        /// Common, Enhanced and Masterpiece rarity can always be augmented. Magic and Rare can be
        /// augmented only while at least one of prefix and postfix is free. Every other rarity
        /// returns false.
        /// </summary>
        private static bool IsAugmentable(EquipableItem item)
        {
            bool refinable = false;

            if (item.Rarity == ItemRarity.Common || item.Rarity == ItemRarity.Enhanced
                || item.Rarity == ItemRarity.Masterpiece)
            {
                refinable = true;
            }

            bool magical = false;
            if (item.Rarity == ItemRarity.Magic || item.Rarity == ItemRarity.Rare)
            {
                magical = true;

                bool prefixed;
                bool postfixed;
                CheckEnchantmentPositions(item, out prefixed, out postfixed);

                if (prefixed)
                {
                    if (postfixed)
                    {
                        return false;
                    }
                }

                return true;
            }

            if (refinable)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Both flags stay false for an item without magic attributes.
        /// </summary>
        private static void CheckEnchantmentPositions(EquipableItem item, out bool prefix, out bool postfix)
        {
            prefix = false;
            postfix = false;
            foreach (MagicAttribute ma in item.MagicAttributes)
            {
                if (ma.Position == MAPosition.Prefix)
                {
                    prefix = true;
                }
                if (ma.Position == MAPosition.Postfix)
                {
                    postfix = true;
                }
            }
        }

        /// <summary>
        /// Tiers come from any description line containing the marker text. "Improved Quality"
        /// means enhanced, "Prime Quality" superior and "Masterpiece" masterpiece; an item with
        /// none of the three is normal.
        /// </summary>
        private static bool IsNormalQualityItem(Item item)
        {
            foreach (string s in item.DescriptionStrings)
            {
                if (s.Contains("Improved Quality") || s.Contains("Prime Quality") || s.Contains("Masterpiece"))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool IsEnhancedQualityItem(Item item)
        {
            foreach (string s in item.DescriptionStrings)
            {
                if (s.Contains("Improved Quality"))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSuperiorQualityItem(Item item)
        {
            foreach (string s in item.DescriptionStrings)
            {
                if (s.Contains("Prime Quality"))
                {
                    return true;
                }
            }
            return false;
        }

        private static bool IsMasterpieceQualityItem(Item item)
        {
            foreach (string s in item.DescriptionStrings)
            {
                if (s.Contains("Masterpiece"))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
