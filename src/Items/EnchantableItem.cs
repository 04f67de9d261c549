/*
 * Extends Item with enchantments, enchantment recipes and magic attributes. Enchant stores a new
 * attribute, raises the rarity, rewrites the name, description and price unless the item is
 * Unique, then invokes the attribute. Invoking turns the attribute into a recipe or an enchantment
 * at most once. ToXML writes the enchantments and attributes and hands that text to Item.ToXML,
 * which nests it inside the item element.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using Microsoft.Xna.Framework;

namespace Battlepaths.Items
{
	public class EnchantableItem : Item
	{
        public List<Enchantment> Enchantments { get; set; }
		public List<EnchantmentRecipe> EnchantmentRecipes { get; set; }
		private List<MagicAttribute> magicAttributes_ = new List<MagicAttribute>();
		public List<MagicAttribute> MagicAttributes { get { return magicAttributes_; } }
		
		public EnchantableItem() 
		{
		}
		
		/// <summary>
		/// The lists are new, but they hold the same element objects as the source; copied recipes
		/// keep the Owner they already had, which is the source item.
		/// </summary>
		public EnchantableItem(EnchantableItem toCopy) : base(toCopy)
		{
			if (toCopy.Enchantments != null)
				Enchantments = new List<Enchantment>(toCopy.Enchantments);
			
            if (toCopy.EnchantmentRecipes != null)
                EnchantmentRecipes = new List<EnchantmentRecipe>(toCopy.EnchantmentRecipes);
			
			if (toCopy.MagicAttributes != null)
				magicAttributes_ = new List<MagicAttribute>(toCopy.MagicAttributes);
		}
		
		public void AddEnchantment(Enchantment e)
		{
			if (Enchantments == null)
				Enchantments = new List<Enchantment>();
			
			Enchantments.Add(e);
		}
		
		public void AddEnchantmentRecipe(EnchantmentRecipe recipe)
		{
            if (EnchantmentRecipes == null)
                EnchantmentRecipes = new List<EnchantmentRecipe>();
            
            // Owner is set before the recipe joins the list, so every recipe added through this
            // method points back at this item.
            recipe.Owner = this;
            EnchantmentRecipes.Add(recipe);
		}
		
		public void Enchant(MagicAttribute magicAttribute)
		{
			magicAttributes_.Add(magicAttribute);
			
			// Masterpiece becomes Rare, and Common or Enhanced become Magic; Magic, Rare, Unique
			// and any other rarity stay as they are.
			if (Rarity == ItemRarity.Masterpiece)
				Rarity = ItemRarity.Rare;
			else if (Rarity == ItemRarity.Common || Rarity == ItemRarity.Enhanced)
				Rarity = ItemRarity.Magic;

			magicAttribute.SetFinalValue();
			
			// Unique items keep their name, description lines and price; the attribute is still
			// invoked below.
			if (Rarity != ItemRarity.Unique)
				UpdateItemDescriptionAndPrice(magicAttribute);

			InvokeMagicAttribute(magicAttribute);
		}

		/// <summary>
		/// The early return below is a substring test on the current name, so an attribute whose
		/// name already appears anywhere in it changes nothing; an attribute that is neither prefix
		/// nor postfix changes nothing either.
		/// </summary>
		private void UpdateItemDescriptionAndPrice(MagicAttribute magicAttribute)
		{
            // Magic Attributes are not supposed to have the same name
            if (Name.Contains(magicAttribute.Name))
                return;

            if (magicAttribute.Position == MAPosition.Prefix)
            {
                Name = Name.Replace("Enhanced ", "");
                Name = Name.Replace("Superior ", "");
                Name = Name.Replace("Master's ", "");
                Name = magicAttribute.Name + " " + Name;

                String descriptionString = "[magic]" + magicAttribute.Description;
                bool inserted = false;
                // Try to insert Magic Attribute description at the beginning of the magic attribute description block
                for (int i = 0; i < DescriptionStrings.Count; i++)
                {
                    if (DescriptionStrings[i].Contains("[magic]"))
                    {
                        DescriptionStrings.Insert(i, descriptionString);
                        inserted = true;
                        break;
                    }
                }

                // Just insert at the end, if failed
                if (!inserted)
                    AddDescriptionString(descriptionString, false);

                // Example: a weight of 800 gives (100/800)^(1/3) = 0.5, so the price is multiplied
                // by half the base modifier; a weight of 100 gives just the base modifier, and
                // lower weights raise the price.
                double priceMultiplyer = Constants.PriceMagicAttributeBaseModifier * Math.Pow((100.0 / magicAttribute.Weight), 1.0 / 3.0);
                Price = (int)(Price * priceMultiplyer);
            }
            else if (magicAttribute.Position == MAPosition.Postfix)
            {
                Name = Name + " " + magicAttribute.Name;

			    AddDescriptionString("[magic]" + magicAttribute.Description, false);
                // The postfix factor has no base modifier and uses the fourth root: weight 100
                // leaves the price as is, and weight 6.25 doubles it.
                Price = (int)(Price * Math.Pow((100.0 / magicAttribute.Weight), 1.0 / 4.0));
            }

		}
		
		protected virtual void InvokeMagicAttribute(MagicAttribute magicAttribute)
		{
			// IsInvoked makes a second call for the same attribute a no-op, so it never yields two
			// recipes or enchantments.
			if (magicAttribute.IsInvoked)
				return;

			magicAttribute.SetFinalValue();
			
			// Attack enchantments become recipes even when the receiver is a creature; attributes
			// that are neither get no object but are still marked invoked.
			if (magicAttribute.IsAttackEnchantment)
			{
				EnchantmentRecipe enchantmentRecipe = magicAttribute.CreateEnchantmentRecipe();
				AddEnchantmentRecipe(enchantmentRecipe);
			}
			else if (magicAttribute.Receiver == MATarget.Creature)
			{
				AddEnchantment(magicAttribute.CreateEnchantment());
			}
			
            magicAttribute.IsInvoked = true;
		}

		public override string ToXML()
        {
            return ToXML(String.Empty);
		}
        
		public override string ToXML(String derivedString)
		{
			StringBuilder result = new StringBuilder();

			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(result, xwSettings))
			{
				// The subclass text is written first, so it comes before this item's enchantments
				// and attributes.
				writer.WriteRaw(derivedString);
				
				if (Enchantments != null)
				{
                    foreach (var e in Enchantments)
					{
						if (e.CreatedFromRecipe == false)
						{
							string enchString = e.ToXML();
							writer.WriteRaw(enchString);
						}
					}
				}
				
				if (MagicAttributes != null && MagicAttributes.Count > 0)
				{
					writer.WriteRaw("\n");
					writer.WriteStartElement("MagicAttributes");
					
					foreach(var ma in MagicAttributes)
					{
						writer.WriteRaw("\n");
						writer.WriteStartElement("MagicAttribute");
						writer.WriteAttributeString("Name", ma.Name);
						// The Value attribute holds MinValue, not the value set by SetFinalValue.
						writer.WriteAttributeString("Value", ma.MinValue.ToString());
						writer.WriteAttributeString("Invoke", ma.InvokeOnLoading.ToString());
						writer.WriteEndElement();
				}

				writer.WriteRaw("\n");
				writer.WriteEndElement();
			}
			}
			
			// Item.ToXML places this whole text after the Requires element inside item.
			return (base.ToXML(result.ToString()));
		}
	}
}
