/*
 * Models the player's hero on top of Creature. It is built either from a focus preset for a new
 * game or from supplied base attributes for a loaded character, and it keeps five equipment slots
 * with a matching array of requirement flags. Changes to equipment, level, death or revive all
 * finish by recalculating stats from the base attributes, and most actions end the turn through
 * EndTurn. TakeAction runs one turn from NextActionCommand. Items and skills carrying a Special
 * stage it in PendingSpecial and then go through UnleashSpecial, either directly or after tile
 * selection, and SpecialFinished ends the turn. Turn and render state is shared with the static
 * PlayerState, and ToXML writes the character for saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework.Audio;
using Battlepaths.Util;
using Battlepaths.Items;
using Battlepaths.Specials;
using Battlepaths.Sound;
using Battlepaths.Screens;
using Battlepaths.Npcs;

namespace Battlepaths.Creatures
{
    public class Player : Creature
    {
        /// <summary>
        /// Created in both constructors with this player as owner. KilledCreature reports grouped
        /// monster kills to it, and ToXML embeds its XML inside the Character element.
        /// </summary>
        public Questing.QuestManager QuestManager;

        #region Constructors

        /// <summary>
        /// New-game constructor: the focus is lower-cased before matching, so "Power" and "POWER"
        /// both pick the power preset; only the five listed names assign base attributes and a
        /// focus.
        /// </summary>
        public Player(string name, string focus, bool canSwim)
            : base(1, 1, Sizes.Standard, name, "GoodGuys", null)
        {
            Attributes baseAttributes = null;
            switch (focus.ToLower())
            {
                case "power":
                    // Every preset spreads 46 points over the first five values (11+11+8+8+8,
                    // 8+8+11+11+8, 11+9+10+8+8, 9+9+9+8+11, 9+10+9+9+9), and the remaining four
                    // arguments are the same in all presets.
                    baseAttributes = new Attributes(11, 11, 8, 8, 8, 1, Constants.HeroHpBase, 1, 5);
                    AttributeFocus = Creatures.AttributeFocus.Power;
                    break;

                case "agility":
                    baseAttributes = new Attributes(8, 8, 11, 11, 8, 1, Constants.HeroHpBase, 1, 5);
                    AttributeFocus = Creatures.AttributeFocus.Agility;
                    break;

                case "damage":
                    baseAttributes = new Attributes(11, 9, 10, 8, 8, 1, Constants.HeroHpBase, 1, 5);
                    AttributeFocus = Creatures.AttributeFocus.Damage;
                    break;

                case "mind":
                    baseAttributes = new Attributes(9, 9, 9, 8, 11, 1, Constants.HeroHpBase, 1, 5);
                    AttributeFocus = Creatures.AttributeFocus.Mind;
                    break;

                case "balanced":
                    baseAttributes = new Attributes(9, 10, 9, 9, 9, 1, Constants.HeroHpBase, 1, 5);
                    AttributeFocus = Creatures.AttributeFocus.Balanced;
                    break;
            }

            // The canSwim flag is stored as IsAdventurer, which adds the magic-find bonus in
            // RecalculateStatsFromBase, raises the loot multiplier in KilledCreature and is saved
            // as the "canswim" attribute.
            IsAdventurer = canSwim;
            AttackSound = "thrust";
            HitSound = "standard_hit";

            // The base was given null attributes, so BaseAttributes must be assigned before the
            // recalculation below reads it.
            BaseAttributes = baseAttributes;

            RecalculateStatsFromBase(false);
            // Starting kit goes straight into the inventory through AddItem, without the
            // CanCollect check that AddToInventory makes.
            Inventory.AddItem(ItemGenerator.GetItemByName("Minor Healing Potion"));
            Inventory.AddItem(ItemGenerator.GetItemByName("Minor Healing Potion"));
            Inventory.AddItem(ItemGenerator.GetItemByName("Wormhole Potion"));
            Inventory.AddItem(ItemGenerator.GetItemByName("Tiny Firebomb"));
            Inventory.AddItem(ItemGenerator.GenerateEquipableItem(1, true, ItemQuality.Normal));

            // Written to the field because Gold has no setter; this replaces the field's initial 0
            // with 500 starting gold.
            gold_ = 500;
            TreasureKeys = 3;

            QuestManager = new Questing.QuestManager(this);
            // 100 is the full charge, the same cap that AttackCreature clamps to.
            SpecialCharge = 100;
        }


        /// <summary>
        /// Creates a new Player.
        /// </summary>
        /// <param name="id">Unique ID of the Player.</param>
        /// <param name="spriteId">Id to use for the sprite.</param>
        /// <param name="size">Size Enumeration to use.</param>
        /// <param name="name">The name of the Player.</param>
        /// <param name="team">The Team the Player belongs to.</param>
        /// <param name="baseAtts">The Attributes the Player has before being affected by environmental conditions.</param>
        public Player(int id, int spriteId, Sizes size, string name, string team, Attributes baseAtts, bool canSwim, bool resistances, string focus)
            : base(id, spriteId, size, name, team, baseAtts)
        {
            // Feeds the extra curse, magic and poison resistance applied in
            // RecalculateStatsFromBase, and is saved as the "resistances" attribute.
            HasNaturalResitances = resistances;
            IsAdventurer = canSwim;
            AttackSound = "thrust";
            HitSound = "standard_hit";

            QuestManager = new Questing.QuestManager(this);

            // A null focus becomes Unfocused; a non-null name that matches none of the cases
            // leaves AttributeFocus at its current value.
            if (focus == null) AttributeFocus = Creatures.AttributeFocus.Unfocused;
            else
            {
                switch (focus.ToLower())
                {
                    case "power":
                        AttributeFocus = Creatures.AttributeFocus.Power;
                        break;

                    case "agility":
                        AttributeFocus = Creatures.AttributeFocus.Agility;
                        break;

                    case "damage":
                        AttributeFocus = Creatures.AttributeFocus.Damage;
                        break;

                    case "mind":
                        AttributeFocus = Creatures.AttributeFocus.Mind;
                        break;

                    case "balanced":
                        AttributeFocus = Creatures.AttributeFocus.Balanced;
                        break;
                }
            }
            // Derives the current stats from the caller's base attributes after the flags above
            // are set, because the override reads IsAdventurer and HasNaturalResitances.
            RecalculateStatsFromBase(false);
        }

        #endregion

        #region Properties

        #region Equipment

        /// <summary>
        /// Slot index mapping shared by these properties, EquipItem, GetEquippedItem, UnequipItem
        /// and ToXML: 0 weapon, 1 body armor, 2 boots, 3 helmet, 4 amulet.
        /// </summary>
        public EquipableItem EquippedWeapon
        {
            get { return equippedItems_[0]; }
            set { equippedItems_[0] = value; }
        }

        public EquipableItem EquippedBodyArmor
        {
            get { return equippedItems_[1]; }
            set { equippedItems_[1] = value; }
        }

        public EquipableItem EquippedBoots
        {
            get { return equippedItems_[2]; }
            set { equippedItems_[2] = value; }
        }

        public EquipableItem EquippedHelmet
        {
            get { return equippedItems_[3]; }
            set { equippedItems_[3] = value; }
        }

        public EquipableItem EquippedAmulet
        {
            get { return equippedItems_[4]; }
            set { equippedItems_[4] = value; }
        }
        #endregion

        /// <summary>
        /// Teleporter ids, saved by ToXML as one comma-separated line.
        /// </summary>
        public List<int> ActivatedTeleporters
        {
            get { return activatedTeleporters_; }
            set { activatedTeleporters_ = value; }
        }

        public AttributeFocus AttributeFocus { get; set; }

        /// <summary>
        /// Total experience. KilledCreature compares it against Constants.XpLimits[Level] to flag a
        /// pending level-up, and Die can lower it, but never below the current level's threshold.
        /// </summary>
        public long EXP { get; set; }

        /// <summary>
        /// Read-only; gold changes only through ReceiveGold and the death penalty in Die.
        /// </summary>
        public int Gold
        {
            get { return gold_; }
        }

        public Battlepaths.Items.Inventory Inventory
        {
            get { return inventory_; }
        }

        /// <summary>
        /// Bool array indicating which equipped items meet the required attributes
        /// The indices correspond to the enum EquipableItemSlot.
        /// </summary>
        public bool[] MeetsRequirements
        {
            get { return meetsEquippedItemsRequirement_; }
        }

        /// <summary>
        /// Read by TakeAction: values containing "move" attempt a step, attack or interaction, and
        /// "skip" passes the turn. EndTurn resets it to an empty string.
        /// </summary>
        public string NextActionCommand
        {
            get { return nextActionCommand_; }
            set { nextActionCommand_ = value; }
        }

        /// <summary>
        /// The Item that was last clicked on (SingleUseItem)
        /// </summary>
        public SingleUseItem PendingItem { get; set; }

        /// <summary>
        /// Set by UseSpecialSkill; SkillActivated reads it for the special's name and for the
        /// charge cost.
        /// </summary>
        public Skill PendingSkill { get; set; }

        /// <summary>
        /// The Special that will be either activated or discarded dependend on player actions.
        /// </summary>
        public Special PendingSpecial { get; set; }

        /// <summary>
        /// Skill ids, saved by ToXML as one comma-separated line.
        /// </summary>
        public List<int> Skills { get { return skills_; } }

        /// <summary>
        /// Revive moves the player to these coordinates; SetSpawnPosition writes into this stored
        /// position.
        /// </summary>
        public IntTupel SpawnPosition { get { return spawnPosition_; } }

        /// <summary>
        /// Set to 100 on creation, level-up and revive, raised by attacks up to 100, and lowered by
        /// the cost in SkillActivated.
        /// </summary>
        public float SpecialCharge { get; set; }

        /// <summary>
        /// Tracks damage dealt per weapon category. It supplies the bonus enchantments in
        /// SetWeaponSpecializationBonus and the DealtDamage totals in ToXML.
        /// </summary>
        public WeaponSpecializer WeaponSpecializer { get { return weaponSpecializer_; } }
        /// <summary>
        /// Starts at 3 for a new game and grows when Move picks up key items.
        /// </summary>
        public int TreasureKeys { get; set; }

        #endregion

        #region Methods

        protected override void BeginDying()
        {
            base.BeginDying();
            // LastAttacker is read here, after the base dying logic runs.
            GameState.QueueGameMessage("Killed by " + LastAttacker.CreatureName);
        }

        protected override bool Move(string direction, out Tile t)
        {
            // t receives the destination tile even when the step fails; the pickups below then
            // still happen if no creature stands on that tile.
            bool moved = base.Move(direction, out t);

            // Collect gold and treasure keys lying on the destination
            if (moved || (t != null && Playfield.CreatureManager.GetCreatureOnPosition(t.Position) == null))
            {
                // Returns the removed amount; 0 means the tile held no gold, so no sound or
                // animation plays.
                int goldAmount = t.Playfield.ItemManager.RemoveGoldDeposit(t.Position);
                if (goldAmount > 0)
                {
                    ReceiveGold(goldAmount, true, true);
                }

                // Removes every TreasureKey item on the tile at once; for example two keys add 2
                // to TreasureKeys and use the plural "Treasure Keys!" text.
                int keyCount = t.Playfield.ItemManager.RemoveItemsByName("TreasureKey", t.Position).Count;
                if (keyCount > 0)
                {
                    TreasureKeys += keyCount;
                    string keyMessage = "Treasure Key!";
                    if (keyCount > 1)
                    {
                        keyMessage = "Treasure Keys!";
                    }

                    SfxMaster.PlaySound("treasurekey");
                    AddEffectAnimation(new Animatable(1200, 0, 1, 1, "%g" + keyMessage, false, false, null, false, new IntTupel(0, 30), 1, false));
                }
            }

            // Swimming ends on the first successful step onto a tile with no object, which
            // switches back to the standing sprite from the creature spritesheet.
            if (moved)
            {
                Objects.ObjectBase objectOnTile = Playfield.ObjectManager.GetObjectOnPosition(t.Position);
                if (IsSwimming && objectOnTile == null)
                {
                    Animation = new Animatable(0, 0, 1, SpriteId, "Spritesheets/creatures", false);
                    IsSwimming = false;
                }
            }

            return moved;
        }

        /// <summary>
        /// Called with damage dealt by the player; with no weapon equipped nothing is recorded.
        /// </summary>
        public void AccumulateDealtDamage(int amount)
        {
            if (EquippedWeapon != null)
            {
                // AddDamage returns true when the accumulated damage raises the specialization
                // level for that category.
                bool levelUp = this.WeaponSpecializer.AddDamage(EquippedWeapon.Category, amount);

                if (levelUp)
                {
                    // Upper-cases the first character of the category, so a category of "sword"
                    // produces the message "Sword skill increased".
                    string skillChanged = EquippedWeapon.Category[0].ToString().ToUpper() + EquippedWeapon.Category.Substring(1);
                    GameState.QueueGameMessage(skillChanged + " skill increased");
                    AddEffectAnimation(new Animatable(1900, 0, 1, 1, "%g" + skillChanged + " skill increased", false, false, null, false, new IntTupel(0, 30), 1, false));
                    // Re-applies the bonus enchantments so the new specialization level takes
                    // effect immediately.
                    SetWeaponSpecializationBonus();
                }
            }
        }

        /// <summary>
        /// Swaps the specialization bonuses for those of the current weapon. It is called on skill
        /// level-up, when a weapon is equipped and after a weapon is unequipped.
        /// </summary>
        private void SetWeaponSpecializationBonus()
        {
            // Earlier bonuses are identified by the specializer as their source and removed first,
            // so repeated calls do not stack them. With no weapon equipped, this removal is all
            // that happens.
            RemoveEnchantmentsFromSource(weaponSpecializer_);

            if (EquippedWeapon != null)
            {
                var bonuses = weaponSpecializer_.GetBonusEnchantments(EquippedWeapon.Category);

                foreach (var bonus in bonuses)
                {
                    AddEnchantment(bonus);
                }
            }
            RecalculateStatsFromBase(true);
        }

        /// <summary>
        /// Adds an item to the inventory.
        /// Returns false if there is not enough room.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool AddToInventory(Items.Item item)
        {
            // Only adds the item when the inventory reports room; otherwise the inventory stays
            // unchanged and the caller gets false.
            if (inventory_.CanCollect(item))
            {
                inventory_.AddItem(item);
                return true;
            }

            return false;
        }

        public override void AttackCreature(Creature target)
        {
            // The base attack runs first; charging below happens even if it did not kill.
            base.AttackCreature(target);

            // If the target is an enemy, attacking charges the Special of the player
            if (SpecialCharge < 100 && target.Master != this)
            {
                float chargeBase = Constants.SpecialRechargeBaseFactor * Attributes.Stats.MC;
                float skilled = Attributes.Willpower / Constants.SpecialRechargeDivident;
                // SRBonus is a percentage; for example 20 gives a factor of 1.2, and 0 gives 1.
                float srBonus = 1 + (Attributes.Stats.SRBonus / 100f);

                SpecialCharge += chargeBase * skilled * srBonus;

                // Overshoot is clamped back to 100, and the "Special Power charged" message
                // appears only on the attack that fills the charge.
                if (SpecialCharge >= 100)
                {
                    GameState.QueueGameMessage("Special Power charged");
                    SpecialCharge = 100;
                }
            }
        }

        /// <summary>
        /// Rebuilds every flag in the requirements array; an empty slot gets false because
        /// CheckItemRequirements returns false for null.
        /// </summary>
        public void CheckIfPlayerMeetsAllEquipmentRequirements()
        {
            for (int i = 0; i < equippedItems_.Count(); i++)
            {
                if (CheckItemRequirements(equippedItems_[i]))
                {
                    meetsEquippedItemsRequirement_[i] = true;
                }
                else meetsEquippedItemsRequirement_[i] = false;
            }
        }

        /// <summary>
        /// Checks, if the player has the required Attributes to equip the given item.
        /// </summary>
        /// <param name="item"></param>
        /// <returns>True, if the requirement is fulfilled.</returns>
        public bool CheckItemRequirements(Item item)
        {
            if (item == null)
                return false;
            // All three conditions must hold: level, strength and dexterity must each be at least
            // the item's requirement.
            return Attributes.Level >= item.RequiredLevel
                && Attributes.Strength >= item.RequiredStrength
                && Attributes.Dexterity >= item.RequiredDexterity;
        }

        public override void Die(Animatable a)
        {
            // Base death handling runs before the penalties below are applied.
            base.Die(a);

            // Make the Player lose EXP points
            // but not back before the last level.
            // Lose 10% Gold on the character
            int lostGoldAmount = gold_ / 10;

            gold_ -= lostGoldAmount;

            // Half of the lost gold is dropped on the field for recollection.
            Playfield.ItemManager.AddGold(lostGoldAmount / 2, Position);
            GameState.QueueGameMessage("Lost " + lostGoldAmount.ToString() + " gold pieces");

            // Every monster on the playfield heals by a fixed percentage once the player dies.
            Playfield.CreatureManager.HealAllMonsters(Constants.HealingPercentageOnPlayerLeave);

            // At the maximum level no experience is lost.
            if (Attributes.Level < Constants.MaxCharacterLevel)
            {
                // The loss is a tenth of the span from the current level's threshold to the next,
                // and the player cannot fall below the current level's threshold. For example,
                // thresholds 1000 and 2000 with EXP 1050 give a raw loss of 100; the result is
                // clamped to 1000, so only 50 is lost.
                long lostXp = Constants.XpLimits[Attributes.Level] - Constants.XpLimits[Attributes.Level-1];

                lostXp /= 10;

                long newExp = Math.Max(EXP - lostXp, Constants.XpLimits[Attributes.Level - 1]);

                lostXp = EXP - newExp;
                // When EXP already sits at the threshold, the loss is 0 and no message is queued.
                if (lostXp > 0)
                {
                    EXP -= lostXp;

                    GameState.QueueGameMessage("Lost " + lostXp.ToString() + " experience points", 6);
                }
            }
        }

        protected override void EndTurn()
        {
            base.EndTurn();
            // Hands the turn away and clears the command so TakeAction does not repeat it.
            PlayerState.PlayerIsOnTurn = false;
            nextActionCommand_ = "";

            // Autoheal fires once the last action time passes the scheduled point, and the next
            // one is scheduled a fixed interval after that action.
            if (lastActionTimePoint_ > nextAutohealTimePoint_)
            {
                Heal(Constants.AutohealPercentage, Constants.AutohealMaxPercentage, true);
                nextAutohealTimePoint_ = lastActionTimePoint_ + Constants.AutohealInterval;
            }
        }

        public void EquipFromXML(System.Xml.XmlReader reader)
        {
            // Every loaded item is treated as an EquipableItem by the foreach cast.
            List<Items.Item> parsedEqup = Items.ItemLoader.Load(reader);

            foreach (EquipableItem item in parsedEqup)
            {
                EquipableItem replaced = null;

                // Equips a copy without checking requirements. Each EquipItem call also runs its
                // recalculations and EndTurn.
                EquipItem(new EquipableItem(item), ref replaced, false);
            }

            // After loading, every slot flag is set to true, replacing the flags EquipItem
            // computed.
            for (int i = 0; i < meetsEquippedItemsRequirement_.Count(); i++)
            {
                meetsEquippedItemsRequirement_[i] = true;
            }
        }

        /// <summary>
        /// Returns false without changes for null, or when checkRequirements is set and the player
        /// fails the requirements. Otherwise the item is placed in its slot, the previous occupant
        /// is handed back through replacedItem, and the turn ends.
        /// </summary>
        public bool EquipItem(EquipableItem toEquip, ref EquipableItem replacedItem, bool checkRequirements)
        {
            if (toEquip == null) return false;
            if (checkRequirements && !CheckItemRequirements(toEquip))
            {
                return false;
            }

            switch (toEquip.Slot)
            {
                case EquipableItemSlot.Amulet:
                    replacedItem = equippedItems_[4];
                    equippedItems_[4] = toEquip;
                    meetsEquippedItemsRequirement_[4] = true;
                    break;

                case EquipableItemSlot.Body:
                    replacedItem = equippedItems_[1];
                    equippedItems_[1] = toEquip;
                    meetsEquippedItemsRequirement_[1] = true;
                    break;

                case EquipableItemSlot.Boots:
                    replacedItem = equippedItems_[2];
                    equippedItems_[2] = toEquip;
                    meetsEquippedItemsRequirement_[2] = true;
                    break;

                case EquipableItemSlot.Head:
                    replacedItem = equippedItems_[3];
                    equippedItems_[3] = toEquip;
                    meetsEquippedItemsRequirement_[3] = true;
                    break;

                case EquipableItemSlot.Weapon:
                    {
                        replacedItem = equippedItems_[0];
                        equippedItems_[0] = toEquip;
                        meetsEquippedItemsRequirement_[0] = true;
                        // Base damage is zeroed when a weapon is equipped.
                        BaseAttributes.DmgBaseMin = 0;
                        BaseAttributes.DmgBaseMax = 0;
                    }
                    SetWeaponSpecializationBonus();
                    break;
            }

            // Each enchantment is tagged with the item as its source, which lets UnequipItem and
            // later swaps remove exactly this item's effects.
            if (toEquip.Enchantments != null)
            {
                foreach (var ench in toEquip.Enchantments)
                {
                    ench.Source = toEquip;
                    ReceiveEnchantment(ench, null);
                }
            }
            if (toEquip.EnchantmentRecipes != null)
            {
                foreach (var recipe in toEquip.EnchantmentRecipes)
                {
                    AddAttackEffect(recipe, toEquip);
                }
            }

            // Runs after the new item's enchantments are added; removal matches by source, so only
            // the replaced item's effects go and the new ones stay.
            RemoveEnchantmentsFromSource(replacedItem);

            // The requirement flags are refreshed between two recalculations, so the final stats
            // are computed after the flags match the new equipment.
            RecalculateStatsFromBase(true);
            CheckIfPlayerMeetsAllEquipmentRequirements();
            RecalculateStatsFromBase(true);

            EndTurn();
            return true;
        }

        /// <summary>
        /// Uses the same slot-to-index mapping as EquipItem; a slot outside the five handled values
        /// returns null.
        /// </summary>
        public EquipableItem GetEquippedItem(EquipableItemSlot slot)
        {
            switch (slot)
            {
                case EquipableItemSlot.Amulet:
                    return equippedItems_[4];

                case EquipableItemSlot.Body:
                    return equippedItems_[1];

                case EquipableItemSlot.Boots:
                    return equippedItems_[2];

                case EquipableItemSlot.Head:
                    return equippedItems_[3];

                case EquipableItemSlot.Weapon:
                    return equippedItems_[0];

                default:
                    return null;
            }
        }

        public bool HasNaturalResitances { get; set; }

        public bool IsAdventurer { get; set; }

        public override void KilledCreature(Creature c)
        {
            // Any exception thrown inside this block is caught and discarded, so the steps after
            // the failing one do not run and nothing reaches the caller.
            try
            {
                base.KilledCreature(c);

                // Creatures, spawning from the medikit set their controller as Master
                // if killed, the player has no EXP or loot to be gained.
                if (this != c.Master)
                {
                    // Maps flagged NoExp still report the kill but grant no experience.
                    if (!Playfield.MapInfo.NoExp)
                    {
                        EXP += c.Attributes.Stats.EXP;

                        GameState.QueueGameMessage("Killed " + c.CreatureName + " for " + c.Attributes.Stats.EXP + " XP");
                        AddEffectAnimation(new Animatable(1500, 0, 1, 1, "%x" + c.Attributes.Stats.EXP.ToString() + " XP", false, false, null, false, new IntTupel(0, 25), 1, false));
                    }
                    else
                    {
                        GameState.QueueGameMessage("Killed " + c.CreatureName);
                    }

                    Monster monster = (Monster)c;
                    float multiplier = 1.0f;

                    // Adventurers get a larger loot multiplier; loot also scales with the player's
                    // MF stat and level.
                    if (IsAdventurer) multiplier = Constants.AdventurerGoldIncrease;

                    monster.DropLoot(Attributes.Stats.MF, multiplier, Attributes.Level);

                    // If the player has sufficient EXP, let him level up
                    if (Attributes.Level < Constants.MaxCharacterLevel && EXP >= Constants.XpLimits[Attributes.Level])
                    {
                        PlayerState.LevelUpPending = true;
                    }
                    else
                    {
                        PlayerState.LevelUpPending = false;
                    }

                    if (c is Monster)
                    {
                        Monster m = (Monster)c;
                        // A GroupId of 0 is not reported to the quest manager.
                        if (m.GroupId != 0)
                        {
                            QuestManager.MonsterKilled(m.GroupId);
                        }
                    }
                }
                else
                {
                    GameState.QueueGameMessage("You killed your servant");
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Lets the player level up
        /// </summary>
        /// <param name="increasedAttribute">The attribute that is increased by one point</param>
        public void LevelUp(AttributeIncrease increasedAttribute)
        {
            GameState.QueueGameMessage(increasedAttribute.ToString() + " increased");

            // Exactly one base attribute rises by 1 before the HP gain is computed, so choosing
            // Endurance also raises that level's HP gain.
            switch (increasedAttribute)
            {
                case AttributeIncrease.Strength:
                    BaseAttributes.Strength += 1;
                    break;

                case AttributeIncrease.Endurance:
                    BaseAttributes.Endurance += 1;
                    break;

                case AttributeIncrease.Dexterity:
                    BaseAttributes.Dexterity += 1;
                    break;

                case AttributeIncrease.Speed:
                    BaseAttributes.Speed += 1;
                    break;

                case AttributeIncrease.Willpower:
                    BaseAttributes.Willpower += 1;
                    break;
            }

            int bonus;            

            // HP base grows by 10 plus the Endurance above 8; for example Endurance 11 adds 13,
            // and Endurance 7 adds 10.
            bonus = Math.Max(0, BaseAttributes.Endurance - 8);

            BaseAttributes.HpBase += 10 + bonus;

            BaseAttributes.Level += 1;
            // The base attributes' derived values are refreshed before the creature's stats are
            // rebuilt from them.
            BaseAttributes.calculateResultingStats();

            RecalculateStatsFromBase(true);

            // A level-up refills the special charge and heals the player.
            SpecialCharge = 100;

            Heal(true);

            PlayerState.LevelUpPending = false;

            // Called with firstTime true because the standing sprite depends on level; it changes
            // every 15 levels.
            SetupAnimationSprite(false, true);
        }

        public override void ProcessTimeTick(int t, int timePassed)
        {
            base.ProcessTimeTick(t, timePassed);
        }

        public override void RecalculateStatsFromBase(bool rememberDamage)
        {
            // The base recalculation runs first; the bonuses and caps below are applied on top of
            // its result.
            base.RecalculateStatsFromBase(rememberDamage);

            if (IsAdventurer)
            {
                Attributes.Stats.MF += Constants.AdventurerMagicFindBonus;
            }

            if (HasNaturalResitances)
            {
                Attributes.Stats.CurseRes += Constants.NaturalResistanceValue;
                Attributes.Stats.MagicRes += Constants.NaturalResistanceValue;
                Attributes.Stats.PoisonRes += Constants.NaturalResistanceValue;
            }

            // Clamping comes after the bonuses, so the adventurer and natural-resistance bonuses
            // can never push a resistance past its cap. Physical resistance uses its own cap.
            if (Attributes.Stats.CurseRes > Constants.MaxResistanceValue)
                Attributes.Stats.CurseRes = Constants.MaxResistanceValue;

            if (Attributes.Stats.MagicRes > Constants.MaxResistanceValue)
                Attributes.Stats.MagicRes = Constants.MaxResistanceValue;

            if (Attributes.Stats.PoisonRes > Constants.MaxResistanceValue)
                Attributes.Stats.PoisonRes = Constants.MaxResistanceValue;

            if (Attributes.Stats.PhysicalRes > Constants.MaxPhysicalResistanceValue)
                Attributes.Stats.PhysicalRes = Constants.MaxPhysicalResistanceValue;        
        }

        /// <summary>
        /// Adds the amount as given. Move calls this with both sound and animation when picking up
        /// gold deposits.
        /// </summary>
        public void ReceiveGold(int amount, bool playSound, bool showAnimation)
        {
            if (playSound)
            {
                SfxMaster.PlaySound("money");
            }
            if (showAnimation)
            {
                AddEffectAnimation(new Animatable(700, 0, 1, 1, "%g" + amount.ToString() + " Gold", false, false, null, false, new IntTupel(0, 30), 1, false));
            }

            gold_ += amount;
        }

        public override void ReceiveNotification(CreatureBase c)
        {
            base.ReceiveNotification(c);
        }

        public void Revive()
        {
            IsDying = false;
            IsDead = false;
            // Only enchantments whose source is an EquipableItem survive death, and enchantments
            // from any other source are dropped.
            List<Enchantment> preservedEnchantments = new List<Enchantment>();
            foreach (var ench in Enchantments)
            {
                if (ench.Source is EquipableItem)
                {
                    preservedEnchantments.Add(ench);
                }
            }
            Enchantments = preservedEnchantments;

            List<EnchantmentRecipe> preservedRecipes = new List<EnchantmentRecipe>();
            // Likewise, only attack effects owned by an Item are kept.
            foreach (var rec in AttackEffects)
            {
                if (rec.Owner is Item)
                {
                    preservedRecipes.Add(rec);
                }
            }
            attackEffects_ = preservedRecipes;

            SpecialCharge = 100;

            // Stats are rebuilt from the base after the lists are trimmed, and HP is then filled
            // to the new maximum.
            RecalculateStatsFromBase(false);
            Attributes.Stats.HP = Attributes.Stats.HPMax;
            IsLowOnHealth = false;
            // The player is moved to the spawn coordinates before the render-target positions are
            // recomputed from its tile.
            Position.X = SpawnPosition.X;
            Position.Y = SpawnPosition.Y;
            PlayerState.PlayerPositionOnRenderTarget = PlayerState.Player.Tile.GetTilePositionOnRenderTarget();
            // Both render-target positions are set to the same value.
            PlayerState.LastPlayerPositionOnRenderTarget = PlayerState.PlayerPositionOnRenderTarget;
            // Death removes the player's presence on the playfield, so reviving adds it back to
            // the creature manager.
            Playfield.CreatureManager.AddCreature(this);
        }

        public void SetupAnimationSprite(bool walking, bool firstTime)
        {
            // While swimming, the swimming animation is left untouched.
            if (IsSwimming)
                return;

            // The standing sprite is set on first setup or when the player stops walking.
            if (firstTime || (!walking && isWalking_))
            {
                // Integer division changes the sprite every 15 levels: levels 1–14 give sprite 1,
                // levels 15–29 give sprite 6, and level 30 gives sprite 11.
                SpriteId = 1 + 5*(Attributes.Level/15);

                if (Animation == null)
                {
                    Animation = new Animatable(0, 0, 1, SpriteId, "Spritesheets/creatures", false);
                }
                else
                {
                    Animation.Change(0, 0, 1, SpriteId, "Spritesheets/creatures", false);
                }

                isWalking_ = false;
            }
            else if (walking && !isWalking_)
            {
                SpriteId = 16 + 3*(Attributes.Level/15);
                // Walking uses a three-frame animation starting at 16 + 3*(Level/15); for example
                // level 15 gives sprite 19.
                PlayerState.Player.Animation.Change(200, 66, 3, SpriteId, "Spritesheets/creatures", false);

                // The isWalking_ flag makes repeated calls during one walk skip this branch
                // instead of restarting the animation.
                isWalking_ = true;
            }
        }

        public void SetSpawnPosition(IntTupel pos)
        {
            // The coordinates are copied into the stored spawn position rather than replacing that
            // object.
            spawnPosition_.X = pos.X;
            spawnPosition_.Y = pos.Y;
        }

        /// <summary>
        /// Eventhandler for determining if the Special completed without error.
        /// </summary>
        /// <param name="special"></param>
        public void SpecialFinished(Special special)
        {            
            // Passed as the completion callback in UnleashSpecial. It clears the busy flag set
            // there and ends the turn that the special used.
            PlayerState.PlayerBusy = false;

            EndTurn();
        }

        public void TakeAction()
        {
            // The tile position is recorded before moving.
            PlayerState.LastPlayerPositionOnRenderTarget = Tile.GetTilePositionOnRenderTarget();

            // try to walk to the specified target
            Tile destination;
            // Move only returns true for an actual step; destination is still filled for a blocked
            // step, which the branches below use.
            bool moved = Move(NextActionCommand, out destination);

            CreatureBase monster = null;

            if (destination != null)
            {
                monster = Playfield.CreatureManager.GetCreatureOnPosition(destination.Position);
            }

            // A blocked move attacks a monster on the target tile, talks to an NPC there, or
            // otherwise interacts with an object on that tile. While swimming, a creature on the
            // tile is ignored and only object interaction is tried.
            if (NextActionCommand.Contains("move") && !moved && destination != null)
            {
                if (monster != null && !IsSwimming)
                {
                    if (monster is Monster)
                    {
                        AttackCreature(monster as Creature);

                        EndTurn();
                    }
                    else if (monster is NpcBase)
                    {
                        NpcBase npc = (NpcBase)monster;
                        // NPC interaction does not call EndTurn here.
                        npc.Interact(this);
                    }
                }
                else
                {
                    // Try to interact with an Object that is on the destination of the move
                    Objects.ObjectBase o = destination.Playfield.ObjectManager.GetObjectOnPosition(destination.Position);
                    if (o != null)
                    {
                        o.Interact(this);

                        EndTurn();
                    }
                }
            }

            if (NextActionCommand == "skip")
            {
                Tutor.PlayerSkippedTurn();
            }

            // A successful move or a skip ends the turn; a blocked move that finds nothing to
            // attack or interact with leaves the turn open.
            if (moved || NextActionCommand == "skip")
            {
                EndTurn();
            }
        }

        public string ToXML()
        {
            StringBuilder builder = new StringBuilder();

            System.Xml.XmlWriterSettings xDocSettings = new System.Xml.XmlWriterSettings();
            // No XML declaration is written before the Character element.
            xDocSettings.OmitXmlDeclaration = true;

            using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(builder, xDocSettings))
            {
                // Start the xml for the player character

                writer.WriteStartElement("Character");

                writer.WriteAttributeString("name", CreatureName);
                writer.WriteAttributeString("exp", EXP.ToString());
                writer.WriteAttributeString("gold", Gold.ToString());
                writer.WriteAttributeString("treasurekeys", TreasureKeys.ToString());
                writer.WriteAttributeString("canswim", IsAdventurer.ToString());
                writer.WriteAttributeString("resistances", HasNaturalResitances.ToString());
                writer.WriteAttributeString("focus", AttributeFocus.ToString());
                // Raw newlines only format the text; the attributes, skills and teleporters are
                // written as raw text inside their elements, and a list such as [3, 7, 12] appears
                // as "3,7,12".
                writer.WriteRaw("\n");
                writer.WriteStartElement("Attributes");
                writer.WriteRaw(BaseAttributes.ToXML(false, true));
                writer.WriteRaw("\n");
                writer.WriteEndElement();

                writer.WriteRaw("\n");
                writer.WriteStartElement("Skills");
                writer.WriteRaw("\n");
                for (int i = 0; i < skills_.Count; i++)
                {
                    writer.WriteRaw(skills_[i].ToString());
                    if (i < skills_.Count - 1)
                        writer.WriteRaw(",");
                }
                writer.WriteRaw("\n");
                writer.WriteEndElement();

                writer.WriteRaw("\n");
                writer.WriteStartElement("DealtDamage");                
                writer.WriteAttributeString("sword", this.WeaponSpecializer.DealtDamage[WeaponCategory.Sword].ToString());
                writer.WriteAttributeString("axe", this.WeaponSpecializer.DealtDamage[WeaponCategory.Axe].ToString());
                writer.WriteAttributeString("bludgeon", this.WeaponSpecializer.DealtDamage[WeaponCategory.Bludgeon].ToString());
                writer.WriteAttributeString("piercing", this.WeaponSpecializer.DealtDamage[WeaponCategory.Piercing].ToString());
                writer.WriteRaw("\n");
                writer.WriteEndElement();

                writer.WriteRaw("\n");
                writer.WriteStartElement("ActivatedTeleporters");
                writer.WriteRaw("\n");
                for (int i = 0; i < activatedTeleporters_.Count; i++)
                {
                    writer.WriteRaw(activatedTeleporters_[i].ToString());
                    if (i < activatedTeleporters_.Count - 1)
                        writer.WriteRaw(",");
                }
                writer.WriteRaw("\n");
                writer.WriteEndElement();

                writer.WriteRaw("\n");
                writer.WriteStartElement("UnlockedMysteryRooms");
                writer.WriteRaw("\n");
                writer.WriteEndElement();

                // The quest XML is inserted unchanged inside Character, between the teleporter and
                // equipment sections.
                writer.WriteRaw(this.QuestManager.ToXML());

                writer.WriteRaw("\n");
                writer.WriteRaw("\n");

                writer.WriteStartElement("EquippedItems");

                // Writes slots 0 to 4 in index order and skips empty ones, so a loaded character
                // is re-equipped in this order by EquipFromXML.
                for (int i = 0; i <= 4; i++)
                {
                    if (equippedItems_[i] != null)
                        writer.WriteRaw(equippedItems_[i].ToXML());
                }
                writer.WriteRaw("\n");
                writer.WriteEndElement();
                writer.WriteRaw("\n");
                writer.WriteEndElement();
            }

            // Appended after the using block has disposed the writer, so the Character element is
            // fully flushed before the inventory XML follows it, outside that element.
            builder.Append(Inventory.ToXML());

            return builder.ToString();
        }

        /// <summary>
        /// Removes the item from the designated slot. Removes all enchantments and requerements.
        /// </summary>
        /// <param name="slot">From which slot the item is removed</param>
        public EquipableItem UnequipItem(EquipableItemSlot slot)
        {
            // Returns the removed item, or null when the slot was empty. Only a non-empty slot
            // triggers the cleanup and ends the turn.
            EquipableItem unequipped = null;

            switch (slot)
            {
                case EquipableItemSlot.Amulet:
                    unequipped = EquippedAmulet;
                    equippedItems_[4] = null;
                    break;

                case EquipableItemSlot.Body:
                    unequipped = EquippedBodyArmor;
                    equippedItems_[1] = null;
                    break;

                case EquipableItemSlot.Boots:
                    unequipped = EquippedBoots;
                    equippedItems_[2] = null;
                    break;

                case EquipableItemSlot.Head:
                    unequipped = EquippedHelmet;
                    equippedItems_[3] = null;
                    break;

                case EquipableItemSlot.Weapon:
                    unequipped = EquippedWeapon;
                    equippedItems_[0] = null;
                    // Runs after the slot is cleared, so it only removes the old specialization
                    // bonuses before the recalculation.
                    SetWeaponSpecializationBonus();
                    break;
            }
            if (unequipped != null)
            {
                // Both the enchantments and the attack effects tagged with this item as their
                // source are removed.
                RemoveEnchantmentsFromSource(unequipped);
                RemoveEnchantmentRecipesFromSource(unequipped);
                CheckIfPlayerMeetsAllEquipmentRequirements();
                RecalculateStatsFromBase(true);
                EndTurn();
            }

            return unequipped;
        }

        /// <summary>
        /// Causes the player to execute the pending special
        /// </summary>
        /// <param name="sender">Object that raised the event</param>
        /// <param name="destinationTile">The target of the special.</param>
        public void UnleashSpecial(object sender, Tile destinationTile)
        {
            // The player stays busy until the special calls SpecialFinished.
            PlayerState.PlayerBusy = true;

            // PendingSpecial must be set here; it is started and then cleared at once, so the
            // special keeps its own reference to the finish callback.
            PendingSpecial.Start(this, destinationTile, SpecialFinished);

            PendingSpecial = null;
        }

        public void UseItem(SingleUseItem item)
        {
            // Each refusal path below puts the item back into the inventory with AddItem and
            // returns without using the turn.
            if (item.Name == "Wormhole Potion")
            {
                if (Playfield.MapInfo.IsHomeVillage)
                {
                    GameState.QueueGameMessage("Wormhole Potions may not be used in town");
                    Inventory.AddItem(item);
                    return;
                }

                // Scans a square reaching the safe distance in every direction; for a player at
                // (10,10) and distance d, that runs from (10-d,10-d) to (10+d,10+d).
                IntTupel from = new IntTupel(Position.X - Constants.WormholeSafeDistance, Position.Y - Constants.WormholeSafeDistance);
                IntTupel to = new IntTupel(Position.X + Constants.WormholeSafeDistance, Position.Y + Constants.WormholeSafeDistance);
                var creaturesInRange = Playfield.CreatureManager.GetCreatures(from, to);
                
                // At most one creature in that square is tolerated.
                if(creaturesInRange.Count > 1)
                {
                    GameState.QueueGameMessage("Wormholes are too unstable with creatures close by");
                    Inventory.AddItem(item);
                    return;
                }
            }

            PendingItem = item;

            if (item.Enchantments != null)
            {
                foreach (Enchantment ench in item.Enchantments)
                {
                    // Each enchantment is tagged with the item as its source before it is applied.
                    ench.Source = item;

                    // An item without a special is refused while a same-named enchantment is
                    // already active.
                    if (HasEnchantment(ench.Name) && item.Special == null)
                    {
                        GameState.QueueGameMessage(item.Name + " cannot be used now");
                        Inventory.AddItem(item);
                        return;
                    }

                    ReceiveEnchantment(ench, null);
                }
            }
            if (item.Special != null)
            {
                item.Special.Source = this;

                PendingSpecial = item.Special;

                // Start tile selection, if the item corresponds to a target area
                if (item.Special.AreaOfEffect != AreaOfEffect.Neighborhood && item.Special.AreaOfEffect != AreaOfEffect.Self)
                {
                    GameState.PlayfieldScreen.StartTileSelection(UnleashSpecial, UseItemCancelled, item.Special.ValidTarget);
                }
                else
                {
                    GameState.QueueGameMessage("Used a " + item.Name);

                    UnleashSpecial(this, this.Tile);
                } 
            }
            else
            {
                GameState.QueueGameMessage("Used a " + item.Name);
                // Items without a special finish here: stats are recalculated for the new
                // enchantments and the turn ends. For special items the turn ends in
                // SpecialFinished instead.
                RecalculateStatsFromBase(true);

                EndTurn();
            }
        }

        public void UseItemCancelled(object sender, Tile t)
        {
            // Returns the item staged by UseItem to the inventory when tile selection is
            // cancelled.
            Inventory.AddItem(PendingItem);
            PendingItem = null;
        }

        public void UseSpecialSkill(int id)
        {
            // The special is built from the player's current attributes when the skill is chosen.
            PendingSkill = Battlepaths.Specials.SkillManager.GetSkillById(id);
            PendingSpecial = PendingSkill.GetSpecial(Attributes);
            PendingSpecial.Source = this;

            // Start tile selection, if the skill corresponds to a target area
            if (PendingSpecial.AreaOfEffect != AreaOfEffect.Neighborhood && PendingSpecial.AreaOfEffect != AreaOfEffect.Self)
            {
                // Skill targeting passes no cancel callback, so no charge is spent until a tile is
                // confirmed.
                GameState.PlayfieldScreen.StartTileSelection(SkillActivated, PendingSpecial.ValidTarget);
            }
            else
            {
                SkillActivated(this, this.Tile);
            }
        }

        private void SkillActivated(object sender, Tile destinationTile)
        {
            GameState.QueueGameMessage("Activated " + PendingSkill.GetSpecial(Attributes).Name);

            // The charge is spent only after activation is confirmed, just before the special is
            // unleashed.
            SpecialCharge -= PendingSkill.Cost;

            UnleashSpecial(this, destinationTile);
        }

        #endregion

        #region Fields

        private WeaponSpecializer weaponSpecializer_ = new WeaponSpecializer();

        private List<int> activatedTeleporters_ = new List<int>();
        private bool isWalking_ = false;
        /// <summary>
        /// The hero inventory's capacity comes from Constants.HeroInventorySize; AddToInventory
        /// relies on its CanCollect check.
        /// </summary>
        private Items.Inventory inventory_ = new Battlepaths.Items.Inventory(Constants.HeroInventorySize);
        private string nextActionCommand_ = string.Empty;
        private List<int> skills_ = new List<int>();
        private IntTupel spawnPosition_ = new IntTupel();
        /// <summary>
        /// 0 is the value for characters built with the second constructor; the new-game
        /// constructor sets it to 500.
        /// </summary>
        private int gold_ = 0;
        #endregion
    }
}
