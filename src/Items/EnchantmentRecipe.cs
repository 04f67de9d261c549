using Battlepaths.Util;
using System;

namespace Battlepaths.Items
{
    /// <summary>
    /// Represents an enchantment generator
    /// </summary>
    public class EnchantmentRecipe
    {
        /// <summary>
        /// The type of the enchantment that this recipe generates
        /// </summary>
        public EnchantmentRecipeType Type { get; set; }

        /// <summary>
        /// The target of the generated effect, see EffectTarget enum
        /// </summary>
        public EffectTarget Target = EffectTarget.Defender;

        /// <summary>
        /// Base chance to generate this enchantment
        /// </summary>
        public int Chance { get; set; }

        /// <summary>
        /// Length that the effect stays active, negative values signify permanent effect
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        /// For effects that last for a while and have repeating effects, this value determines how
        /// quickly these effects occur. For example, poison would reduce a creature's HP every 30 ticks
        /// </summary>
        public int EffectInterval { get; set; }

        /// <summary>
        /// Weapons can only have one enchantment on roll generation, but
        /// armor can have many. Because of this we use this object to determine
        /// who owns the effect and gets to receive its benefits.
        /// </summary>
        public object Owner { get; set; }

        /// <summary>
        /// Power is a modifier for how powerful the generated effect is. For example,
        /// if the enchantment type is Damage then the bonuses to a weapon's damage will be
        /// proportional to this value. The exact calculation is up to the constructor!
        /// </summary>
        public int Power { get; set; }

        /// <summary>
        /// Builds a new enchantment from Type and Power. For beneficial types it also sets this
        /// recipe's Target to Attacker, so Target is only final after this call.
        /// </summary>
        public Enchantment CreateEnchantment()
        {
            Enchantment e = null;

            switch (Type)
            {
                case EnchantmentRecipeType.Accuracy:
                    e = new Enchantment(100);
                    e.Name = "Accuracy";
                    e.InitialAnimationId = 31;
                    e.SlotAnimation = new Animatable(0, 0, 1, 3, "Spritesheets/enchantments", false);
                    Target = EffectTarget.Attacker;

                    // A percentage value. Example: Power 2 gives 200.
                    e.Stats.AR = 100 + 50 * Power;//Leave like this
                    e.ValuesInPercent = true;

                    e.SoundEffect = "goodeffect";

                    break;

                case EnchantmentRecipeType.Charge:
                    e = new Enchantment(100);
                    e.Name = "Charge";
                    e.InitialAnimationId = 11;
                    e.SlotAnimation = new Animatable(0, 0, 1, 1, "Spritesheets/enchantments", false);
                    Target = EffectTarget.Attacker;

                    // The bonus is added onto a fresh enchantment. Example: Power 3 adds 75
                    // percent to both minimum and maximum damage.
                    e.Stats.DmgMin += 25 * Power;//Leave 25 like this
                    e.Stats.DmgMax += 25 * Power;
                    e.ValuesInPercent = true;

                    e.SoundEffect = "goodeffect";

                    break;

                case EnchantmentRecipeType.Disease:
                    e = new Enchantment();
                    e.Name = "Disease";
                    e.InitialAnimationId = 61;
                    e.SlotAnimation = new Animatable(0, 0, 1, 8, "Spritesheets/enchantments", false);

                    // Each stat is lowered by Power. Example: Power 4 gives -4 to all five.
                    e.Strength = (int)(Power * -1f);
                    e.Endurance = (int)(Power * -1f);
                    e.Dexterity = (int)(Power * -1f);
                    e.Speed = (int)(Power * -1f);
                    e.Willpower = (int)(Power * -1f);
                    e.ValuesInPercent = false;

                    break;

                case EnchantmentRecipeType.Haste:
                    e = new Enchantment();
                    e.Name = "Haste";
                    e.InitialAnimationId = 41;
                    e.SlotAnimation = new Animatable(0, 0, 1, 4, "Spritesheets/enchantments", false);
                    Target = EffectTarget.Attacker;

                    // The result is truncated toward zero. Example: Power 4 gives 11.
                    e.Speed = (int)(Power * 2.75f);
                    e.ValuesInPercent = false;

                    e.SoundEffect = "goodeffect";

                    break;

                case EnchantmentRecipeType.Irritation:
                    e = new Enchantment();
                    e.Name = "Irritation";
                    e.InitialAnimationId = 51;
                    e.SlotAnimation = new Animatable(0, 0, 1, 7, "Spritesheets/enchantments", false);

                    e.Dexterity = (int)(Power * -1f);
                    e.ValuesInPercent = false;

                    break;

                case EnchantmentRecipeType.Poison:
                    e = new Enchantment();
                    e.Name = "Poison";
                    e.InitialAnimationId = 71;
                    e.SlotAnimation = new Animatable(0, 0, 1, 9, "Spritesheets/enchantments", false);

                    // Applied every 30 ticks, with the first effect after 30 ticks.
                    e.Stats.HP = Power;
                    e.EffectInterval = 30;
                    e.TimeToEffect = 30;
                    e.ValuesInPercent = false;

                    break;

                case EnchantmentRecipeType.Regeneration:
                    e = new Enchantment();
                    e.Name = "Healing";
                    e.InitialAnimationId = 121;
                    e.SlotAnimation = new Animatable(0, 0, 1, 13, "Spritesheets/enchantments", false);
                    Target = EffectTarget.Attacker;

                    e.Stats.HP = Power;
                    e.EffectInterval = 30;
                    e.TimeToEffect = 30;
                    e.ValuesInPercent = false;

                    break;

                // Sleep sets no stats, only the name, animations and the duration set below.
                case EnchantmentRecipeType.Sleep:
                    e = new Enchantment();
                    e.Name = "Sleep";
                    e.InitialAnimationId = 81;
                    e.SlotAnimation = new Animatable(0, 0, 1, 10, "Spritesheets/enchantments", false);

                    break;

                case EnchantmentRecipeType.Slow:
                    e = new Enchantment();
                    e.Name = "Slow";
                    e.InitialAnimationId = 91;
                    e.SlotAnimation = new Animatable(0, 0, 1, 11, "Spritesheets/enchantments", false);

                    // Example: Power 2 adds 6 to MC.
                    e.Stats.MC += Power * 3;
                    e.ValuesInPercent = false;

                    break;

                case EnchantmentRecipeType.Weaken:
                    e = new Enchantment();
                    e.Name = "Weaken";
                    e.InitialAnimationId = 101;
                    e.SlotAnimation = new Animatable(0, 0, 1, 12, "Spritesheets/enchantments", false);

                    e.Strength = (int)(Power * -1f);
                    e.ValuesInPercent = false;

                    break;
            }

            // The name set in each case is overwritten with the enum name, so Regeneration ends up
            // named "Regeneration" rather than "Healing".
            e.Duration = Duration;
            e.Name = Type.ToString();
            e.CreatedFromRecipe = true;

            return e;
        }
    }
}
