using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Battlepaths.Items;

namespace Battlepaths.Specials
{
    /// <summary>
    /// Reads specials.xml: one special element per special, its settings as attributes, and for
    /// enchanting specials an Enchantment element in the format the item files use.
    /// <code>
    /// &lt;special name="Haste Level 1" type="Enchant" area="Self" target="Ground" sound="haste"
    ///          description="..."&gt;
    ///   &lt;Enchantment name="Haste Level 1" duration="400" ... &gt;&lt;Speed&gt;3&lt;/Speed&gt;&lt;/Enchantment&gt;
    /// &lt;/special&gt;
    /// </code>
    /// Missing numbers are 0, a missing area is Self, a missing target Ground and a missing type
    /// Passive.
    /// </summary>
    static class SpecialsLoader
    {
        public static List<Special> LoadFromFile(string path)
        {
            List<Special> specials = new List<Special>();

            using (XmlReader reader = XmlReader.Create(path))
            {
                while (reader.ReadToFollowing("special"))
                {
                    Special special = new Special();
                    special.Name = reader.GetAttribute("name");
                    special.Description = reader.GetAttribute("description");
                    special.Type = GetEnum(reader.GetAttribute("type"), SpecialType.Passive);
                    special.AreaOfEffect = GetEnum(reader.GetAttribute("area"), AreaOfEffect.Self);
                    special.ValidTarget = GetEnum(reader.GetAttribute("target"), ValidTarget.Ground);
                    special.IsHostile = reader.GetAttribute("hostile") != null && bool.Parse(reader.GetAttribute("hostile"));
                    special.Sound = reader.GetAttribute("sound");
                    special.AnimationId = GetInt(reader, "animation");
                    special.ProjectileIndex = GetInt(reader, "projectile");
                    special.DamageMin = GetInt(reader, "damagemin");
                    special.DamageMax = GetInt(reader, "damagemax");
                    special.MagicDamageMin = GetInt(reader, "magicmin");
                    special.MagicDamageMax = GetInt(reader, "magicmax");
                    special.WeaponPercent = GetInt(reader, "weaponpercent");
                    special.HealPercentage = GetInt(reader, "healpercent") / 100f;
                    special.MonsterId = GetInt(reader, "monster");
                    special.MonsterStrength = GetInt(reader, "strength");

                    if (!reader.IsEmptyElement)
                    {
                        using (XmlReader inner = reader.ReadSubtree())
                        {
                            if (inner.ReadToFollowing("Enchantment"))
                                special.Enchantment = ReadEnchantment(inner);
                        }
                    }

                    specials.Add(special);
                }
            }

            return specials;
        }

        private static T GetEnum<T>(string value, T defaultValue) where T : struct
        {
            if (value == null)
                return defaultValue;
            return (T)Enum.Parse(typeof(T), value);
        }

        private static int GetInt(XmlReader reader, string name)
        {
            string value = reader.GetAttribute(name);
            if (value == null)
                return 0;
            return int.Parse(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Also reads the items' enchantments (ItemLoader). Percentage enchantments start from 100
        /// in every value, as Obelisk and EnchantmentRecipe build them, so that only the values
        /// given change anything.
        /// </summary>
        internal static Enchantment ReadEnchantment(XmlReader reader)
        {
            bool inPercent = bool.Parse(reader.GetAttribute("valuesinpercent"));
            Enchantment e = inPercent ? new Enchantment(100) : new Enchantment();

            e.ValuesInPercent = inPercent;
            e.Name = reader.GetAttribute("name");
            e.Duration = GetInt(reader, "duration");
            e.EffectInterval = GetInt(reader, "effectinterval");
            e.TimeToEffect = GetInt(reader, "timetoeffect");
            e.IsStacking = reader.GetAttribute("isstacking") != null && bool.Parse(reader.GetAttribute("isstacking"));
            e.InitialAnimationId = GetInt(reader, "initialanimationid");
            e.SlotGraphicId = GetInt(reader, "slotgraphicid");
            e.SoundEffect = reader.GetAttribute("soundeffect");
            e.InitFromXML(reader.ReadSubtree());

            return e;
        }
    }
}
