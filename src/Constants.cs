using System;
using System.Collections.Generic;
using System.Linq;
using Battlepaths.Items;
using Battlepaths.Creatures;
using Microsoft.Xna.Framework;

namespace Battlepaths
{
    /// <summary>
    /// Balance, layout and timing values shared across the game.
    /// </summary>
    public static class Constants
    {
        public const string VersionString = "1.5"; // remember to change this for every build
        public const string IngameVersionString = "Battlepaths Version 1.5"; // remember to change this for every build
        // likelihood of items having a magic attribute
        public const float ChanceEnhancedItem = 0.075f;
        public const float ChanceEnhancedItemFromSmith = 0.5f;
        public const float ChanceEnhancedItemFromTreasure = 0.8f;
        public const float ChanceSuperiorItem = 0.025f;
        public const float ChanceSuperiorItemFromSmith = 0.0f;
        public const float ChanceSuperiorItemFromTreasure = 0.2f;
        public const float ChanceMasterpieceItem = 0.005f;
        public const float ChanceMasterpieceItemFromTreasure = 0.05f;

        // percentage of physical attributes/resistances awarded to enchanted/superior/masterpiece items 
        public const float EnhancedBonus = 0.1f; // hp, mp, att, def, resistances
        public const float SuperiorBonus = 0.2f;
        public const float MasterpieceBonus = 0.33f;

        public const int ChanceMagicChallengeTreasure = 33;// chance of getting a magic item vs. gold in the challenge room 
        public const int ChanceMagicChest = 15;
        public const int ChanceMagicTreasure = 50; // chance of getting a magic item vs. just gold in random chest

        //pricing equations
        public const float PricePerLevel = 150;
        public const float PriceArmorModifer = 1.5f;
        public const float PriceWeaponModifier = 1.3f;
        public const float PriceAmuletModifier = 2.0f;

        public const float PriceEnhancedModifier = 1.1f;
        public const float PriceSuperiorModifier = 1.2f;
        public const float PriceMasterpieceModifier = 1.33f;
        public const float PriceMagicAttributeBaseModifier = 1.25f;
        public const float PriceUniqueBase = 10775f;

        /// <summary>
        /// Caps item level at drops, which is above MaxCharacterLevel of 34.
        /// </summary>
        public const int MaxItemDropLevel = 54;
        public const double ChanceMasterpieceFromRefinement = 0.05f;

        //combat constants
        public const float AttackDurationBase = 150f; //modified by char cattribute as well as weapon type
        public const float AttackDurationMCFactor = 0.5f; // how much dexterity effects attack duration
        public const float AttackDurationExponent = 1.8f;

        public const int AutohealDelay = 175; // time since last hit to start autoheal
        public const int AutohealInterval = 40; //no of gameloops between autoheal increments
        /// <summary>
        /// 0.67 stops healing at about two thirds of max hp, not one third.
        /// </summary>
        public const float AutohealMaxPercentage = 0.67f; // you'll never recover above a third of max hp with this
        /// <summary>
        /// At 4 percent every 40 loops, healing from empty to the 67 percent cap takes 17 steps,
        /// about 680 loops.
        /// </summary>
        public const float AutohealPercentage = 0.04f; // how much max hp p.autoheal interval we heal automatically

        public const int BaseDurationAttackEffects = 150; // how long attack effects last at most
        public const int PoisonDuration = 300; //how long poison lasts at most

        public const int AdventurerMagicFindBonus = 50; //no of percent to add to mf if adventurer headgear is equipped
        public const float AdventurerGoldIncrease = 2;//the multiple for the gold that adventurer grants or doubles gold this for convenience 

        public const int HeroHpBase = 120;//What we start with at level 1 with 0 Vital
        public const int HeroInventorySize = 27;// Standard size

        public const int MaxItemStackSize = 99; // stackable potions

        public const int MaxCharacterLevel = 34; // max level character gets from exp
        public const int MaxAttributeLeveling = 20;

        public const int MaxAttributeValue = 28; // no stat better possible
        public const int MaxPhysicalResistanceValue = 66;
        public const int MaxResistanceValue = 85;
        public const int MinAttributeValue = 5; // no stat lower allowed
        public const int NaturalResistanceValue = 30; // used for resistances and evasion

        public const float SpecialRechargeBaseFactor = 0.2f; // seconds to recharge 100% of special power at 0 "Wisdom"
        public const float SpecialRechargeDivident = 16.0f; // the higher the faster special power recharges


