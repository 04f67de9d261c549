using System;
using BpEngine;
using Battlepaths.Items;
using Battlepaths.Creatures;
using Battlepaths.Screens.Drawers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Battlepaths.Screens
{
    /// <summary>
    /// The player's inventory: the bag with the equipment slots and the character sheet, with
    /// details of the highlighted item. Tab or the right shoulder button switches to the quest
    /// log, the weapon skills and the special info, and from there back to the bag.
    /// </summary>
    public class InventoryScreen : GameScreen
    {
        /// <summary>
        /// The player's 27 bag slots are laid out 3 rows by 9 columns below the equipment slots.
        /// </summary>
        private const int BagRows = 3;
        private const int BagColumns = 9;

        private const int InventoryView = 0;
        private const int QuestLogView = 1;
        private const int ViewCount = 4;

        private Player player_;
        private InventoryDrawer inventoryDrawer_;
        private ItemDetailsDrawer itemDetailsDrawer_;
        private ItemDetailsDrawer compareItemDetailsDrawer_;
        private bool showDetails_ = true;
        private bool canSell_;

        private int view_;
        /// <summary>
        /// The drawer of the view shown instead of the bag; null while the bag is shown.
        /// </summary>
        private Component viewDrawer_;

        public InventoryScreen(Player p)
        {
            player_ = p;

            inventoryDrawer_ = new InventoryDrawer(p, BagRows, BagColumns, new Vector2(113f, 345f));

            // The sell price is shown only for bag items next to a shop, see SetupItemDetailDrawers.
            itemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.ShowSellPrice, false, p);
            itemDetailsDrawer_.DrawOrder = 100;
            compareItemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.None, true, p);
            compareItemDetailsDrawer_.DrawOrder = 100;
        }

        /// <summary>
        /// Every opening starts on the bag. The inventory drawer finds out itself whether a shop or
        /// a stash is near; a stash next to a shop wins, as there.
        /// </summary>
        public override void OnPush()
        {
            PlayerState.PlayerInInventory = true;
            Tutor.PlayerOpenedInventory();

            Objects.StashType stashType;
            canSell_ = PlayerState.PlayerNearShop() && !PlayerState.PlayerNearStash(out stashType);

            view_ = InventoryView;
            SetupView();

            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;

            base.OnPush();
        }

        /// <summary>
        /// Closing removes the drawers, so they let go of the input devices, the bag is sorted and
        /// what was stashed is saved (InventoryDrawer.OnRemove).
        /// </summary>
        public override void Exit()
        {
            CleanUp();

            PlayerState.PlayerInInventory = false;
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;

            base.Exit();
        }

        /// <summary>
        /// Takes every view off the screen. Game1 calls this before Exit when the player dies with
        /// the inventory open.
        /// </summary>
        public void CleanUp()
        {
            RemoveAllComponents();
            viewDrawer_ = null;
        }

        public override void Update()
        {
            base.Update();

            if (view_ != InventoryView)
            {
                return;
            }

            Item selectedItem = inventoryDrawer_.GetHighlightedItem(false);
            Item compareItem = null;

            // An equipable item is compared with the one worn in its slot; for a worn item that is
            // the item itself, which gives a single panel.
            if (selectedItem is EquipableItem)
            {
                compareItem = player_.GetEquippedItem((selectedItem as EquipableItem).Slot);
            }

            bool hidePrice = !canSell_ || inventoryDrawer_.SelectedEquipSlot != EquipableItemSlot.Unassigned;

            if (selectedItem != null && showDetails_ &&
                (selectedItem != itemDetailsDrawer_.Item || hidePrice != itemDetailsDrawer_.HidePrice))
            {
                if (itemDetailsDrawer_.Parent == null)
                    AddComponent(itemDetailsDrawer_);
                if (compareItemDetailsDrawer_.Parent == null)
                    AddComponent(compareItemDetailsDrawer_);

                itemDetailsDrawer_.HidePrice = hidePrice;
                SetupItemDetailDrawers(selectedItem, compareItem);
            }

            // With nothing highlighted the item is cleared, so the next highlight counts as a
            // change.
            if (selectedItem == null && itemDetailsDrawer_.Parent != null)
            {
                itemDetailsDrawer_.SetItem(null);
                RemoveComponent(itemDetailsDrawer_);
                RemoveComponent(compareItemDetailsDrawer_);
            }
        }

        /// <summary>
        /// Shows the drawers of the current view.
        /// </summary>
        private void SetupView()
        {
            if (view_ == InventoryView)
            {
                AddComponent(inventoryDrawer_);
                if (showDetails_)
                {
                    AddComponent(itemDetailsDrawer_);
                    AddComponent(compareItemDetailsDrawer_);
                }
                return;
            }

            // The views are made anew each time, so they show the current quests, skills and
            // weapon levels.
            if (view_ == QuestLogView)
            {
                viewDrawer_ = new QuestLogDrawer(player_.QuestManager, PlayfieldManager.ActiveRealm.Id);
                Tutor.PlayerViewedQuestLog();
            }
            else if (view_ == QuestLogView + 1)
            {
                viewDrawer_ = new WeaponSpecializationDrawer(player_.WeaponSpecializer);
            }
            else
            {
                viewDrawer_ = new SkillInfoDrawer(player_);
            }
            AddComponent(viewDrawer_);
        }

        /// <summary>
        /// Bag, quest log, weapon skills, special info, and round again. While a stone waits to be
        /// combined the bag stays, because leaving it would lose the stone.
        /// </summary>
        private void SwitchView()
        {
            if (view_ == InventoryView && inventoryDrawer_.Mode == InventoryDrawerBase.InventoryMode.Combining)
            {
                return;
            }

            CleanUp();
            view_ = (view_ + 1) % ViewCount;
            SetupView();
        }

        /// <summary>
        /// Places the panel under the highlighted slot and keeps it, or the pair of panels, inside
        /// the 1040 by 720 view, as the stash does.
        /// </summary>
        private void SetupItemDetailDrawers(Item selectedItem, Item compareItem)
        {
            Vector2 selectedSlot = inventoryDrawer_.GetSelectedSlotBottomLeft();

            int w, h;
            itemDetailsDrawer_.SetItem(selectedItem, out w, out h, true);

            if (compareItem == null || selectedItem == compareItem)
            {
                if (selectedSlot.Y + h > Constants.ViewportHeight)
                    selectedSlot.Y = Constants.ViewportHeight - h;
                if (selectedSlot.X + w > Constants.ViewportWidth)
                    selectedSlot.X = selectedSlot.X - (w - Constants.InventorySlotSize);

                compareItemDetailsDrawer_.SetItem(null);

                itemDetailsDrawer_.TopLeft = selectedSlot;
            }
            else
            {
                int w2, h2;
                compareItemDetailsDrawer_.SetItem(compareItem, out w2, out h2);

                int totalWidth = w + 5 + w2;
                int totalHeight = Math.Max(h, h2);
                if (selectedSlot.Y + totalHeight > Constants.ViewportHeight)
                    selectedSlot.Y = Constants.ViewportHeight - totalHeight;
                if (selectedSlot.X + totalWidth > Constants.ViewportWidth)
                    selectedSlot.X = Constants.ViewportWidth - totalWidth;

                compareItemDetailsDrawer_.TopLeft = new Vector2(selectedSlot.X + w + 5, selectedSlot.Y);
                itemDetailsDrawer_.TopLeft = selectedSlot;
            }
        }

        private void ToggleItemDetails()
        {
            if (showDetails_)
            {
                RemoveComponent(itemDetailsDrawer_);
                RemoveComponent(compareItemDetailsDrawer_);
                showDetails_ = false;
            }
            else
            {
                AddComponent(itemDetailsDrawer_);
                AddComponent(compareItemDetailsDrawer_);
                showDetails_ = true;
            }
        }

        #region Input

        /// <summary>
        /// On the bag the inventory drawer closes the screen (Esc, I); on the other views this
        /// screen does, with the same keys.
        /// </summary>
        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
            if (GameState.Keyboard.WasKeyPressed(Keys.Tab))
            {
                SwitchView();
                return;
            }

            if (view_ == InventoryView)
            {
                if (GameState.Keyboard.WasKeyPressed(Keys.LeftAlt))
                {
                    ToggleItemDetails();
                }
            }
            else if (e.State.IsKeyDown(Keys.Escape) || e.State.IsKeyDown(Keys.I))
            {
                Exit();
            }
        }

        /// <summary>
        /// On the bag the inventory drawer closes the screen (B, Back); on the other views this
        /// screen does, with the same buttons.
        /// </summary>
        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            if (GameState.Gamepad.WasButtonPressed(Buttons.RightShoulder))
            {
                SwitchView();
                return;
            }

            if (view_ == InventoryView)
            {
                if (GameState.Gamepad.WasButtonPressed(Buttons.LeftShoulder))
                {
                    ToggleItemDetails();
                }
            }
            else if (e.State.IsButtonDown(Buttons.B) || e.State.IsButtonDown(Buttons.Back))
            {
                Exit();
            }
        }

        #endregion
    }
}
