/*
 * Runs a shop screen that hosts a ShopDrawer for browsing stock and two item-detail popups: one
 * for the highlighted item and one for the equipped item in the same slot. Each Update reads the
 * highlighted item, attaches the popups when needed and places them beside the selected slot,
 * shifted to stay within the field. OnPush and Exit set and clear the shop flags and the keyboard
 * and gamepad subscriptions, and input can hide or show the popups.
 */
using System;
using BpEngine;
using Battlepaths.Screens.Drawers;
using Battlepaths.Items;
using Battlepaths.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Battlepaths.Screens
{
	public class ShopScreen : GameScreen
	{
		public enum ShopType
		{
			Alchemist,
			Smith
		}

		private ShopDrawer shopDrawer_;
		private ItemDetailsDrawer compareItemDetailsDrawer_;
		private ItemDetailsDrawer itemDetailsDrawer_;
		private bool showDetails_ = true;
		

		private Player player_;
		private Inventory inventory_;


		private string shopName_;
		private ShopType shopType_;

		// Constructor
		public ShopScreen (Player p, Inventory i, string name, ShopType type)
		{
			player_ = p;
			inventory_ = i;
			shopName_ = name;
			shopType_ = type;
		}
		
		protected override void Load()
		{
			base.Load();
			
			// Create the shopDrawer
			if (shopType_ == ShopType.Alchemist)
			{
				// The Alchemist and Smith drawers differ only in the third argument, 2 against 3,
				// and both are placed at the same screen position.
				shopDrawer_ = new ShopDrawer(player_, inventory_, 2, 5, new Vector2(293, 232), shopName_);
			}
			else if (shopType_ == ShopType.Smith)
			{
				shopDrawer_ = new ShopDrawer(player_, inventory_, 3, 5, new Vector2(293, 232), shopName_);
			}

			// Create the ItemDetailsDrawer
			itemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.ShowBuyPrice, false, player_);
			// Both popups use DrawOrder 100; the compare drawer is built with PriceDisplay.None,
			// so it shows no price.
			itemDetailsDrawer_.DrawOrder = 100;

			// Only the shop drawer is added here; the detail drawers are attached by SetupView on
			// push or on demand in Update.
			this.AddComponent(shopDrawer_);
			
			compareItemDetailsDrawer_ = new ItemDetailsDrawer(PriceDisplay.None, true, player_);
			compareItemDetailsDrawer_.DrawOrder = 100;
		}

		private void SetupView()
		{
			if (showDetails_)
			{
				this.AddComponent(itemDetailsDrawer_);
				this.AddComponent(compareItemDetailsDrawer_);
			}
		}

		public override void Update()
		{
			base.Update();
			// With nothing highlighted this is null, which leads to the popups being detached
			// further down.
			Item highlightedItem = shopDrawer_.GetHighlightedItem(false);
			Item compareItem = null;

			// Compare with currently equpped item
			if (highlightedItem is EquipableItem)
			{
				// The compare item is whatever the player has equipped in the same slot as the
				// highlighted item.
				compareItem = player_.GetEquippedItem((highlightedItem as EquipableItem).Slot);
			}

			// The popups are laid out again only when the highlight changes, judged against the
			// item the details drawer currently shows.
			if (highlightedItem != null && highlightedItem != itemDetailsDrawer_.Item && showDetails_)
			{

				// Add details drawers to View if not already done
				if (itemDetailsDrawer_.Parent == null)
				{
					// A null Parent means the drawer was removed earlier, for example when nothing
					// was highlighted, so it is re-added before use.
					this.AddComponent(itemDetailsDrawer_);
				}
				if (compareItemDetailsDrawer_.Parent == null)
				{
					this.AddComponent(compareItemDetailsDrawer_);
				}

				SetupItemDetailDrawers(highlightedItem, compareItem);

			}
			
			// If an button in the shopDrawer has no item associated to it, the setup of the ItemDetailDrawer must be removed.
			if (highlightedItem == null && itemDetailsDrawer_.Parent != null)
			{
				// Clearing the item makes the next highlight differ from itemDetailsDrawer_.Item,
				// which triggers a fresh layout.
				itemDetailsDrawer_.SetItem(null);
				this.RemoveComponent(itemDetailsDrawer_);
				this.RemoveComponent(compareItemDetailsDrawer_);
			}
		}
		
		public override void OnPush()
		{
			PlayerState.PlayerInShop = true;
			// These flags stay set while the shop is open and are cleared again in Exit.
			GameState.YSwitchToInventory = true;

			SetupView();

			GameState.Keyboard.KeyPressed += KeyPressDetected;
			GameState.Gamepad.ButtonPressed += ButtonPressDetected;

			base.OnPush();
		}

		public override void Exit()
		{
			// Removes every component, the shop drawer included, then clears the shop flags and
			// detaches the input handlers that OnPush registered.
			this.RemoveAllComponents();
			Tutor.PlayerLeftShop();
			base.Exit();
			PlayerState.PlayerInShop = false;
			GameState.YSwitchToInventory = false;
			GameState.Keyboard.KeyPressed -= KeyPressDetected;
			GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
		}

		private void SetupItemDetailDrawers(Item selectedItem, Item compareItem)
		{
			// The popups anchor at the selected slot's bottom-left corner and are shifted so they
			// fit within FieldWidth by FieldHeight.
			Vector2 selectedItemSlotBottomLeftPosition = shopDrawer_.GetSelectedSlotBottomLeft();

			// Selected Item Drawer. Ensure that the item details box is on the screen
			int newItemBoxWidth, newItemBoxHeight;
			itemDetailsDrawer_.SetItem(selectedItem, out newItemBoxWidth, out newItemBoxHeight);
			if (compareItem == null ||
			    selectedItem == compareItem)
			{		
				// A box that would run off the bottom is pulled up to touch the bottom edge; with
				// a field height of 720, anchor Y 600 and box height 200, Y becomes 520.
				if (selectedItemSlotBottomLeftPosition.Y + newItemBoxHeight > GameState.FieldHeight)
				{
					selectedItemSlotBottomLeftPosition.Y = GameState.FieldHeight - newItemBoxHeight;
				}
				if (selectedItemSlotBottomLeftPosition.X + newItemBoxWidth > GameState.FieldWidth)
				{
					// A box that would run off the right edge is flipped to extend leftwards, with
					// its right edge aligned to the slot's right edge: X - (width -
					// InventorySlotSize).
					selectedItemSlotBottomLeftPosition.X = selectedItemSlotBottomLeftPosition.X - (newItemBoxWidth - Constants.InventorySlotSize);
				}
				// Clears the compare drawer so no stale comparison shows when nothing is equipped
				// in that slot or the selected item is the equipped one.
				compareItemDetailsDrawer_.SetItem(null);
				itemDetailsDrawer_.TopLeft = selectedItemSlotBottomLeftPosition;
				
			}
			else
			{
				// Compared Item Drawer
				int currentItemBoxWidth, currentItemBoxHeight;
				compareItemDetailsDrawer_.SetItem(compareItem, out currentItemBoxWidth, out currentItemBoxHeight);
				// The two boxes sit side by side with a 5-unit gap, so the fit checks use their
				// combined width and the taller height; widths 200 and 180 need 385 units.
				int totalItemBoxWidth = newItemBoxWidth + 5 + currentItemBoxWidth;
				int maxItemBoxHeight = Math.Max(newItemBoxHeight, currentItemBoxHeight);
			
				if (selectedItemSlotBottomLeftPosition.Y + maxItemBoxHeight > GameState.FieldHeight)
				{
					selectedItemSlotBottomLeftPosition.Y = GameState.FieldHeight - maxItemBoxHeight;
				}
				if (selectedItemSlotBottomLeftPosition.X + totalItemBoxWidth > GameState.FieldWidth)
				{
					// In this case the pair is pushed left to end exactly at the right field edge
					// instead of being flipped.
					selectedItemSlotBottomLeftPosition.X = GameState.FieldWidth - totalItemBoxWidth;
				}

				Vector2 comparedItemSlotBottomLeftCorner = selectedItemSlotBottomLeftPosition;
				// The compare box starts right after the selected box plus the 5-unit gap, on the
				// same top line.
				comparedItemSlotBottomLeftCorner.X = selectedItemSlotBottomLeftPosition.X + newItemBoxWidth + 5;
				comparedItemSlotBottomLeftCorner.Y = selectedItemSlotBottomLeftPosition.Y;
	
				compareItemDetailsDrawer_.TopLeft = comparedItemSlotBottomLeftCorner;
				itemDetailsDrawer_.TopLeft = selectedItemSlotBottomLeftPosition;
			}
		}

		private void ToggleItemDetails()
		{
			// Hides or shows both popups by removing or adding them; Update also checks
			// showDetails_, so hidden popups are not re-added.
			if (showDetails_)
			{
				this.RemoveComponent(itemDetailsDrawer_);
				this.RemoveComponent(compareItemDetailsDrawer_);			
				showDetails_ = false;
			}
			else
			{
				this.AddComponent(itemDetailsDrawer_);
				this.AddComponent(compareItemDetailsDrawer_);
				showDetails_ = true;
			}
		}

		#region Input

		public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			// Cancel
			if (e.State.IsButtonDown(Buttons.B))
			{
				// B, Back and Y all close the shop and Left Shoulder toggles the details; each
				// branch returns, so one press triggers at most one action.
				Exit();
				return;
			}

			// Toggle item details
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

		public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			// Cancel
			if (e.State.IsKeyDown(Keys.Escape))
			{
				Exit();
				return;
			}
			
			// Toggle item details
			if (e.State.IsKeyDown(Keys.LeftAlt))
			{
				ToggleItemDetails();
				return;
			}

			// Cancel / close (I, Y)
			if (e.State.IsKeyDown(Keys.I))
			{
				Exit();
				return;
			}

			if (e.State.IsKeyDown(Keys.Y))
			{
				Exit();
				return;
			}
		}


#endregion
	}
}