        public const float HealthWarningLowerThreshold = 0.2f; // beneath this percent of health lose blink red
        public const float HealthWarningUpperThreshold = 0.25f; // above this percent of heealth stop blinking red
        public const int HealthWarningBlinkingInterval = 500; // free gameloop cycles between toggling red hp warning
        public const int SpecialPowerLevel2Threshold = 14;
        public const int SpecialPowerLevel3Threshold = 21;
        /// <summary>
        /// Must equal the stash grid of 5 by 9 set up in StashScreen.
        /// </summary>
        public const int StashSize = 45;

        //weapon specialization
        public const int WeaponSpecializationC = 160;
        public const int WeaponSpecializationD = 25;
        public const double WeaponSpecializationExponent = 3.75;
        public const int MaxWeaponSpecializiationLevel = 20;
        public const string WeaponSpecializationEnchantmentName = "Weapon Specialization Bonus";

        public const float HealingPercentageOnPlayerLeave = 0.3f;
        public const int MonsterMaxPuersueDistance = 10; // distance to player after which Monster stops following
        public const int MonsterPathfindingRadius = 6;
        public const int MonsterSightingDistance = 13; // Sichtweite ...
        public const int WormholeSafeDistance = 2; // for wormhole animation ...when monsters can't reach player for this distance any longer the animation starts

        public const int BigScreenMessageTime = 15; // no of draw cycles the big screen menssage fades in
        public const int ButtonSize = 30; // size of buttons on skillbar
        public const int DoubleClickTime = 500; // ms
        public const int InventorySlotSize = 90; // size of slot on battle screen inventory
        public const int KeyRepeatInterval = 200; // ms a direction must be held before the selection steps again
        public const int LevelChangeLocktime = 750; // ms
        public const int MessageDuration = 3; // seconds
        public const int MusicMasterUpdateFrequency = 10; // once per second it has been decided by commitee
        public const float ThumbstickThreshold = 0.4f;// movement past this value is considered movement for purpose of selection
        public const int TileSize = 80;
        public const int TileTransitionTime = 200; // ms
        public const int TreasureKeyFlag = 17; // because 11-13 are question givers
        public const int ActionFigureFirstFlag = 91; // global flag for the first action figure in a map (if there are multiple)
        public const int ActionFigureFlagIdOffset = 80; // next action figure flag is Constants.ActionFigureFirstFlag + Constants.ActionFigureFlagIdOffset 
        /// <summary>
        /// 720 is 9 tiles of 80, and 1040 is 13 tiles, matching the tile counts below.
        /// </summary>
        public const int ViewportHeight = 720;
        public const int ViewportWidth = 1040;
        public const int ViewportTileHeight = 9;
        public const int ViewportTileWidth = 13;

        /// <summary>
        /// Relative weights, not percents; the second list sums to 200.
        /// </summary>
        public static readonly int[] MagicQualityWeights = new int[] { 1, 8, 64 };
        public static readonly int[] DropTypeWeights = new int[] { 100, 75, 6, 6, 6, 7 };
        /// <summary>
        /// Static and not readonly, so these values can be changed at runtime, unlike the consts.
        /// </summary>
        public static float ItemPriceSellFactor = 0.1f; // 10% of the item price is what you'll get when selling in the shop
        public static int SmithItemCount = 15; // number of items the smith has in stock
        /// <summary>
        /// Uses SmithItemCount at static initialization, so changing SmithItemCount later does not
        /// update SmithDropStats.
        /// </summary>
        public static readonly DropStats SmithDropStats = new DropStats(Constants.SmithItemCount, Constants.SmithItemCount, 100, 50, 0, 4);
        public static bool TurnMagicToUnique = false; // special event (do you want magic items to have the same chance to drop as unique items?)

        public static readonly List<int> SkillLearningLevels = new List<int>  { 2, 10, 20, 27 };
        
        /// <summary>
        /// Index is level minus one; the list holds 34 entries for MaxCharacterLevel of 34, so the
        /// last two cover levels 33 and 34.
        /// </summary>
        public static readonly List<long> XpLimits  = new List<long>()
        {
            0,      // level1
            100,    // level2
            250,    // level3
            500,    // level4
            950,    // level5
            1750,   // level6
            3000,   // level7
            5250,   // level8
            8500,   // level9
            12500,  // level10
            18500,  // level11
            26250,  // level12
            37000,  // level13
            51500,  // level14
            72500,  // level15
            100000, // level16
            140000, // level17
            195000, //18
            260000,//19
            335000,//20
            437500,//21
            565000,//22
            735000,//23
            950000,//24
            1225000,//25
            1620000,//26
            2100000,//27
            2855000,//28
            3975000,//29
            5950000,//30
            8925000,//31
            13387500,// 32
            23081250,
            40121875

        };
  
    }
}
