/*
 * Base data for every item: identity, requirements, rarity, price and description lines, plus a
 * copy constructor that subclasses chain to. Rarity and type are parsed from case-insensitive
 * strings, the rarity picks a display color and the Id picks a cell on a sprite sheet. ToXML
 * builds one item element whose derivedString parameter lets subclasses insert their own content
 * between the requirements and the descriptions.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;

namespace Battlepaths.Items
{
	public class Item
	{
		/// <summary>
		/// Protected and written as the category attribute; the virtual SetCategory here leaves it
		/// unchanged.
		/// </summary>
		protected string category_ = String.Empty;
        private String name_ = String.Empty;

		/// <summary>
		/// Starts empty, so a new item can take description lines without a null check.
		/// </summary>
		private List<String> descriptionStrings_ = new List<string>();
		
		public List<String> DescriptionStrings { get { return descriptionStrings_; } set { descriptionStrings_ = value; } }
		public int DropWeight { get; set; }
        public CombineEffect CombineEffect { get; set; }
        public int Id { get; set; }
		public bool IsCombinable { get; set; }
		public bool IsDropable { get; set; }
		/// <summary>
		/// Inventory stacks items by Name only when this is set.
		/// </summary>
		public bool IsStackable { get; set; }
        public int ItemLevel { get; set; }
		public String Name { get { return name_; } set { name_ = value; } }
		public int Price { get; set; }
		public ItemRarity Rarity { get; set; }
		public int RequiredLevel { get; set; }
        public int RequiredStrength { get; set; }
        public int RequiredDexterity { get; set; }
		public ItemType Type { get; set; }
		
		public Item()
		{
		}
        
		public Item(Item toCopy)
		{
			category_ = toCopy.category_;
			CombineEffect = toCopy.CombineEffect;
			// Descriptions get a new list, so edits on the copy, such as an enchantment's added
			// lines, do not reach the source; other members are assigned directly.
			DescriptionStrings = new List<string>(toCopy.DescriptionStrings);
			DropWeight = toCopy.DropWeight;
			Id = toCopy.Id;
			IsCombinable = toCopy.IsCombinable;
			IsDropable = toCopy.IsDropable;
			IsStackable = toCopy.IsStackable;
			ItemLevel = toCopy.ItemLevel;
			Name = toCopy.Name;
			Price = toCopy.Price;
			Rarity = toCopy.Rarity;
			RequiredDexterity = toCopy.RequiredDexterity;
			RequiredLevel = toCopy.RequiredLevel;
			RequiredStrength = toCopy.RequiredStrength;
			Type = toCopy.Type;
		}
        
		public void AddDescriptionString(String description, bool prepend)
		{
			if (prepend)
				DescriptionStrings.Insert(0, description);
			else
				DescriptionStrings.Add(description);
		}
		
		public Color GetColor()
		{
			switch (Rarity) 
			{
				case ItemRarity.Common:
					return Color.White;
				case ItemRarity.Enhanced:
					return Color.LightSteelBlue;
				case ItemRarity.Masterpiece:
					return Color.PaleGreen;
				case ItemRarity.Magic:
					return Color.DodgerBlue;
				case ItemRarity.Potion:
					return Color.Yellow;
				case ItemRarity.Rare:
					return Color.Lime;
				case ItemRarity.Unique:
					return Color.Gold;
                case ItemRarity.Stone:
                    return Color.DarkGray;
                // Any rarity without a case here is drawn gray.
                default:
					return Color.Gray;
			}
		}

		public Rectangle GetSpriteSheetPosition()
		{
			// The sheet has ten 80-pixel cells per row, and Id 1 is the top-left cell. Example: Id
			// 23 gives index 22, column 2, row 2, so the rectangle starts at (160, 160).
			return new Rectangle(((Id-1) % 10) * 80, ((Id-1) / 10) * 80, 80, 80);
		}
        
		public virtual void SetCategory(String value)
		{
		}

		public void SetRarity(String r)
		{
			// Matching ignores case; an unknown string leaves Rarity unchanged, and a null one
			// throws from ToLower.
			switch (r.ToLower())
			{
				case "common":
					Rarity = ItemRarity.Common;
					break;
				case "enhanced":
					Rarity = ItemRarity.Enhanced;
					break;
				case "masterpiece":
					Rarity = ItemRarity.Masterpiece;
					break;
				case "magic":
					Rarity = ItemRarity.Magic;
					break;
				case "potion":
					Rarity = ItemRarity.Potion;
					break;
				case "rare":
					Rarity = ItemRarity.Rare;
					break;
				case "unique":
					Rarity = ItemRarity.Unique;
					break;
                case "stone":
                    Rarity = ItemRarity.Stone;
                    break;
			}
		}

		/// <summary>
		/// Only four names are known here; any other name leaves Type unchanged.
		/// </summary>
		public virtual void SetType(String type)
		{
			switch (type.ToLower()) 
			{
				case "amulet":
					Type = ItemType.Amulet;
					break;
				case "armor":
					Type = ItemType.Armor;
					break;
				case "singleuse":
					Type = ItemType.SingleUse;
					break;
				case "weapon":
					Type = ItemType.Weapon;
					break;
			}
		}

		public virtual string ToXML()
		{
            return ToXML(String.Empty);
		}

        /// <summary>
        /// derivedString is written raw, without escaping, between Requires and Descriptions;
        /// ToXML() passes an empty string.
        /// </summary>
        public virtual string ToXML(String derivedString)
        {
			StringBuilder result = new StringBuilder();
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(result, xwSettings))
			{
				writer.WriteRaw("\n");
				writer.WriteStartElement("item");
				writer.WriteAttributeString("id", Id.ToString());
				writer.WriteAttributeString("name", Name);
				writer.WriteAttributeString("type", Type.ToString());
				writer.WriteAttributeString("category", category_.ToString());
				writer.WriteAttributeString("rarity", Rarity.ToString());
				writer.WriteAttributeString("itemlevel", ItemLevel.ToString());
				writer.WriteAttributeString("price", Price.ToString());
				// Bools are written through ToString, as True or False.
				writer.WriteAttributeString("dropable", IsDropable.ToString());
				writer.WriteAttributeString("dropweight", DropWeight.ToString());
				writer.WriteAttributeString("combinable", IsCombinable.ToString());
				writer.WriteAttributeString("combineeffect", CombineEffect.ToString());
				writer.WriteRaw("\n");
				writer.WriteStartElement("Requires");
				writer.WriteRaw("\n");
				writer.WriteStartElement("Strength");
				writer.WriteString(RequiredStrength.ToString());
				writer.WriteEndElement();
				writer.WriteRaw("\n");
				writer.WriteStartElement("Dexterity");
				writer.WriteString(RequiredDexterity.ToString());
				writer.WriteEndElement();
				writer.WriteRaw("\n");
				writer.WriteStartElement("Level");
				writer.WriteString(RequiredLevel.ToString());
				writer.WriteEndElement();
				writer.WriteRaw("\n");
				writer.WriteEndElement();
				writer.WriteRaw(derivedString);

				// The Descriptions element is left out when there are no lines; each line is
				// escaped by WriteString.
				if (DescriptionStrings.Count > 0)
				{
					writer.WriteRaw("\n");
					writer.WriteStartElement("Descriptions");

					foreach (string desc in DescriptionStrings)
					{
						writer.WriteRaw("\n");
						writer.WriteStartElement("Description");
						writer.WriteString(desc);
						writer.WriteEndElement();
					}
					
					writer.WriteRaw("\n");
					writer.WriteEndElement();
				}

				writer.WriteRaw("\n");
				writer.WriteEndElement();
			}

			return result.ToString();
		}
	}
}
