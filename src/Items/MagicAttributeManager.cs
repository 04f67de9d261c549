/*
 * Loads every magic attribute once and hands out new MagicAttribute instances built from those
 * templates, either looked up by name or drawn at random. The static constructor splits the pool
 * into prefix and postfix lists and keeps a running total of the weights in each. The random
 * getters pass one list and its total to a weighted draw. That draw keeps retrying until it picks
 * an attribute allowed for the item type and character level.
 */
using System.Collections.Generic;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Items
{
    public static class MagicAttributeManager
    {
        public static List<MagicAttribute> MagicAttributesPool { get; set; }

        /// <summary>
        /// A static constructor runs once, before the first use of the class. Any attribute whose
        /// Position is not Prefix goes into the postfix list and adds to the postfix weight total.
        /// </summary>
        static MagicAttributeManager()
        {
            MagicAttributesPool = MagicAttributeLoader.Load();
            prefixAttributes = new List<MagicAttribute>();
            postfixAttributes = new List<MagicAttribute>();

            foreach (var m in MagicAttributesPool) {
                if (m.Position == MAPosition.Prefix) {
                    prefixAttributes.Add(m);
                    sumChancesPrefixes += m.Weight;
                }
                else {
                    postfixAttributes.Add(m);
                    sumChancesPostfixes += m.Weight;
                }
            }
        }

        public static MagicAttribute CreateMagicAttribute(string name, int value) {
            var ma = GetMagicAttributeByName(name);
            ma.SetFinalValue(value);

            return ma;
        }

        /// <summary>
        /// Takes the first pool entry with a matching name and returns null when nothing matches.
        /// </summary>
        static MagicAttribute GetMagicAttributeByName(string name) {
            foreach (var ma in MagicAttributesPool)
                if (ma.Name == name)
                    return new MagicAttribute(ma);

            return null;
        }

        /// <summary>
        /// This is a cumulative-weight draw. With weights 5, 3 and 2 (sum 10), a roll of 7 passes 5
        /// and stops at 8, so it picks the second attribute. If the picked attribute fails the
        /// level or item-type check, the inner loop breaks and a whole new roll is made. The loop
        /// only ends once some roll lands on an attribute that qualifies.
        /// </summary>
        static MagicAttribute GetRandomAttribute(List<MagicAttribute> maList, int sumChances, ItemType type, int level)
        {
            while (true) {
                int random = BpRandom.GetRandomInteger(1, sumChances);

                int sum = 0;
                foreach (var ma in maList) {
                    sum += ma.Weight;
                    if (sum >= random) {
                        if (ma.RequiredCharacterLevel <= level && (ma.ItemType == ItemType.Unspecific || ma.ItemType == type))
                            return new MagicAttribute(ma);
                        break;
                    }
                }
            }
        }

        public static MagicAttribute GetRandomPrefixAttribute(ItemType type, int level)
        {
            return GetRandomAttribute(prefixAttributes, sumChancesPrefixes, type, level);
        }

        public static MagicAttribute GetRandomPostfixAttribute(ItemType type, int level)
        {
            return GetRandomAttribute(postfixAttributes, sumChancesPostfixes, type, level);
        }

        public static MagicAttribute GetAnyRandomAttribute(ItemType type, int level)
        {
            // The pool holds both lists, so its total weight is the two sums added together.
            return GetRandomAttribute(MagicAttributesPool, sumChancesPrefixes + sumChancesPostfixes, type, level);
        }

        private static List<MagicAttribute> prefixAttributes;
        private static List<MagicAttribute> postfixAttributes;

        private static int sumChancesPrefixes = 0, sumChancesPostfixes = 0;
    }
}
