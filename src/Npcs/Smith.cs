using System.Collections.Generic;
using System.Linq;
using Battlepaths.Items;
using Battlepaths.Screens;

namespace Battlepaths.Npcs
{
    /// <summary>
    /// Shop NPC, the armourer, who sells weapons, armour and amulets. The stock is rebuilt only
    /// when the player's level differs from the level it was last built for.
    /// </summary>
    class Smith : NpcBase
    {
        private int lastCharacterLevel_;

        private Inventory shopItems_;

        public Smith(Playfield playfield, IntTupel position, int spriteId, int flag)
            : base(playfield, position, spriteId)
        {
        }

        public override void Interact(Creatures.Player p)
        {
            Tutor.PlayerVisitedShop();

            // lastCharacterLevel_ starts at 0, so the first visit always builds a stock.
            if (lastCharacterLevel_ != p.Attributes.Level)
            {
                shopItems_ = GenerateShopItems(p.Attributes.Level, p.Attributes.Stats.MF);
                lastCharacterLevel_ = p.Attributes.Level;
            }

            ShopScreen shop = new ShopScreen(p, shopItems_, "Smith", ShopScreen.ShopType.Smith);
            GameState.GameEngine.PushGameScreen(shop);
        }

        /// <summary>
        /// Rolls SmithItemCount goods of the player's level from the smith's drop stats. Every
        /// roll is an item, normal or magic, so the shop's 3 by 5 grid is filled.
        /// </summary>
        private Inventory GenerateShopItems(int characterLevel, int magicFind)
        {
            Inventory inventory = new Inventory(Constants.SmithItemCount);

            List<DropType> types;
            List<ItemQuality> qualities;

            Constants.SmithDropStats.CreateDropTypes(magicFind, out types, out qualities);

            for (int i = 0; i < types.Count(); i++)
            {
                if (types[i] == DropType.NormalItem)
                {
                    inventory.AddItem(ItemGenerator.GenerateRandomEquipableItem(characterLevel, true, qualities[i]));
                }
                else if (types[i] == DropType.MagicItem)
                {
                    // The magic find value is passed as a fraction, as for chests.
                    inventory.AddItem(ItemGenerator.GenerateRandomMagicItem(characterLevel, magicFind / 100f, true, qualities[i], characterLevel));
                }
            }

            return inventory;
        }
    }
}
