/*
 * Shows an overlay listing the items that can be picked up from one tile: items lying on it or, if
 * there are none, the contents of a chest there. The constructor marks the player busy, chooses
 * the source and subscribes to keyboard and gamepad events. Navigation keeps selectedIndex_ within
 * 0..maxIndex_, and picking moves the selected item into the inventory. When the list empties or
 * the player cancels, Quit clears the busy flag, unsubscribes the handlers and removes the
 * component; emptying a chest's list also calls Empty on the chest. Draw stacks the item names at
 * the tile's screen position and highlights the selected one.
 */
using Battlepaths.Items;
using Battlepaths.Objects;
using Battlepaths.Sound;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Battlepaths.Screens.Drawers
{
    public class PickupDrawer : Component
    {
        private Texture2D backgroundPanel;
        private Texture2D selectionPanel;
        private SpriteFont font;
        private List<Item> itemList_;
        private Tile destinationTile_;
        /// <summary>
        /// Holds either the tile or the chest. After the last item is taken, it decides whether
        /// Chest.Empty must be called.
        /// </summary>
        private object source_;
        private int selectedIndex_;
        /// <summary>
        /// Kept equal to itemList_.Count - 1. It is decremented on every successful pickup.
        /// </summary>
        private int maxIndex_;
        /// <summary>
        /// Once true, later hold events are measured against startHoldKeyTime_ to space out
        /// repeated moves.
        /// </summary>
        private bool keyHoldClocking_;
        private TimeSpan startHoldKeyTime_;

        private void DrawPickingSelection()
        {
            var tilePos = destinationTile_.GetTilePositionOnRenderTarget();
            // Converts the tile's position on the render target into pixels by multiplying it by
            // the tile size.
            DrawItemAnnotationList(new IntTupel(tilePos.X * Constants.TileSize, tilePos.Y * Constants.TileSize), itemList_);
        }

        private void DrawItemAnnotationList(IntTupel screenPosition, List<Item> items)
        {
            var margin = new Vector2(2, 0);
            var screen = new Vector2(screenPosition.X, screenPosition.Y);
            Texture2D border = null;
            SpriteBatch.Begin();

            for (int i = 0; i < items.Count; i++)
            {
                var item = items[i];
                var size = font.MeasureString(item.Name);

                // Each row moves down by the text height and 12 pixels to the right, so the list
                // steps diagonally.
                var newLine = new Vector2(12, (int)size.Y);
                var r = new Rectangle(0, 0, (int)size.X + 4, (int)size.Y);
                
                // The highlight appears only while the player is busy with this overlay.
                if (i == selectedIndex_ && PlayerState.PlayerBusy)
                {
                    // draw dark panel
                    SpriteBatch.Draw(selectionPanel, screen, r, Color.White);
                    // draw thin gold border; it is made for this frame and disposed once drawn
                    border = BpGraphics.CreateBorderTexture(Parent.Engine.GraphicsDevice, r.Width, r.Height, Color.Gold);
                    // Only the selected row creates a border, so each frame creates at most one
                    // border texture.
                    SpriteBatch.Draw(border, screen, r, Color.White);
                }
                else
                {
                    SpriteBatch.Draw(backgroundPanel, screen, r, Color.White);
                }


                SpriteBatch.DrawString(font, item.Name, screen + margin, item.GetColor());
                screen += newLine;
            }

            SpriteBatch.End();
            // The border is disposed only after End because SpriteBatch in its default mode draws
            // queued sprites at End, and the texture must still exist then.
            if (border != null)
                border.Dispose();
        }

        protected override void Load()
        {
            font = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontSmall");
            backgroundPanel = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2);
            selectionPanel = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2, new Color(0.2f, 0.2f, 0.2f, 0.8f));
        }
        
        public override void OnParentPush()
        {
            base.OnParentPush();
            // Drop annotations are switched off while this overlay is pushed.
            GameState.AnnotateDrops = false;
        }
        
        private void PickUpSelectedItem()
        {
            // the player picked up an item
            Tutor.PlayerPickedUpItem();

            var item = itemList_[selectedIndex_];
			// If the inventory cannot hold the item, it stays in the list and the player sees a
			// message.
			if (PlayerState.Player.Inventory.CanCollect(item))
            {
                PlayerState.Player.AddToInventory(item);
                itemList_.Remove(item);
                // Keeps maxIndex_ in step with the shorter list, and the clamp moves the selection
                // up when the last row was taken. For example, with 3 items and index 2 picked,
                // maxIndex_ becomes 1 and the selection becomes 1.
                maxIndex_--;
                selectedIndex_ = Math.Min(maxIndex_, selectedIndex_);
                
                if (itemList_.Count == 0)
                {
                    PlayerState.PlayerBusy = false;

                    // A chest is told it is empty only when its whole list has been taken. A tile
                    // needs no such call.
                    if (source_ is Chest)
                    {
                        var chest = (Chest) source_;
                        chest.Empty();
                    }

                    Quit();
                }

            }
            else
            {
                GameState.QueueGameMessage("There is no room left in your inventory");                
            }

        }

        /// <summary>
        /// Removes the three handlers added in the constructor. Without this, input events would
        /// keep reaching the component after it is removed.
        /// </summary>
        private void Quit()
        {
            PlayerState.PlayerBusy = false;
            selectedIndex_ = 0;            
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;            
            Parent.RemoveComponent(this);
        }

        public PickupDrawer(Tile tile)
        {
            // The player is marked busy before the source is chosen. This also enables the row
            // highlight in DrawItemAnnotationList.
            PlayerState.PlayerBusy = true;
            destinationTile_ = tile;            
            source_ = null;

            var itemsOnTile = destinationTile_.Playfield.ItemManager.GetItems(tile.Position);
            if (itemsOnTile.Count > 0)
            {
                itemList_ = itemsOnTile;
                source_ = destinationTile_;
            } 
            else
            {
                var objOnTile = destinationTile_.Playfield.ObjectManager.GetObjectOnPosition(destinationTile_.Position);
                // Reaching this branch requires the object at the position to be a Chest; the cast
                // throws otherwise.
                var chest = (Chest) objOnTile;
                if (chest.Items != null && chest.Items.Count > 0)
                {
                    itemList_ = chest.Items;
                    source_ = chest;
                }
            }

            maxIndex_ = itemList_.Count() - 1;

            if (itemList_.Count == 0)
            {
                throw new Exception("Keine Items...");
            }

            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
        }

        public override void Draw()
        {
            DrawPickingSelection();
        }

        enum Direction
        {
            Up,
            Down
        }

        /// <summary>
        /// Moves one row at a time and stops at the ends of the list without wrapping.
        /// </summary>
        private void Navigate(Direction direction)
        {
            if(direction == Direction.Up)
            {
                if (selectedIndex_ > 0)
                {
                    selectedIndex_--;                                        
                }
            }
            else if(direction == Direction.Down)
            {
                if (selectedIndex_ < maxIndex_)
                {
                    selectedIndex_++;
                }
            }
        }

        /// <summary>
        /// The first hold event only starts the clock. After that, each hold event moves the
        /// selection once for every KeyRepeatInterval milliseconds that has passed, and then
        /// restarts the clock.
        /// </summary>
        private void CheckCommandTiming(Direction direction)
        {
            if (keyHoldClocking_)
            {
                if ((Parent.Engine.GameTime.TotalGameTime - startHoldKeyTime_).TotalMilliseconds > Constants.KeyRepeatInterval)
                {
                    Navigate(direction);
                    startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
                }
            }
            else
            {
                startHoldKeyTime_ = Parent.Engine.GameTime.TotalGameTime;
                keyHoldClocking_ = true;
            }
        }

        public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // The D-pad or the left stick pushed past the threshold both count as a direction,
            // with positive stick Y meaning up.
            if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Up);
            }
            else if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Down);
            }
        }

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // B cancels the overlay and A picks up the selected item. B is checked first.
            if (e.State.IsButtonDown(Buttons.B))
            {
                Quit();
            }
            else if (e.State.IsButtonDown(Buttons.A))
            {
                PickUpSelectedItem();
            }
        }

        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
            // Arrow keys or W/S move one row per press. Each branch returns, so an event triggers
            // at most one action.
            if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
            {
                Navigate(Direction.Up);
                return;
            }

            if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
            {
                Navigate(Direction.Down);
                return;
            }

            if (e.State.IsKeyDown(Keys.Escape))
            {
                Quit();
                return;
            }

            if (e.State.IsKeyDown(Keys.Enter))
            {
                PickUpSelectedItem();                
            }
        }
    }
}
