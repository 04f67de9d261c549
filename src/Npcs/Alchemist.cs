/*
 * Sells potions. Each interaction heals the player and opens a shop screen on the stock. The stock
 * is rebuilt only when the player's level differs from the level it was last built for. It holds
 * up to two healing potions near the player's level, one wormhole potion and up to twenty random
 * potions.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using BpEngine;
using Battlepaths.Items;
using Battlepaths.Screens;

namespace Battlepaths.Npcs
{
     class Alchemist : NpcBase
     {
          private const int ITEM_SLOTS = 10;
          private const int ITEM_COUNT = 20;
          private int maxItemLevel_;
          private int lastCharacterLevel_;

          private Inventory shopItems_;

          public Alchemist(Playfield playfield, IntTupel position, int spriteId, int flag)
               : base(playfield, position, spriteId)
          {
               // The flag caps the level of the potions this alchemist offers.
               maxItemLevel_ = flag;
          }

          public override void Interact(Creatures.Player p)
          {
               Tutor.PlayerVisitedShop();

               p.Heal(true);

               // lastCharacterLevel_ starts at 0, so the first visit by a player above level 0
               // builds the stock. Later visits reuse it until the player's level changes.
               if (lastCharacterLevel_ != p.Attributes.Level)
               {
                    shopItems_ = GenerateShopItems(p.Attributes.Level);
                    lastCharacterLevel_ = p.Attributes.Level;
               }

               ShopScreen shop = new ShopScreen(p, shopItems_, "Alchemist", ShopScreen.ShopType.Alchemist);
               GameState.GameEngine.PushGameScreen(shop);
          }

          private Inventory GenerateShopItems(int characterLevel)
          {
               // Caps the random potions. Example: flag 10 at level 4 allows up to level 5, while
               // flag 3 at level 4 keeps level 3.
               int maxLevel = maxItemLevel_;
               if (maxLevel > characterLevel)
                    maxLevel = characterLevel + 1;

               Inventory inventory = new Inventory(ITEM_SLOTS);
               // The healing potion is at min(flag, level), e.g. level 4. The one a level below is
               // added only when the generator returns one.
               Item bestitem = ItemGenerator.GetHealingPotion(Math.Min(maxItemLevel_, characterLevel));
               Item bestitemlevelminusone = ItemGenerator.GetHealingPotion(bestitem.ItemLevel - 1);
               

               if (bestitemlevelminusone != null) {
                     inventory.AddItem(bestitemlevelminusone);
               }
               

               inventory.AddItem(bestitem);

               Item wormhole = ItemGenerator.GetItemByName("Wormhole Potion");
               inventory.AddItem(wormhole);

               // add some random single use items
               for (int i = 0; i < ITEM_COUNT; i++)
               {
                    Item item = ItemGenerator.GetRandomPotion(maxLevel, false);
                    
                    // Skipping nulls and wormhole potions means the loop adds at most twenty items
                    // and no second wormhole potion.
                    if (item != null && item.Name != "Wormhole Potion")
                    {
                         inventory.AddItem(item);
                    }
               }

               return inventory;
          }
     }
}
