/*
 * Rolls the loot a source drops. CreateDropTypes produces parallel lists of drop types and item
 * qualities, one pair per roll. The first MinDrops rolls always yield an item, and each of the
 * remaining MaxDrops minus MinDrops rolls yields an item with ItemDropChance percent. An item is
 * magic with ChanceDropIsMagic percent scaled by magic find; a non-item roll instead picks gold,
 * potions, keys, stones or nothing from a weighted table. Each roll also draws a quality from
 * thresholds chosen by DropQuality.
 */
using System;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Items
{
    /// <summary>
    /// Chance values are whole percentages, divided by 100 when they are rolled.
    /// </summary>
    public class DropStats
    {
        #region Fields
        int chanceDropIsMagic_;
        int dropLevel_;
        int itemDropChance_;
        int maxDrops_;
        int minDrops_;
        int dropQuality_;
        #endregion

        #region Properties
        public int ChanceDropIsMagic
        {
            get { return chanceDropIsMagic_; }
        }

        public int DropLevel
        {
            get { return dropLevel_; }
            set { dropLevel_ = value; }
        }

        public int ItemDropChance
        {
            get { return itemDropChance_; }
        }

        public int MaxDrops
        {
            get { return maxDrops_; }
        }

        public int MinDrops
        {
            get { return minDrops_; }
        }

        public int DropQuality
        {
            get { return dropQuality_; }
        }
        #endregion

        #region Constructors
        public DropStats(int minDrops, int maxDrops, int chanceItem, int chanceMagic, int dropLevel, int dropQuality)
        {
            minDrops_ = minDrops;
            maxDrops_ = maxDrops;
            itemDropChance_ = chanceItem;
            chanceDropIsMagic_ = chanceMagic;
            dropLevel_ = dropLevel;
            dropQuality_ = dropQuality;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Example: minDrops 1, maxDrops 3, chanceItem 40 and magicFindModifier 50 give one roll
        /// with item chance 1.0 and two with 0.4, each with a magic factor of 1.5. Types and
        /// qualities come back with three entries each, at matching indexes.
        /// </summary>
        public void CreateDropTypes(int magicFindModifier, out System.Collections.Generic.List<DropType> types, out System.Collections.Generic.List<ItemQuality> qualities)
        {
            types = new System.Collections.Generic.List<DropType>();
            qualities = new System.Collections.Generic.List<ItemQuality>();
            // The modifier is a percent bonus: 50 gives 1.5, 0 gives 1 and -100 gives 0, which
            // leaves the magic chance at 0.
            double magicFindFactor = 1 + magicFindModifier / 100.0;

            // Passing 1.0 makes GetRandomDropType take the item branch whenever the random double
            // is at most 1.
            for (int i = 0; i < minDrops_; i++)
            {
                types.Add(GetRandomDropType(1.0, magicFindFactor));
                qualities.Add(GetRandomItemQuality(dropQuality_));
            }
            // If maxDrops is not above minDrops, this loop runs zero times.
            for (int i = 0; i < maxDrops_ - minDrops_; i++)
            {
                types.Add(GetRandomDropType(itemDropChance_ / 100.0, magicFindFactor));
                // A quality is rolled for every entry, including entries that are not items, so
                // both lists stay the same length.
                qualities.Add(GetRandomItemQuality(dropQuality_));
            }
        }

        /// <summary>
        /// Two-stage roll: first item versus non-item against chanceItem, then either magic versus
        /// normal, or a weighted pick among the non-item kinds.
        /// </summary>
        private DropType GetRandomDropType(double chanceItem, double magicFindModifier)
        {
            double r = BpRandom.GetRandomDouble();

            if (r <= chanceItem)
            {
                // Example: chanceDropIsMagic 20 with factor 1.5 gives 0.3; a factor that pushes
                // this to 1 or more makes the magic branch win for any random double up to 1.
                double chanceMagic = chanceDropIsMagic_ / 100.0 * magicFindModifier;
                r = BpRandom.GetRandomDouble();

                if (r <= chanceMagic)
                    return DropType.MagicItem;
                else
                    return DropType.NormalItem;
            }
            else
            {
                // The returned index selects a case below, so the entries of
                // Constants.DropTypeWeights must follow the order Nothing, Gold, HealingPotion,
                // TreasureKey, OtherPotion, Stone; any other index throws.
                int resultIndex = BpRandom.PickFromWeightedList(Constants.DropTypeWeights);

                switch (resultIndex)
                {
                    case 0:
                        return DropType.Nothing;
                    case 1:
                        return DropType.Gold;
                    case 2:
                        return DropType.HealingPotion;
                    case 3:
                        return DropType.TreasureKey;
                    case 4:
                        return DropType.OtherPotion;
                    case 5:
                        return DropType.Stone;
                    default:
                        throw new Exception("Error in GetRandomDropType(...)");
                }
            }
        }

        /// <summary>
        /// Maps a drop quality level to three thresholds. Levels not matched below, such as 3, keep
        /// the base constants, which are the same values level 7 sets.
        /// </summary>
        private ItemQuality GetRandomItemQuality(int dropQuality)
        {
            // Base chances for enhanced, superior and masterpiece items, adjusted by the drop quality.
            float chanceMasterpiece = Constants.ChanceMasterpieceItem;
            float chanceSuperior = Constants.ChanceSuperiorItem;
            float chanceEnhanced = Constants.ChanceEnhancedItem;

            if (dropQuality == 7)
            {
                // Use base chances
                chanceEnhanced = Constants.ChanceEnhancedItem;
                chanceSuperior = Constants.ChanceSuperiorItem;
                chanceMasterpiece = Constants.ChanceMasterpieceItem;
            }
            else if (dropQuality == 6)
            {
                // target chanceEnhanced/Superior/Masterpiece 80%/10%/2.5%
                chanceEnhanced = 0.8F;
                chanceSuperior = 0.1F;
                chanceMasterpiece = 0.025F;
            }
            else if (dropQuality == 5)
            {
                // target chanceEnhanced/Superior/Masterpiece 80%/20%/5%
                chanceEnhanced = Constants.ChanceEnhancedItemFromTreasure;
                chanceSuperior = Constants.ChanceSuperiorItemFromTreasure;
                chanceMasterpiece = Constants.ChanceMasterpieceItemFromTreasure;
            }
            else if (dropQuality == 4)
            {
                // target chanceEnhanced/Superior/Masterpiece 50%/0%/0%
                chanceEnhanced = Constants.ChanceEnhancedItemFromSmith;
                chanceSuperior = Constants.ChanceSuperiorItemFromSmith;
                chanceMasterpiece = 0.0F;
            }
            else if (dropQuality == 2)
            {
                // target chanceEnhanced/Superior/Masterpiece 100%/70%/20%
                chanceEnhanced = 1.0F;
                chanceSuperior = 0.7F;
                chanceMasterpiece = 0.2F;
            }

            else if (dropQuality == 1)
            {
                // target chanceEnhanced/Superior/Masterpiece 100%/90%/33%
                chanceEnhanced = 1.0F;
                chanceSuperior = 0.9F;
                chanceMasterpiece = 0.33F;
            }

            return GetRandomItemQuality(chanceEnhanced, chanceSuperior, chanceMasterpiece);
        }

        /// <summary>
        /// Each chance is a threshold on one random double, checked from rarest up, so they act as
        /// cumulative bounds: with 1.0/0.7/0.2, r 0.1 gives Masterpiece, 0.5 Superior and 0.8
        /// Enhanced.
        /// </summary>
        private static ItemQuality GetRandomItemQuality(float chanceEnhanced, float chanceSuperior, float chanceMasterpiece)
        {
            double r = BpRandom.GetRandomDouble();

            if (r < chanceMasterpiece)
                return ItemQuality.Masterpiece;
            else if (r < chanceSuperior)
                return ItemQuality.Superior;
            else if (r < chanceEnhanced)
                return ItemQuality.Enhanced;
            else
                return ItemQuality.Normal;
        }
        #endregion
    }
}
