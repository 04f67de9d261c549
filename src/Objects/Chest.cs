using Battlepaths.Items;
using Battlepaths.Screens.Drawers;
using System;
using System.Collections.Generic;
using System.Linq;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Util;

namespace Battlepaths.Objects
{
    /// <summary>
    /// This type of object represents treasures and chests. When a chest is opened, a list of
    /// items is rolled according to the drop stats that are assigned upon creation.
    /// Treasures need a treasure key to be opened.
    /// </summary>
    public class Chest : ObjectBase
    {
         enum State { Closed, Opened, Empty }

         int dropLevel_;
         DropStats dropStats_;
        
         State state_;
        
         int baseSpriteId_;

         public List<Item> Items;
        
         /// <param name="quality">Determines the ObjectType for the object.
         /// Quality 7 == Chest, 6 == ChallengeTreasure, 5 == Treasure.</param>
         /// <param name="flag">For items and objects it defines the drop level.</param>
        public Chest(int quality, int flag, Playfield playfield, IntTupel position)
            : base(flag, playfield, position)
        {
            // Quality values other than 5, 6 and 7 leave Type and drop stats unset, and the sprite
            // id stays 0.
            if (quality == 7)
            {
                Type = ObjectType.Chest;
                baseSpriteId_ = 27;
                dropStats_ = new DropStats(1, 3, 50, Constants.ChanceMagicChest, 0, 7);
            }
            else if (quality == 6)
            {
                Type = ObjectType.ChallengeTreasure;
                baseSpriteId_ = 81;
                dropStats_ = new DropStats(3, 4, 50, Constants.ChanceMagicChallengeTreasure, 0, 6);
            }
            else if (quality == 5)
            {
                Type = ObjectType.Treasure;
                baseSpriteId_ = 30;
                dropStats_ = new DropStats(3, 5, 50, Constants.ChanceMagicTreasure, 0, 5);
            }
            

            this.Animation = new Animatable(0, 0, 1, baseSpriteId_, objectSpriteSheet, false);
            // A drop level of 0 means the level of the first creature that opens the chest is
            // used.
            dropLevel_ = flag;
            state_ = State.Closed;
        }

        /// <summary>
        /// Shows the chest as emptied and marks it as used.
        /// </summary>
        public void Empty()
        {
            // The sprite sheet holds three frames per chest in a row: closed at the base id,
            // opened at +1, emptied at +2.
            this.Animation = new Animatable(0, 0, 1, baseSpriteId_ + 2, objectSpriteSheet, false);
            state_ = State.Empty;
            used_ = true;
        }

        /// <summary>
        /// Interacts with a creature. A closed chest is opened and its loot is rolled,
        /// an opened chest shows a drawer that allows to pick up the contained items.
        /// </summary>
        /// <param name="c">The creature that interacts with the chest object.</param>
        public override void Interact(Creatures.Creature c)
        {
            base.Interact(c);

            Player player = c as Player;

            // Only a player standing in the same column and below the chest (a larger Y) can use
            // it.
            if (c.Position.X == Position.X && c.Position.Y > Position.Y && c is Player)
            {
                if (state_ == State.Closed)
                {
                    // Only plain treasures need a key. Chests and challenge treasures open freely.
                    bool shouldUnlock = (Type == ObjectType.Treasure && player.TreasureKeys > 0) ||
                        Type == ObjectType.Chest || Type == ObjectType.ChallengeTreasure;

                    if (shouldUnlock)
                    {
                        if (Type == ObjectType.Treasure)
                        {
                            player.TreasureKeys -= 1;
                            // The gold is Flag * 50, varied by up to ±10%. Example: Flag 4 gives
                            // 200 gold, so 180 to 220.
                            int gold = (int)(Flag * 50 + BpRandom.GetRandomDouble(-0.1, 0.1) * Flag * 50);
                            player.ReceiveGold(gold, true, true);
                            GameState.QueueGameMessage("Unlocked chest with a treasure key");
                            GameState.QueueGameMessage("Found " + gold + " gold");
                        }
                        Animation.Change(0, 0, 1, baseSpriteId_ + 1, objectSpriteSheet, false);

                        // The drop level is fixed at the first opening, so the loot does not
                        // change afterwards.
                        if (dropLevel_ == 0)
                        {
                            dropLevel_ = c.Attributes.Level;
                        }

                        // The loot is rolled once, when the chest opens. Later interactions only
                        // show the pickup drawer.
                        Items = CreateLoot(c.Attributes.Stats.MF);

                        state_ = State.Opened;
                    }
                    else
                    {
                        // The hint is not repeated when the interaction was only a poke.
                        if (!isPoked_)
                        {
                            GameState.QueueGameMessage("You need a treasure key to open this chest");
                        }
                    }
                }
                else if (state_ == State.Opened)
                {
                    Tile tile = Playfield.Map.GetTile(Position);
                    PickupDrawer pickupDrawer = new PickupDrawer(tile);
                    pickupDrawer.Name = "PickupDrawer";
                    pickupDrawer.AutoDraw = false;
                    GameState.PlayfieldScreen.AddComponent(pickupDrawer);
                    // Marks the player busy while the pickup drawer is open.
                    PlayerState.PlayerBusy = true;
                }
            }
        }

        /// <summary>
        /// Creates loot for a chest according to the drop stats of this chest, which
        /// are assigned upon creation.
        /// </summary>
        /// <param name="magicModifier">The magic find value that is passed to the drop stats
        /// and used for magic items.</param>
        /// <returns>A list of items that have been created.</returns>
        private List<Item> CreateLoot(int magicModifier)
        {
            List<Item> items = new List<Item>();

            List<DropType> types;
            List<ItemQuality> qualities;

            dropStats_.CreateDropTypes(magicModifier, out types, out qualities);

            // The types and qualities lists are read with the same index, so they must have equal
            // length.
            for (int i = 0; i < types.Count(); i++)
            {
                if (types[i] == DropType.NormalItem)
                {
                    EquipableItem item = ItemGenerator.GenerateRandomEquipableItem(dropLevel_, true, qualities[i]);
                    items.Add(item);
                }
                else if (types[i] == DropType.MagicItem)
                {
                    // The magic find value is passed as a fraction. Example: MF 150 becomes 1.5.
                    EquipableItem item = ItemGenerator.GenerateRandomMagicItem(dropLevel_, magicModifier / 100f, true, qualities[i], dropLevel_);
                    items.Add(item);
                }
                else if (types[i] == DropType.HealingPotion)
                {
                    SingleUseItem item = ItemGenerator.GetHealingPotion(dropLevel_);
                    items.Add(item);
                }
                else if (types[i] == DropType.OtherPotion)
                {
                    SingleUseItem item = ItemGenerator.GetRandomPotion(dropLevel_, false);
                    // Potion and stone rolls can fail and return null. Such entries are dropped,
                    // so fewer items than rolled types may result.
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
                else if (types[i] == DropType.Stone)
                {
                    SingleUseItem item = ItemGenerator.GetRandomStone();
                    if (item != null)
                    {
                        items.Add(item);
                    }
                }
            }

            return items;
        }

    }
}
