/*
 * Builds the list of magic attribute templates by streaming an XML file. A group element sets
 * shared properties: target attributes, item type, receiver and whether the attribute is cast on
 * hit. A description element sets the group's description text. Each item element starts from the
 * current group and adds its own values. The most recent prefixes or postfixes element decides
 * each item's position. All parsing state is kept in static fields, so calls to Load must not
 * overlap, and each call replaces the previous pool.
 */
using System;
using System.Collections.Generic;
using BpEngine;
using System.Xml;
using Microsoft.Xna.Framework;


namespace Battlepaths.Items
{
    public static class MagicAttributeLoader
    {
        /// <summary>
        /// A new list is created on every Load. The returned list is the same instance that this
        /// field holds.
        /// </summary>
        private static List<MagicAttribute> MagicAttributePool;
        /// <summary>
        /// This starts as true and is not reset by Load, so any items that come before a postfixes
        /// element are treated as prefixes on the first load.
        /// </summary>
        private static bool readingPrefixes = true;
        /// <summary>
        /// The current group acts as the template for every following item until the next group
        /// element replaces it.
        /// </summary>
        private static MagicAttribute groupMA;
        private static MagicAttribute currentMA;

        public static List<MagicAttribute> Load()
        {                        
            MagicAttributePool = new List<MagicAttribute>();
            // The path is resolved against the current working directory.
            using (XmlReader reader = XmlReader.Create("content/data/magic_attributes.xml"))
            {
                while (reader.Read())
                {
                    switch (reader.NodeType)
                    {
                        // Only start tags are handled and end tags are ignored. A group's settings
                        // therefore stay in effect until the next group start tag, not until the
                        // group's own closing tag.
                        case XmlNodeType.Element: // The node is an element.
                            if (reader.Name == "prefixes")
                                readingPrefixes = true;
                            else if (reader.Name == "postfixes")
                                readingPrefixes = false;
                            else if (reader.Name == "group")
                                readGroup(reader);
                            else if (reader.Name == "description")
                                readDescription(reader);
                            else if (reader.Name == "item")
                                readItem(reader);
                            break;                        
                    }
                }
            }

            return MagicAttributePool;
        }

        static void readGroup(XmlReader reader)
        {
            groupMA = new MagicAttribute();
            // Attribute names are compared in lowercase. Unknown attributes are skipped.
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name.ToLower())
                {
                    case "targetattribute":
                        // The value is split on commas without trimming, so "a, b" keeps the
                        // leading space in " b".
                        string[] names = reader.Value.Split(',');
                        groupMA.TargetAttributes = new List<string>();
                        foreach (var name in names)
                            groupMA.TargetAttributes.Add(name);
                        break;
                    case "category":
                        // Only "all" is matched case-insensitively, while the other category names
                        // must match exactly. An unmatched value leaves ItemType as the new
                        // MagicAttribute set it.
                        if (reader.Value.ToLower() == "all")
                            groupMA.ItemType = ItemType.Unspecific;
                        else if (reader.Value == "Amulet")
                            groupMA.ItemType = ItemType.Amulet;
                        else if (reader.Value == "Armor")
                            groupMA.ItemType = ItemType.Armor;
                        else if (reader.Value == "Weapon")
                            groupMA.ItemType = ItemType.Weapon;
                        break;
                    case "target":
                        // Any value other than "item", in any case, makes a creature the receiver.
                        if (reader.Value.ToLower() == "item")
                            groupMA.Receiver = MATarget.Item;
                        else
                            groupMA.Receiver = MATarget.Creature;
                        break;
                    case "castedonhit":
                        groupMA.IsAttackEnchantment = reader.Value.ToLower() == "true";
                        break;
                }
            }
        }

        static void readDescription(XmlReader reader)
        {            
            // Moves one node forward to the element's text, so the description text must be the
            // first content inside the element.
            reader.Read();
            groupMA.Description = reader.Value;
        }

        static void readItem(XmlReader reader)
        {
            // Each item starts from the current group through the MagicAttribute constructor that
            // takes groupMA. Its own attributes are then applied on top.
            currentMA = new MagicAttribute(groupMA);
            while (reader.MoveToNextAttribute())
            {
                switch (reader.Name.ToLower())
                {
                    case "name":
                        currentMA.Name = reader.Value;
                        break;
                    case "min":
                        // Convert.ToInt32 throws a FormatException on non-numeric text. That
                        // exception ends Load with no list returned.
                        currentMA.MinValue = Convert.ToInt32(reader.Value);
                        break;
                    case "max":
                        currentMA.MaxValue = Convert.ToInt32(reader.Value);
                        break;
                    case "percentage":
                        // Only "true", in any case, marks the values as percentages. Any other
                        // text means flat values.
                        currentMA.ValuesInPercent = reader.Value.ToLower() == "true" ;
                        break;
                    case "weight":
                        currentMA.Weight = Convert.ToInt32(reader.Value);
                        break;
                    case "effecttype":
                        currentMA.EnchantmentRecipe = GetEnchantmentRecipeType(reader.Value);
                        break;
                    case "level":
                        currentMA.Level = Convert.ToInt32(reader.Value);
                        break;
                    case "charlevel":
                        currentMA.RequiredCharacterLevel = Convert.ToInt32(reader.Value);
                        break;
                }
            }

            // The position comes from the latest prefixes or postfixes element seen, not from the
            // item itself.
            if (readingPrefixes)
                currentMA.Position = MAPosition.Prefix;
            else
                currentMA.Position = MAPosition.Postfix;

            MagicAttributePool.Add(currentMA);
        }

        static EnchantmentRecipeType GetEnchantmentRecipeType(string val)
        {
            // Names must match exactly, including case. Anything unrecognised becomes None.
            switch (val)
            {
                case "Accuracy":
                    return EnchantmentRecipeType.Accuracy;
                case "Charge":
                    return EnchantmentRecipeType.Charge;
                case "Disease":
                    return EnchantmentRecipeType.Disease;
                case "Haste":
                    return EnchantmentRecipeType.Haste;
                case "Irritation":
                    return EnchantmentRecipeType.Irritation;
                case "Poison":
                    return EnchantmentRecipeType.Poison;
                case "Regeneration":
                    return EnchantmentRecipeType.Regeneration;
                case "Sleep":
                    return EnchantmentRecipeType.Sleep;
                case "Slow":
                    return EnchantmentRecipeType.Slow;
                case "Weaken":
                    return EnchantmentRecipeType.Weaken;
                default:
                    return EnchantmentRecipeType.None;
            }
        }
    }
}
