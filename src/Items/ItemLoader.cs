using System;
using System.Collections.Generic;
using System.Xml;
using Battlepaths.Specials;

namespace Battlepaths.Items
{
    /// <summary>
    /// Reads items in the format Item.ToXML writes, from the item data files and from save games:
    /// one item element per item, with Requires, the Attributes of equipable items, Enchantment,
    /// MagicAttributes, Special and Descriptions elements inside. Items of type SingleUse become
    /// SingleUseItems, which stack; all others become EquipableItems.
    /// </summary>
    public static class ItemLoader
    {
        public static List<Item> LoadFromFile(string path)
        {
            using (XmlReader reader = XmlReader.Create(path))
            {
                return Load(reader);
            }
        }

        /// <summary>
        /// Reads every item element up to the end of the reader. Save games pass the subtree of
        /// their EquippedItems or Inventory element, which is read to its end, so that the reader it
        /// came from stands on the closing tag.
        /// </summary>
        public static List<Item> Load(XmlReader reader)
        {
            List<Item> items = new List<Item>();

            while (reader.ReadToFollowing("item"))
            {
                using (XmlReader itemReader = reader.ReadSubtree())
                {
                    items.Add(ReadItem(itemReader));
                }
            }

            return items;
        }

        private static Item ReadItem(XmlReader reader)
        {
            reader.Read();

            Item item;
            if (reader.GetAttribute("type").ToLower() == "singleuse")
                item = new SingleUseItem();
            else
                item = new EquipableItem();

            item.Id = int.Parse(reader.GetAttribute("id"));
            item.Name = reader.GetAttribute("name");
            item.SetType(reader.GetAttribute("type"));
            item.SetCategory(reader.GetAttribute("category"));
            item.SetRarity(reader.GetAttribute("rarity"));
            item.ItemLevel = int.Parse(reader.GetAttribute("itemlevel"));
            item.Price = int.Parse(reader.GetAttribute("price"));
            item.IsDropable = bool.Parse(reader.GetAttribute("dropable"));
            item.DropWeight = int.Parse(reader.GetAttribute("dropweight"));
            item.IsCombinable = bool.Parse(reader.GetAttribute("combinable"));
            item.CombineEffect = (CombineEffect)Enum.Parse(typeof(CombineEffect), reader.GetAttribute("combineeffect"));
            // Item.ToXML does not write IsStackable: single use items stack, others do not.
            item.IsStackable = item.Type == ItemType.SingleUse;

            ReadElements(reader, delegate(string element)
            {
                switch (element)
                {
                    case "Requires":
                        ReadRequirements(item, reader.ReadSubtree());
                        break;
                    case "Attributes":
                        ((EquipableItem)item).Attributes.InitFromXML(reader.ReadSubtree());
                        break;
                    case "Enchantment":
                        ((EnchantableItem)item).AddEnchantment(SpecialsLoader.ReadEnchantment(reader));
                        break;
                    case "MagicAttribute":
                        ReadMagicAttribute((EnchantableItem)item, reader);
                        break;
                    case "Special":
                        ((SingleUseItem)item).Special = SpecialsManager.GetSpecialByName(reader.GetAttribute("name"));
                        break;
                    case "Description":
                        item.AddDescriptionString(reader.ReadElementContentAsString(), false);
                        return true;
                }
                return false;
            });

            return item;
        }

        /// <summary>
        /// Hands the name of every element after the reader's current one to readElement, which
        /// returns true if it moved the reader past that element. MonsterLoader uses it too.
        /// </summary>
        internal static void ReadElements(XmlReader reader, Func<string, bool> readElement)
        {
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType != XmlNodeType.Element || !readElement(reader.Name))
                {
                    reader.Read();
                }
            }
        }

        private static void ReadRequirements(Item item, XmlReader reader)
        {
            reader.Read();
            while (!reader.EOF)
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Depth > 0)
                {
                    string name = reader.Name;
                    int value = reader.ReadElementContentAsInt();
                    if (name == "Strength")
                        item.RequiredStrength = value;
                    else if (name == "Dexterity")
                        item.RequiredDexterity = value;
                    else if (name == "Level")
                        item.RequiredLevel = value;
                }
                else
                {
                    reader.Read();
                }
            }
        }

        /// <summary>
        /// The attribute is looked up by name in magic_attributes.xml and fixed to the saved value.
        /// Enchant leaves name, description and price alone, as they already contain the attribute.
        /// </summary>
        private static void ReadMagicAttribute(EnchantableItem item, XmlReader reader)
        {
            MagicAttribute ma = MagicAttributeManager.CreateMagicAttribute(reader.GetAttribute("Name"), int.Parse(reader.GetAttribute("Value")));
            ma.InvokeOnLoading = bool.Parse(reader.GetAttribute("Invoke"));

            if (ma.InvokeOnLoading)
                item.Enchant(ma);
            else
                item.MagicAttributes.Add(ma);
        }
    }
}
