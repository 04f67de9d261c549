/*
 * Records how much damage has been dealt with each weapon category, turns that total into a level
 * through a threshold table, and allows only one category to go past level 10: the first category
 * to reach it becomes the specialization. The constructor fills thresholds_ once, and GetLevel
 * scans that table for every level query. AddDamage compares the level before and after a hit to
 * detect level changes and to apply the single-specialization rule. GetBonusEnchantments turns a
 * category's current level into stat enchantments using the per-category multiplier methods.
 * GetProgressPercentage uses GetDealtDamageThreshold to report progress toward the next level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Battlepaths.Items;

namespace Battlepaths.Creatures
{
    public class WeaponSpecializer
    {
        /// <summary>
        /// None means no specialization has been chosen yet. AddDamage sets this once, and nothing
        /// shown here resets it.
        /// </summary>
        private WeaponCategory specializedCategory_ = WeaponCategory.None;
        /// <summary>
        /// The WeaponSpecializer can only specialize on one WeaponCategory.
        /// </summary>
        public WeaponCategory SpecializedCategory
        {
            get { return specializedCategory_; }
        }

        /// <summary>
        /// Entry i holds the total damage needed to reach level i + 1. GetLevel relies on these
        /// values rising with i.
        /// </summary>
        private List<long> thresholds_ = new List<long>();
        /// <summary>
        /// Contains the damage dealt with every weapon category.
        /// </summary>
        public Dictionary<WeaponCategory, long> DealtDamage = new Dictionary<WeaponCategory, long>()
        {
            { WeaponCategory.Sword,    0 },
            { WeaponCategory.Axe,      0 },
            { WeaponCategory.Bludgeon, 0 },
            { WeaponCategory.Piercing, 0 }
        };

        public WeaponSpecializer()
        {
            long prevThreshold = 0;
            for (int i = 0; i < Constants.MaxWeaponSpecializiationLevel; i++)
            {
                // Each threshold is C + 40 * (level)^exponent, truncated by the int cast. For
                // example, if C were 0 and the exponent 2, level 1 would need 40 damage and level
                // 2 would need 160.
                prevThreshold = (int)(Constants.WeaponSpecializationC + (40 * Math.Pow(i + 1, Constants.WeaponSpecializationExponent)));
                thresholds_.Add(prevThreshold);
            }
        }

        #region public members

        /// <summary>
        /// Attempts to add some amount of damage to a skill. The damage is not added if it would raise a category other than the SpecializedCategory to level 10 or above.
        /// </summary>
        /// <returns>True if the skill has reached a new level.</returns>
        public bool AddDamage(string category, long amount)
        {
            // Only these exact lowercase names are recognised. Any other string, including a
            // different case, records nothing and returns false.
            switch (category)
            {
                case "sword":
                    return AddDamage(WeaponCategory.Sword, amount);
                case "axe":
                    return AddDamage(WeaponCategory.Axe, amount);
                case "bludgeon":
                    return AddDamage(WeaponCategory.Bludgeon, amount);
                case "piercing":
                    return AddDamage(WeaponCategory.Piercing, amount);
            }

            return false;
        }

        /// <summary>
        /// Attempts to add some amount of damage to a skill. The damage is not added if it would raise a category other than the SpecializedCategory to level 10 or above.
        /// </summary>
        /// <returns>True if the skill has reached a new level.</returns>
        public bool AddDamage(WeaponCategory category, long amount)
        {
            // The levels before and after the hit are both taken from the table. Any difference
            // between them counts as a level change.
            var prevLevel = GetLevel(category);
            var nextLevel = GetLevel(DealtDamage[category] + amount);
            var leveledUp = prevLevel != nextLevel;

            // This is true for any level change that ends at level 10 or higher, not only for the
            // step from 9 to 10.
            var leveledUpSpecializationCategory = leveledUp && nextLevel >= 10;

            // A hit is accepted in three cases: no specialization exists yet, the hit does not
            // move the category to level 10 or above, or the category is the specialized one. For
            // example, with Sword specialized, a hit that would take Axe from level 9 to 10 is
            // dropped in full, not capped.
            bool specializationValid =
                specializedCategory_ == WeaponCategory.None ||
                !leveledUpSpecializationCategory ||
                (leveledUpSpecializationCategory && specializedCategory_ == category);

            if (specializationValid)
            {
                DealtDamage[category] += amount;

                // When no specialization exists, every hit is accepted, so the hit that first
                // brings any category to level 10 is recorded and fixes that category as the
                // specialization.
                if (nextLevel >= 10 && specializedCategory_ == WeaponCategory.None)
                {
                    specializedCategory_ = category;
                }
            }

            // A rejected hit returns false, the same as a hit that caused no level change.
            if (leveledUp)
            {
                return specializationValid;
            }

            return false;
        }

        /// <summary>
        /// Uses the same string mapping as AddDamage. An unknown name yields an empty list.
        /// </summary>
        public List<Enchantment> GetBonusEnchantments(string category)
        {
            switch (category)
            {
                case "sword":
                    return GetBonusEnchantments(WeaponCategory.Sword);
                case "axe":
                    return GetBonusEnchantments(WeaponCategory.Axe);
                case "bludgeon":
                    return GetBonusEnchantments(WeaponCategory.Bludgeon);
                case "piercing":
                    return GetBonusEnchantments(WeaponCategory.Piercing);
            }

            return new List<Enchantment>();
        }

        public List<Enchantment> GetBonusEnchantments(WeaponCategory category)
        {
            var enchantments = new List<Enchantment>();

            // At level 0 the category grants nothing, so the list comes back empty.
            var level = GetLevel(DealtDamage[category]);
            if (level == 0)
            {
                return enchantments;
            }

            // The first enchantment carries attack rating, armor class and both damage bounds as
            // percentages. The same damage bonus is applied to the minimum and the maximum.
            var percentageEnchantment = new Enchantment(100);
            percentageEnchantment.Name = Constants.WeaponSpecializationEnchantmentName;
            percentageEnchantment.Source = this;
            percentageEnchantment.Duration = 0;
            percentageEnchantment.ValuesInPercent = true;
            percentageEnchantment.Stats.AR += GetAttackRatingBonus(level, category);
            percentageEnchantment.Stats.AC += GetArmorClassBonus(level, category);
            percentageEnchantment.Stats.DmgMin += GetDamageBonus(level, category);
            percentageEnchantment.Stats.DmgMax += GetDamageBonus(level, category);
            enchantments.Add(percentageEnchantment);
            
            // Critical chance goes into a separate enchantment because it is applied as a flat
            // value. For example, Piercing at level 5 gives 0.3 * 5 = 1.5, which truncates to 1.
            var nonPercentageEnchantment = new Enchantment(0);
            nonPercentageEnchantment.Name = Constants.WeaponSpecializationEnchantmentName;
            nonPercentageEnchantment.Source = this;
            nonPercentageEnchantment.Duration = 0;
            nonPercentageEnchantment.ValuesInPercent = false;
            nonPercentageEnchantment.Stats.ChanceCritical += GetCriticalBonus(level, category);
            enchantments.Add(nonPercentageEnchantment);

            return enchantments;
        }

        /// <summary>
        /// Returns the number of thresholds the damage has met. Damage below thresholds_[0] gives
        /// 0. Damage at or above every threshold falls through and returns the maximum level.
        /// </summary>
        public int GetLevel(long dealtDamage)
        {
            for (int i = 0; i < thresholds_.Count; i++)
            {
                if (dealtDamage < thresholds_[i])
                {
                    return Math.Max(0, i);
                }
            }

            return Constants.MaxWeaponSpecializiationLevel;
        }

        public int GetLevel(WeaponCategory category)
        {
            return GetLevel(DealtDamage[category]);
        }

        /// <summary>
        /// Returns the damage needed to reach level + 1. Level -1 maps to 0, which serves as the
        /// base for level 0. The maximum level also returns 0 because there is no next threshold.
        /// </summary>
        public long GetDealtDamageThreshold(int level)
        {
            if (level < 0)
            {
                return 0;
            }

            if (level == Constants.MaxWeaponSpecializiationLevel)
            {
                return 0;
            }

            return thresholds_[level];
        }

        /// <summary>
        /// Gets the attack rating bonus for some specialization level and category.
        /// </summary>
        public int GetAttackRatingBonus(int specializationLevel, WeaponCategory category)
        {
            // The multipliers are applied in float and truncated toward zero. For example, Sword
            // at level 3 gives 7.5, which becomes an attack rating bonus of 7.
            switch (category)
            {
                case WeaponCategory.Sword:
                    return (int)(specializationLevel * 2.5f);
                case WeaponCategory.Axe:
                    return (int)(specializationLevel * 1.75f);
                case WeaponCategory.Bludgeon:
                    return (int)(specializationLevel * 1.25f);
                case WeaponCategory.Piercing:
                    return (int)(specializationLevel * 2.5f);
            }

            return 0;
        }

        /// <summary>
        /// Gets the armor class bonus for some specialization level and category.
        /// </summary>
        public int GetArmorClassBonus(int specializationLevel, WeaponCategory category)
        {
            switch (category)
            {                
                case WeaponCategory.Sword:
                    return (int)(specializationLevel * 1.25f);
                case WeaponCategory.Axe:
                    // Axe and Bludgeon get a zero multiplier, so they never add armor class.
                    return (int)(specializationLevel * 0.0f);
                case WeaponCategory.Bludgeon:
                    return (int)(specializationLevel * 0.0f);
                case WeaponCategory.Piercing:
                    return (int)(specializationLevel * 0.75f);
            }

            return 0;
        }

        /// <summary>
        /// Gets the damage bonus for some specialization level and category.
        /// </summary>
        public int GetDamageBonus(int specializationLevel, WeaponCategory category)
        {
            // Piercing's zero multiplier means its damage bonus is always 0.
            switch (category)
            {
                case WeaponCategory.Sword:
                    return (int)(specializationLevel * 0.75f);
                case WeaponCategory.Axe:
                    return (int)(specializationLevel * 1.25f);
                case WeaponCategory.Bludgeon:
                    return (int)(specializationLevel * 2.0f);
                case WeaponCategory.Piercing:
                    return (int)(specializationLevel * 0.0f);
            }

            return 0;
        }

        /// <summary>
        /// Gets the critical chance bonus for some specialization level and category.
        /// </summary>
        public int GetCriticalBonus(int specializationLevel, WeaponCategory category)
        {
            // Only Axe and Piercing give critical chance. Axe needs level 7 to reach 1 (0.15 * 7 =
            // 1.05); level 6 gives 0.9, which truncates to 0.
            switch (category)
            {
                case WeaponCategory.Sword:
                    return (int)(specializationLevel * 0.0f);
                case WeaponCategory.Axe:
                    return (int)(specializationLevel * 0.15f);
                case WeaponCategory.Bludgeon:
                    return (int)(specializationLevel * 0.0f);
                case WeaponCategory.Piercing:
                    return (int)(specializationLevel * 0.3f);
            }

            return 0;
        }

        /// <summary>
        /// Returns the fraction of the way from the current level's threshold to the next one. For
        /// example, at level 0 the previous threshold is 0, so half of thresholds_[0] gives 0.5. At
        /// the maximum level the method returns 1 before any threshold lookup.
        /// </summary>
        public float GetProgressPercentage(WeaponCategory weaponCategory)
        {
            var level = GetLevel(weaponCategory);
            if (level == Constants.MaxWeaponSpecializiationLevel) return 1.0f;

            var threshold = GetDealtDamageThreshold(level);
            var thresholdPrev = GetDealtDamageThreshold(level - 1);
            var currentdmg = DealtDamage[weaponCategory] - thresholdPrev;
            return (float)currentdmg / ((float)threshold - (float)thresholdPrev);
        }

        #endregion
    }
}
