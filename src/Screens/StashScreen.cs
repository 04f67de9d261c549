/*
 * Screen that shows a 5 by 9 stash grid and, for the highlighted item, a details panel plus a
 * second panel for the item equipped in the same slot. Load builds the drawers, OnPush sets the
 * in-stash flags and subscribes to keyboard and gamepad presses, and Exit saves the character and
 * the stash matching the screen's StashType before unsubscribing. Update reads the highlighted
 * item each frame and positions both panels so they stay inside the viewport; showDetails_ lets
 * the player hide them.
 */
using System;
using BpEngine;
using Battlepaths.Items;
using Battlepaths.Screens.Drawers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Battlepaths.Objects;
using Battlepaths.Creatures;

namespace Battlepaths.Screens
{
    public class StashScreen : GameScreen
    {
        private StashDrawer stashDrawer_;
        private ItemDetailsDrawer compareItemDetailsDrawer_;
        private ItemDetailsDrawer itemDetailsDrawer_;
        private Player player_;
        private Inventory inventory_;
        /// <summary>
        /// Starts true, so SetupView adds both detail drawers on push; flipped by LeftAlt or
        /// LeftShoulder.
        /// </summary>
        private bool showDetails_ = true;
        private StashType stashType_;

        public StashScreen(Player p, Inventory i, StashType type)
        {
            player_ = p;
            inventory_ = i;
            stashType_ = type;
        }

        /// <summary>
        /// Needs the drawers Load creates; with showDetails_ false nothing is added here.
        /// </summary>
        private void SetupView()
        {
            if (showDetails_)
            {
                AddComponent(itemDetailsDrawer_);
                AddComponent(compareItemDetailsDrawer_);
            }
        }

        protected override void Load()
        {
            base.Load();

            // Both stash kinds use the same 5 by 9 grid at (113,165) and differ only in the title.
            if (stashType_ == StashType.PlayerStash)
                stashDrawer_ = new StashDrawer(player_, inventory_, 5, 9, new Vector2(113f, 165f), "Your Stash");
            else
                stashDrawer_ = new StashDrawer(player_, inventory_, 5, 9, new Vector2(113f, 165f), "Shared Stash");

            itemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.None, false, player_);
            itemDetailsDrawer_.DrawOrder = 100;
            compareItemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.None, true, player_);
            compareItemDetailsDrawer_.DrawOrder = 100;

