using System;
using System.Text;
using System.Xml;
using Battlepaths.Creatures;

namespace Battlepaths.Items
{
    /// <summary>
    /// A weapon, armor piece or amulet. Its Attributes are added to the wearer's: the attribute
    /// values (DmgBaseMin/Max for weapons) before the stats are calculated, its Stats (AC, AD for
    /// armor) afterwards. The slot follows from the category.
    /// </summary>
    public class EquipableItem : EnchantableItem
    {
        public Attributes Attributes { get; set; }

        /// <summary>
        /// Weapons use sword, axe, bludgeon or piercing; armor headarmor, bodyarmor or legarmor;
        /// amulets amulet. Set through SetCategory.
        /// </summary>
        public string Category { get { return category_; } }

        public EquipableItemSlot Slot { get; set; }

        public EquipableItem()
        {
            Attributes = new Attributes();
        }

        /// <summary>
        /// The Attributes are copied, so changes to the copy (quality bonuses) never reach toCopy.
        /// </summary>
        public EquipableItem(EquipableItem toCopy)
            : base(toCopy)
        {
            Attributes = new Attributes(toCopy.Attributes);
            Slot = toCopy.Slot;
        }

        /// <summary>
        /// Sets the category and the slot that goes with it. A category not listed gives no slot.
        /// </summary>
        public override void SetCategory(String value)
        {
            category_ = value;

            switch (value)
            {
                case "sword":
                case "axe":
                case "bludgeon":
                case "piercing":
                    Slot = EquipableItemSlot.Weapon;
                    break;
                case "headarmor":
                    Slot = EquipableItemSlot.Head;
                    break;
                case "bodyarmor":
                    Slot = EquipableItemSlot.Body;
                    break;
                case "legarmor":
                    Slot = EquipableItemSlot.Boots;
                    break;
                case "amulet":
                    Slot = EquipableItemSlot.Amulet;
                    break;
                default:
                    Slot = EquipableItemSlot.Unassigned;
                    break;
            }
        }

        /// <summary>
        /// Puts the lines for damage, armor, attribute and resistance bonuses in front of the other
        /// descriptions (quality and magic lines), in this order. Values of zero give no line.
        /// Example: a sword with base damage 2-5 gets "Damage 2 - 5".
        /// </summary>
        public void GenerateStandardDescriptions()
        {
            int line = 0;

            if (Attributes.DmgBaseMin != 0 || Attributes.DmgBaseMax != 0)
                DescriptionStrings.Insert(line++, "Damage " + Attributes.DmgBaseMin + " - " + Attributes.DmgBaseMax);
            if (Attributes.Stats.AC != 0)
                DescriptionStrings.Insert(line++, "Armor Class " + Attributes.Stats.AC);
            if (Attributes.Stats.AD != 0)
                DescriptionStrings.Insert(line++, "Physical Damage Absorption " + Attributes.Stats.AD);
            if (Attributes.Strength != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Strength + " Strength");
            if (Attributes.Endurance != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Endurance + " Endurance");
            if (Attributes.Dexterity != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Dexterity + " Dexterity");
            if (Attributes.Speed != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Speed + " Speed");
            if (Attributes.Willpower != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Willpower + " Willpower");
            if (Attributes.Stats.MagicRes != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Stats.MagicRes + "% Magic Resistance");
            if (Attributes.Stats.CurseRes != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Stats.CurseRes + "% Curse Resistance");
            if (Attributes.Stats.PoisonRes != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Stats.PoisonRes + "% Poison Resistance");
            if (Attributes.Stats.MF != 0)
                DescriptionStrings.Insert(line++, "+" + Attributes.Stats.MF + "% Magic Find");
        }

        /// <summary>
        /// Adds an Attributes element with the non-zero values and stats, written between Requires
        /// and the enchantments; ItemLoader reads it back.
        /// </summary>
        public override string ToXML()
        {
            StringBuilder attributesSection = new StringBuilder();
            XmlWriterSettings writerSettings = new XmlWriterSettings();
            writerSettings.OmitXmlDeclaration = true;

            using (XmlWriter writer = XmlWriter.Create(attributesSection, writerSettings))
            {
                writer.WriteRaw("\n");
                writer.WriteStartElement("Attributes");
                writer.WriteRaw(Attributes.ToXML(true, false));
                writer.WriteRaw("\n");
                writer.WriteEndElement();
            }

            return base.ToXML(attributesSection.ToString());
        }
    }
}
