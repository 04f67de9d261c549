/*
 * Describes a magic property an item can carry and turns it into game effects. SetFinalValue
 * collapses the range from MinValue to MaxValue into one rolled value and fills placeholders in
 * the description. CreateEnchantment then writes MinValue into each named stat, so a rolled value
 * reaches the enchantment only after SetFinalValue has run. CreateEnchantmentRecipe instead builds
 * an on-hit effect from the recipe type, Level and MaxValue.
 */
using System;
using System.Collections.Generic;

using Battlepaths.Util;

namespace Battlepaths.Items
{
    public class MagicAttribute
    {
        public string Description { get; set; }
        public EnchantmentRecipeType EnchantmentRecipe { get; set; }
        public bool InvokeOnLoading { get; set; }
        public bool IsAttackEnchantment { get; set; }
        public bool IsInvoked { get; set; }
        public ItemType ItemType { get; set; }
        public int Level { get; set; }
        public int MaxValue { get; set; }
        public int MinValue { get; set; }
        public string Name { get; set; }
        public MAPosition Position { get; set; }
        public MATarget Receiver { get; set; }
        public int RequiredCharacterLevel { get; set; }
        /// <summary>
        /// Names of the stats an enchantment changes. CreateEnchantment matches them
        /// case-sensitively and ignores unknown names. The list is null by default, and
        /// CreateEnchantment needs it set.
        /// </summary>
        public List<string> TargetAttributes { get; set; }
        /// <summary>
        /// When true, values are percentages added on top of a base of 100.
        /// </summary>
        public bool ValuesInPercent { get; set; }
        public int Weight { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MagicAttribute()
        {
            // Only InvokeOnLoading gets a non-default start value.
            this.InvokeOnLoading = true;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="toCopy">The MagicAttribute to copy.</param>
        public MagicAttribute(MagicAttribute toCopy)
        {
            this.Description = toCopy.Description;
            this.EnchantmentRecipe = toCopy.EnchantmentRecipe;
            this.InvokeOnLoading = toCopy.InvokeOnLoading;
            this.IsAttackEnchantment = toCopy.IsAttackEnchantment;
            this.ItemType = toCopy.ItemType;
            this.Level = toCopy.Level;
            this.MinValue = toCopy.MinValue;
            this.MaxValue = toCopy.MaxValue;
            this.Name = toCopy.Name;
            this.Position = toCopy.Position;
            this.Receiver = toCopy.Receiver;
            this.RequiredCharacterLevel = toCopy.RequiredCharacterLevel;
            // The list reference is shared, not cloned, so changing its entries affects both
            // objects. IsInvoked is not copied and starts false.
            this.TargetAttributes = toCopy.TargetAttributes;
            this.ValuesInPercent = toCopy.ValuesInPercent;
            this.Weight = toCopy.Weight;
        }

        public Enchantment CreateEnchantment()
        {
            Enchantment e = null;

            // Uses MinValue only; after SetFinalValue it equals MaxValue.
            int finalValue = this.MinValue;


            if (ValuesInPercent)
            {
                // Percent mode builds the enchantment with base 100 and shifts the value to match,
                // so a MinValue of 15 becomes 115.
                e = new Enchantment(100);
                e.ValuesInPercent = true;
                finalValue += 100;
            }
            else
            {
                e = new Enchantment();
            }

            e.CreatedFromRecipe = true;

            e.Name = this.Name;


            // Each listed name sets one field, and a name listed twice just sets it twice with the
            // same value.
            foreach (string targetAttribute in this.TargetAttributes)
            {
                switch (targetAttribute)
                {
                    case "AC":
                        e.Stats.AC = finalValue;
                        break;

                    case "AD":
                        e.Stats.AD = finalValue;
                        break;

                    case "AR":
                        e.Stats.AR = finalValue;
                        break;

                    case "DmgMin":
                        e.Stats.DmgMin = finalValue;
                        break;

                    case "DmgMax":
                        e.Stats.DmgMax = finalValue;
                        break;

                    case "HP":
                        e.Stats.HP = finalValue;
                        break;

                    case "HPMax":
                        e.Stats.HPMax = finalValue;
                        break;

                    case "MagicDmgMin":
                        e.Stats.MagicDmgMin = finalValue;
                        break;

                    case "MagicDmgMax":
                        e.Stats.MagicDmgMax = finalValue;
                        break;

                    case "MC":
                        e.Stats.MC = finalValue;
                        break;

                    case "MF":
                        e.Stats.MF = finalValue;
                        break;

                    // The name SR maps to SRBonus.
                    case "SR":
                        e.Stats.SRBonus = finalValue;
                        break;

                    case "MagicRes":
                        e.Stats.MagicRes = finalValue;
                        break;

                    case "PhysicalRes":
                        e.Stats.PhysicalRes = finalValue;
                        break;

                    case "PoisonRes":
                        e.Stats.PoisonRes = finalValue;
                        break;

                    case "CurseRes":
                        e.Stats.CurseRes = finalValue;
                        break;

                    case "Strength":
                        e.Strength = finalValue;
                        break;

                    case "Endurance":
                        e.Endurance = finalValue;
                        break;

                    case "Dexterity":
                        e.Dexterity = finalValue;
                        break;

                    case "Speed":
                        e.Speed = finalValue;
                        break;

                    case "Willpower":
                        e.Willpower = finalValue;
                        break;

                    case "DmgBaseMin":
                        e.DmgBaseMin = finalValue;
                        break;

                    case "DmgBaseMax":
                        e.DmgBaseMax = finalValue;
                        break;
                }
            }

            return e;
        }

        


        public EnchantmentRecipe CreateEnchantmentRecipe()
        {
            EnchantmentRecipe er = new EnchantmentRecipe();

            er.Type = this.EnchantmentRecipe;

            // For every listed type, Chance comes from MaxValue and Power from Level. A type not
            // listed here returns a recipe with only Type set.
            switch (this.EnchantmentRecipe)
            {
                case EnchantmentRecipeType.Accuracy:
                    er.Chance = this.MaxValue;
                    // Duration scales with Level: at Level 3 it is three times
                    // BaseDurationAttackEffects.
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Charge:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Disease:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Haste:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Irritation:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Poison:
                    er.Chance = this.MaxValue;
                    // Poison alone has a fixed duration independent of Level, plus an
                    // EffectInterval of 30.
                    er.Duration = Constants.PoisonDuration;
                    er.EffectInterval = 30;
                    er.Power = this.Level;

                    break;

                case EnchantmentRecipeType.Sleep:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Slow:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;

                case EnchantmentRecipeType.Weaken:
                    er.Chance = this.MaxValue;
                    er.Duration = this.Level * Constants.BaseDurationAttackEffects;
                    er.Power = this.Level;
                    break;
            }

            return er;
        }

        public void SetFinalValue()
        {
            // Rolls one value in the range and fixes the attribute to it.
            int finalValue = BpRandom.GetRandomInteger(this.MinValue, this.MaxValue);

            this.SetFinalValue(finalValue);
        }

        public void SetFinalValue(int value)
        {
            // [X] is replaced by the value and [Y] by the level. Once replaced the markers are
            // gone, so a second call changes the values but not the text. Description must not be
            // null.
            this.Description = this.Description.Replace("[X]", value.ToString());
            this.Description = this.Description.Replace("[Y]", this.Level.ToString());
            this.MinValue = value;
            this.MaxValue = value;
        }


    }
}