            AddComponent(stashDrawer_);
        }

        public override void OnPush()
        {
            PlayerState.PlayerInStash = true;
            GameState.YSwitchToInventory = true;
            SetupView();

            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
            base.OnPush();
        }

        public override void Exit()
        {
            // Components are removed and the stash saved before the handlers are unsubscribed;
            // without the -= lines the handlers would keep firing on presses after the screen has
            // closed.
            base.Exit();

            RemoveAllComponents();

            // save charater and stashes
            SaveGame.SaveCharacter(PlayerState.Player, GameState.GameInfo.SaveGameSlot);
            // Only the stash belonging to this screen's type is written; the character is saved in
            // every case.
            if (stashType_ == StashType.PlayerStash)
                SaveGame.SaveStash(GameState.StashContent, StashType.PlayerStash);
            else if (stashType_ == StashType.SharedStash)
                SaveGame.SaveStash(GameState.SharedStashContent, StashType.SharedStash);
            GameState.QueueGameMessage("Character Saved");

            PlayerState.PlayerInStash = false;
            GameState.YSwitchToInventory = false;
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
        }

        public override void Update()
        {
            base.Update();

            Item selectedItem = stashDrawer_.GetHighlightedItem(false); // determines what item details to show
            Item compareItem = null;

            if (selectedItem is EquipableItem)
            {
                EquipableItem eitem = selectedItem as EquipableItem;
                // Only equipable items get a comparison; for anything else compareItem stays null
                // and a single panel is shown.
                compareItem = player_.GetEquippedItem(eitem.Slot); //this can be null of course
            }

            // Panels are rebuilt only when the highlight moves to a different item, re-adding
            // drawers that were removed while nothing was highlighted.
            if (selectedItem != null && selectedItem != itemDetailsDrawer_.Item && showDetails_)
            {
                if (itemDetailsDrawer_.Parent == null)
                    AddComponent(itemDetailsDrawer_);
                if (compareItemDetailsDrawer_.Parent == null)
                    AddComponent(compareItemDetailsDrawer_);
                SetupItemDetailDrawers(selectedItem, compareItem);
            }

            // Clearing the item before removal makes a later return to the same item count as a
            // change, so the panels are rebuilt.
            if (selectedItem == null && itemDetailsDrawer_.Parent != null)
            {
                itemDetailsDrawer_.SetItem(null);
                RemoveComponent(itemDetailsDrawer_);
                RemoveComponent(compareItemDetailsDrawer_);
            }
        }

        private void SetupItemDetailDrawers(Item selectedItem, Item compareItem)
        {
            stashDrawer_.GetSelectedSlotBottomLeft();
            // The panel starts at the bottom-left corner of the highlighted slot and is then kept
            // within the 1040 by 720 viewport.
            Vector2 selectedSlot = stashDrawer_.GetSelectedSlotBottomLeft();

            int w, h;
            itemDetailsDrawer_.SetItem(selectedItem, out w, out h);

            //handle no comparison item or being pointed to same as currently equipped
            if (compareItem == null || selectedItem == compareItem)
            {
                // Single panel: moved up to end at the viewport bottom, and if it overruns the
                // right edge it shifts left by its width less one 90-pixel slot; e.g. w 300 at X
                // 900 moves to X 690.
                if (selectedSlot.Y + h > Constants.ViewportHeight)
                selectedSlot.Y = Constants.ViewportHeight - h;
                if (selectedSlot.X + w > Constants.ViewportWidth)
                    selectedSlot.X = selectedSlot.X - (w - Constants.InventorySlotSize);

                // Clears the comparison panel so it shows nothing when there is no distinct
                // equipped item.
                compareItemDetailsDrawer_.SetItem( null);

                itemDetailsDrawer_.TopLeft = selectedSlot;
            }
            else //handle normal case
            {
                //now the compare item
                int w2, h2;
                compareItemDetailsDrawer_.SetItem(compareItem, out w2, out h2);

                //the width of both includes a space in between them
                int totalWidth = w + 5 + w2;

                // Two panels side by side with a 5-pixel gap: e.g. w 300 and w2 280 give 585, so a
                // start X of 600 is clamped to 1040 - 585 = 455.
                int totalHeight = Math.Max(h, h2);
                if (selectedSlot.Y + totalHeight > Constants.ViewportHeight)
                    selectedSlot.Y = Constants.ViewportHeight - totalHeight;
                if (selectedSlot.X + totalWidth > Constants.ViewportWidth)
                    selectedSlot.X = Constants.ViewportWidth - totalWidth;

                //secondItemTopLeft defines location of current item
                Vector2 secondItemTopLeft = selectedSlot;
                // The equipped item's panel sits to the right of the highlighted item's panel,
                // with the same top.
                secondItemTopLeft.X = selectedSlot.X + w + 5; //slight offset from the new item we checking out
                secondItemTopLeft.Y = selectedSlot.Y;

                compareItemDetailsDrawer_.TopLeft = secondItemTopLeft;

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

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Microsoft.Xna.Framework.Input.Buttons, GamePadState> e)
        {

            // B, Back and Y all close the screen and LeftShoulder toggles details; checks run in
            // order and stop at the first match.
            if (e.State.IsButtonDown(Buttons.B))
            {
                Exit();
                return;
            }

            if (e.State.IsButtonDown(Buttons.LeftShoulder))
            {
                ToggleItemDetails();
                return;
            }

            if (e.State.IsButtonDown(Buttons.Back))
            {
                Exit();
                return;
            }

            if (e.State.IsButtonDown(Buttons.Y))
            {
                Exit();
                return;
            }
        }

        public void KeyPressDetected(object sender, InputDeviceEventArgs<Microsoft.Xna.Framework.Input.Keys, KeyboardState> e)
        {
            if (e.State.IsKeyDown(Keys.Escape))
            {
                Exit();
                return;
            }
            if (e.State.IsKeyDown(Keys.LeftAlt))
            {
                ToggleItemDetails();
                return;
            }
            if (e.State.IsKeyDown(Keys.I))
            {
                Exit();
                return;
            }
            if (e.State.IsKeyDown(Keys.Y))
            {
                Exit();
            }
        }
    }
}
