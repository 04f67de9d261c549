/*
 * Draws an inventory as a grid of slots and lets the player move a selection over it with
 * keyboard, gamepad or mouse, and rearrange items by dragging them. The selection is kept as a
 * 1-based row and column, while the inventory is addressed by a 0-based row-major slot index
 * computed from them. Input arrives through device events subscribed in OnParentAdd and
 * unsubscribed in OnRemove, and Update tracks mouse movement and double-click expiry. A drag spans
 * several handlers: a primary press inside the grid arms it, moving with the button held starts
 * it, and release or a later press places the item through PlaceDraggedItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BpEngine;
using Battlepaths.Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Base for grid inventory screens; subclasses fill in the SelectItem, DropItem and SellItem
    /// hooks, which do nothing here.
    /// </summary>
    public abstract class InventoryDrawerBase : Component
    {
        /// <summary>
        /// Normal allows dragging, dropping and selling; Combining is entered elsewhere with
        /// combiningItem_ set, recolors the selection by combination validity, and is left through
        /// PlayerPressesBack.
        /// </summary>
        public enum InventoryMode
        {
            Normal,
            Combining
        }
        /// <summary>
        /// Screen position of the top-left slot frame; the constructor always overwrites this
        /// initial value.
        /// </summary>
        protected Vector2 firstBoxPosition_ = new Vector2(113, 165);
        /// <summary>
        /// Selection is 1-based: row 1, column 1 is slot index 0.
        /// </summary>
        protected int selectedRow_ = 1;
        protected int selectedColumn_ = 1;
        /// <summary>
        /// Pixel distance between neighbouring slots; it is used as both slot width and height in
        /// hit testing and drawing.
        /// </summary>
        protected const int XBoxSpread = 90;
        protected const int YBoxSpread = 90;

        /// <summary>
        /// The value -1 means the held item is not sitting in any slot, such as the item picked up
        /// after a swap.
        /// </summary>
        protected int draggedItemSlotId_ = -1;//stores the slot index that the dragged item was taken from.

        public InventoryMode Mode;

        /// <summary>
        /// True while an item is held, whether it was lifted from a slot or displaced by a swap.
        /// </summary>
        public bool DraggingItem { get { return (draggedItem_ != null); } }


        protected Texture2D itemsSpritesheet_;
        protected Texture2D selectedSlotGraphic_;
        private Texture2D slotGraphic_;
        private SpriteFont stackFont_;

        /// <summary>
        /// Number of primary clicks counted toward a double click; reset to 0 once DoubleClickTime
        /// has passed since doubleClickStart_.
        /// </summary>
        private int clickCount_;
        /// <summary>
        /// Game time in milliseconds of the first click of a possible double click.
        /// </summary>
        private double doubleClickStart_;

        protected enum Direction
        {
            Up,
            Down,
            Left,
            Right
        }

        protected int maxColumns_;
        protected int maxRows_;

        private bool allowRearranging_;
        /// <summary>
        /// Set by a primary press inside the grid with nothing held and cleared on release, so
        /// dragging can only begin from a press that started on a slot.
        /// </summary>
        private bool canBeginItemDragging_;
        protected Item draggedItem_;
        /// <summary>
        /// True when the last placement swapped out another item; the release handler then leaves
        /// that item held instead of placing it at once.
        /// </summary>
        protected bool switchedDraggedItem_;

        protected Inventory inventory_;
        protected Item combiningItem_;

        /// <summary>
        /// Gamepad key-repeat state used by CheckCommandTiming.
        /// </summary>
        private bool keyHoldClocking_;
        private TimeSpan startHoldKeyTime_;

        /// <summary>
        /// A null inventory is replaced by an empty one with rows * columns slots, so the grid and
        /// inventory sizes match in that case.
        /// </summary>
        public InventoryDrawerBase(Inventory i, int rows, int columns, Vector2 firstBoxPosition, bool allowRearranging)
        {
            maxRows_ = rows;
            maxColumns_ = columns;
            this.firstBoxPosition_ = firstBoxPosition;
            allowRearranging_ = allowRearranging;

            inventory_ = i;
            if (inventory_ == null)
                inventory_ = new Inventory(rows * columns);
        }

        /// <summary>
        /// Only marks the highlighted item as held; the item stays in its slot until
        /// PlaceDraggedItem moves it. Returns true even when the slot is empty, in which case
        /// nothing is held.
        /// </summary>
        protected virtual bool BeginItemDragging()
        {
            //Attempts to begin dragging an item. Returns true if an item was selected for dragging.
            if (!allowRearranging_)
                return false;

            if (GetHighlightedSlotIndex() != -1 && canBeginItemDragging_)
            {
                draggedItem_ = GetHighlightedItem(false);
                if (draggedItem_ != null)
                {
                    draggedItemSlotId_ = GetHighlightedSlotIndex();
                }
                else
                {
                    draggedItemSlotId_ = -1;
                }

                return true;
            }
            return false;
        }

        protected virtual void DrawFloatingItem()
        {
            // The raw mouse position is unprojected into the same coordinate space the grid is
            // laid out in.
            Vector2 mouseUnprojected = Resolution.Unproject(new Vector2(Mouse.GetState().X, Mouse.GetState().Y));
            // The sprite is shifted 40 units up and left, so the cursor sits 40 units inside its
            // top-left corner.
            Vector2 drawPosition = new Vector2(mouseUnprojected.X - 40, mouseUnprojected.Y - 40);

            Rectangle spriteSheetPosition = new Rectangle();

            spriteSheetPosition = draggedItem_.GetSpriteSheetPosition();

            SpriteBatch.Draw(itemsSpritesheet_, drawPosition, spriteSheetPosition, Color.White);
        }

        /// <summary>
        /// Items are drawn 5 units inside their slot frames. Slot i sits at row i / maxColumns_ and
        /// column i % maxColumns_, both 0-based.
        /// </summary>
        protected virtual void DrawInventory()
        {
            int row = 1;
            int column = 1;
            Vector2 drawPosition = new Vector2();
            Rectangle sourceRectangle = new Rectangle();
            for (int i = 0; i < inventory_.Size; i++)
            {
                //find the appropriate location.
                row = i / maxColumns_;
                // With 3 columns and the first box at (113, 165), slot 4 is row 1, column 1 and is
                // drawn at (208, 260).
                column = i % maxColumns_;
                drawPosition = new Vector2(firstBoxPosition_.X + XBoxSpread * column + 5, firstBoxPosition_.Y + YBoxSpread * row + 5);



                //Draw Item:
                Item drawItem = inventory_.GetItemByIndex(i);
                int stackQuantity = inventory_.GetSlotQuantity(i);

                if (drawItem != null)
                {
                    sourceRectangle = drawItem.GetSpriteSheetPosition();

                    // The item being dragged is still in its slot, so it is drawn dimmed there
                    // while the floating copy follows the cursor.
                    if (draggedItemSlotId_ != i)
                    {
                        SpriteBatch.Draw(itemsSpritesheet_, drawPosition, sourceRectangle, Color.White);
                    }
                    else //if this slot id is the dragged one, draw it semi-transparent.
                    {
                        SpriteBatch.Draw(itemsSpritesheet_, drawPosition, sourceRectangle, new Color(0.3f, 0.3f, 0.3f, 0.3f));
                    }

                    //Draw Stack Amount:
                    if (stackQuantity > 1)
                    {
                        string text = "x" + stackQuantity;
                        // The count is right-aligned inside an 80-unit-wide area: a 20-unit-wide
                        // "x12" at drawPosition.X 118 starts at 118 + 80 - 20 - 5 = 173.
                        int xpos = (int)stackFont_.MeasureString(text).X;
                        Vector2 displayPos = new Vector2(drawPosition.X + 80 - xpos - 5, drawPosition.Y + 60);
                        SpriteBatch.DrawString(stackFont_, text, displayPos, Color.Yellow);
                    }
                }
            }
        }

        /// <summary>
        /// Draws one frame per inventory slot at the same grid positions as DrawInventory, without
        /// the 5-unit inset.
        /// </summary>
        protected virtual void DrawInventorySlots()
        {
            int row = 1;
            int column = 1;
            Vector2 drawPosition = new Vector2();
            for (int i = 0; i < inventory_.Size; i++)
            {
                //find the appropriate location.
                row = i / maxColumns_;
                column = i % maxColumns_;
                drawPosition = new Vector2(firstBoxPosition_.X + XBoxSpread * column, firstBoxPosition_.Y + YBoxSpread * row);

                SpriteBatch.Draw(slotGraphic_, drawPosition, Color.White);
            }
        }
        /// <summary>
        /// The highlight uses the 1-based selection, so it subtracts 1 to get the 0-based grid
        /// position.
        /// </summary>
        protected virtual void DrawSelectedSlot()
        {
            Color selectedColor = Color.White;

            if (Mode == InventoryMode.Combining)
            {
                //if we are combining check if the combination would be valid, and change its colors.
                EquipableItem tempItem = GetHighlightedItem(false) as EquipableItem;
                if (ItemCombiner.IsValidCombination(combiningItem_, tempItem))
                {
                    selectedColor = Color.Lime;
                }
                else
                {
                    selectedColor = Color.Red;
                }
            }

            SpriteBatch.Draw(selectedSlotGraphic_, new Vector2(firstBoxPosition_.X + ((selectedColumn_ - 1) * XBoxSpread),
                firstBoxPosition_.Y + ((selectedRow_ - 1) * YBoxSpread)), selectedColor);
        }

        /// <summary>
        /// Hook for subclasses; called by the X key, the gamepad X button, and a secondary-button
        /// press on the grid in Normal mode.
        /// </summary>
        protected virtual void DropItem()
        {
            return;
        }
        /// <summary>
        /// The outs start as the current selection, so when the mouse is outside the grid the
        /// caller's selection is left unchanged.
        /// </summary>
        protected virtual bool GetMouseSelectedInventorySlot(out int row, out int column)
        {
            //Returns true if the mouse IS over a slot.
            //out the row and column that is being hovered (or last hovered) by the mouse.

            MouseState state = Mouse.GetState();
            Vector2 mouseUnprojected = Resolution.Unproject(new Vector2(state.X, Mouse.GetState().Y));

            column = selectedColumn_;
            row = selectedRow_;

            // The bounds are strict, so a point exactly on the grid's outer edge counts as
            // outside.
            if (mouseUnprojected.X > firstBoxPosition_.X && mouseUnprojected.X < firstBoxPosition_.X + maxColumns_ * XBoxSpread &&
                mouseUnprojected.Y > firstBoxPosition_.Y && mouseUnprojected.Y < firstBoxPosition_.Y + maxRows_ * YBoxSpread)
            {
                //the mouse is within the bounds of this component...
                int mouseXOffset = (int)mouseUnprojected.X - (int)firstBoxPosition_.X;
                int mouseYOffset = (int)mouseUnprojected.Y - (int)firstBoxPosition_.Y;

                // Example: mouse X 300 with the first box at X 113 gives an offset of 187, and 187
                // / 90 + 1 is column 3.
                int mouseColumn = mouseXOffset / XBoxSpread + 1;

                if (mouseColumn > 0)
                {
                    column = mouseColumn;
                }

                int mouseRow = mouseYOffset / YBoxSpread + 1;

                if (mouseRow > 0)
                {
                    row = mouseRow;
                }

                return true;
            }

            return false;
        }
        /// <summary>
        /// Draw uses every asset loaded here, so Load must run before the first Draw.
        /// </summary>
        protected override void Load()
        {
            base.Load();
            slotGraphic_ = Parent.Engine.Content.Load<Texture2D>("Screens/itemSlot");
            selectedSlotGraphic_ = Parent.Engine.Content.Load<Texture2D>("Screens/selectedSlot");
            itemsSpritesheet_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/items");
            stackFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/Miramonte");
        }

        /// <summary>
        /// Up and down stop at the first or last row, while left and right wrap within the same
        /// row. Example: with 4 columns, Left from column 1 goes to column 4 and returns false.
        /// </summary>
        protected virtual bool Navigate(Direction direction)
        {
            //Navigates the inventory to the next slot. Returns false if the navigation reached an edge.
            switch (direction)
            {
                case Direction.Up:

                    selectedRow_--;
                    if (selectedRow_ < 1)
                    {
                        selectedRow_ = 1;
                        return false;
                    }

                    break;
                case Direction.Down:

                    selectedRow_++;
                    if (selectedRow_ > maxRows_)
                    {
                        selectedRow_ = maxRows_;
                        return false;
                    }

                    break;
                case Direction.Left:

                    selectedColumn_--;
                    if (selectedColumn_ < 1)
                    {
                        selectedColumn_ = maxColumns_;
                        return false;
                    }

                    break;
                case Direction.Right:

                    selectedColumn_++;
                    if (selectedColumn_ > maxColumns_)
                    {
                        selectedColumn_ = 1;
                        return false;
                    }

                    break;
                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Handles three cases. Dropping on the origin slot, or on a stack of more than one
        /// different item, cancels the move. Dropping on a matching stackable item below 99 stacks
        /// it. Anything else puts the held item in the slot and picks up whatever was there.
        /// </summary>
        protected virtual void PlaceDraggedItem()
        {
            //Try to place the item in the selected location, if its empty.
            int index = GetHighlightedSlotIndex();
            Item displacedItem = GetHighlightedItem(false);

            //ensure that the dragged item and highlighted slot index are valid
            if (index == -1 || draggedItem_ == null)
                return;

            //if the highlighted item is the same as the original position, return
            if (index == draggedItemSlotId_ || inventory_.GetSlotQuantity(index) > 1 && draggedItem_.Name != displacedItem.Name)
            {
                //if draggedItemSlotID is -1 then it wasnt taken from the inventory to begin with and is another instance of an item, so dont remove it
                if (draggedItemSlotId_ != -1)
                {
                    draggedItem_ = null;
                    draggedItemSlotId_ = -1;
                }
                return;
            }

            //-------------Stacking-----------------
            //if the item is stackable, check if they are the same, and if so, stack them.
            if (displacedItem != null && displacedItem.IsStackable && displacedItem.Name == draggedItem_.Name &&
                inventory_.GetSlotQuantity(index) < 99)
            {
                //add this item here...
                inventory_.AddItemAtPosition(draggedItem_, index);
                draggedItem_ = null;
                switchedDraggedItem_ = false;
                //temp: remove instance of dragged item
                inventory_.RemoveItem(draggedItemSlotId_);
                draggedItemSlotId_ = -1;

                return;
            }


            // The target is emptied first so the held item can take its place. Example: a sword
            // dragged from slot 2 onto a potion in slot 5 ends with the sword in 5, slot 2
            // cleared, and the potion held.
            displacedItem = GetHighlightedItem(true);

            // Only these two item types are put back into the slot by this method.
            if (draggedItem_ is EquipableItem)
            {
                inventory_.AddItemAtPosition((EquipableItem)draggedItem_, index);
            }
            else if (draggedItem_ is SingleUseItem)
            {
                inventory_.AddItemAtPosition((SingleUseItem)draggedItem_, index);
            }

            if (displacedItem == null) //if the item we are switching with is empty...
            {
                switchedDraggedItem_ = false;
            }
            else
            {
                switchedDraggedItem_ = true;
            }

            // The displaced item, if any, is not in the inventory now, which is why the slot id is
            // set to -1 below.
            draggedItem_ = displacedItem;
            //temp: remove instance of dragged item.
            inventory_.RemoveItem(draggedItemSlotId_);

            draggedItemSlotId_ = -1;
        }

        protected virtual void SelectItem()
        {
            return;
        }
        protected virtual void SellItem()
        {
            return;
        }

        /// <summary>
        /// Layers are drawn in this order: frames, selection, items, and the held item last.
        /// </summary>
        public override void Draw()
        {
            //Draw the slots:
            DrawInventorySlots();

            //Draw the selected slot image...
            DrawSelectedSlot();

            //Draw the inventory:
            DrawInventory();

            if (draggedItem_ != null)
            {
                DrawFloatingItem();
            }
        }

        /// <summary>
        /// The index is computed from the selection; when the grid has more cells than the
        /// inventory has slots, cells past Size give null.
        /// </summary>
        public virtual Item GetHighlightedItem(bool remove)
        {
            //Returns the item that is beneath the cursor. Null if there's no item beneath the cursor.
            //If remove is true it also removes that item, if it exists.
            
            int slotIndex = (selectedRow_ - 1) * maxColumns_ + selectedColumn_ - 1;

            if (slotIndex < inventory_.Size)
            {
                if (!remove)
                {
                    return inventory_.GetItemByIndex(slotIndex);
                }
                else
                {
                    return inventory_.RemoveItem(slotIndex);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Example: with 3 columns, row 2 and column 3 give (2 - 1) * 3 + 3 - 1 = 5.
        /// </summary>
        public virtual int GetHighlightedSlotIndex()
        {
            //Returns the slot index of the currently highlighted item.

            return (selectedRow_ - 1) * maxColumns_ + selectedColumn_ - 1;
        }

        /// <summary>
        /// The slot height is taken from XBoxSpread, and both insets are 5. With the first box at
        /// (113, 165), row 1 and column 1 give (118, 260).
        /// </summary>
        public virtual Vector2 GetSelectedSlotBottomLeft()
        {
            //Returns the bottom-left position of the currently selected slot.

            return new Vector2(firstBoxPosition_.X + XBoxSpread * (selectedColumn_ - 1) + 5, firstBoxPosition_.Y + YBoxSpread * (selectedRow_ - 1) + XBoxSpread + 5);
        }


        /// <summary>
        /// Each subscription here is undone in OnRemove, so a removed drawer stops reacting to
        /// input.
        /// </summary>
        public override void OnParentAdd()
        {
            GameState.Keyboard.KeyPressed += KeyPressDetected;
            GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed += ButtonPressDetected;
            GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
            GameState.Mouse.ButtonReleased += MouseButtonReleaseDetected;
        }
        public override void OnRemove()
        {
            GameState.Keyboard.KeyPressed -= KeyPressDetected;
            GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
            GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
            GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;
            GameState.Mouse.ButtonReleased -= MouseButtonReleaseDetected;
        }
        public override void Update()
        {
            base.Update();

            // Once the double-click window has passed, the next click counts as a first click
            // again.
            if (doubleClickStart_ + Constants.DoubleClickTime < Parent.Engine.GameTime.TotalGameTime.TotalMilliseconds)
                clickCount_ = 0;

            //If the mouse has moved, check to see if it is over a slot.
            if (GameState.Mouse.Delta != Vector2.Zero)
            {
                // Mouse movement writes straight into the selection, so the highlight follows the
                // cursor while it is over the grid.
                GetMouseSelectedInventorySlot(out selectedRow_, out selectedColumn_);
                // The primary button is the left one unless the buttons are swapped; the press
                // handlers use the same rule.
                if ((!GameState.SwappedMouseButtons && GameState.Mouse.IsButtonDown(MouseButtons.LeftButton)) || 
                    (GameState.SwappedMouseButtons && GameState.Mouse.IsButtonDown(MouseButtons.RightButton)))
                {
                    if (draggedItem_ == null && Mode == InventoryMode.Normal)
                    {
                        BeginItemDragging();
                    }
                }
            }
        }

        /// <summary>
        /// In Combining mode the item being combined is returned to the inventory and the mode
        /// reset; otherwise the parent screen exits.
        /// </summary>
        private void PlayerPressesBack()
        {
            if (Mode == InventoryMode.Combining)
            {
                inventory_.AddItem(combiningItem_);
                Mode = InventoryMode.Normal;
                combiningItem_ = null;
            }
            else
            {
                Parent.Exit();
            }
        }

        /// <summary>
        /// The first hold event only starts the clock. Later events move one step each time more
        /// than KeyRepeatInterval milliseconds have passed since the last move.
        /// </summary>
        private void CheckCommandTiming(Direction direction)
        {           
            try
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
            catch 
            { 
            }
        }

        /// <summary>
        /// Only the first matching direction is handled per event, in the order up, down, left,
        /// right; the stick counts once it is past ThumbstickThreshold.
        /// </summary>
        public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            //D-PAD
            if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Up);
            }
            else if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Down);
            }
            else if (e.State.IsButtonDown(Buttons.DPadLeft) || e.State.ThumbSticks.Left.X < -Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Left);
            }
            else if (e.State.IsButtonDown(Buttons.DPadRight) || e.State.ThumbSticks.Left.X > Constants.ThumbstickThreshold)
            {
                CheckCommandTiming(Direction.Right);
            }
        }

        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            //Action!!
            if (GameState.Gamepad.WasButtonPressed(Buttons.A))
            {
                SelectItem();
            }

            //EXIT
            if (e.State.IsButtonDown(Buttons.B) || e.State.IsButtonDown(Buttons.Back))
            {
                PlayerPressesBack();
            }

            if (Mode == InventoryMode.Normal)
            {
                if (GameState.Gamepad.WasButtonPressed(Buttons.X))
                {
                    DropItem();
                }
                if (GameState.Gamepad.WasButtonPressed(Buttons.Y))
                {
                    SellItem();
                }
            }
        }

        /// <summary>
        /// Each press event moves at most one step, and the else-if chain means only the first
        /// matching action runs. The Normal-mode keys below are checked separately.
        /// </summary>
        public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
        {
            //up
            if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
            {
                Navigate(Direction.Up);
            }
            //down
            else if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
            {
                Navigate(Direction.Down);
            }
            //left
            else if (e.State.IsKeyDown(Keys.Left) || e.State.IsKeyDown(Keys.A))
            {
                Navigate(Direction.Left);
            }
            //right
            else if (e.State.IsKeyDown(Keys.Right) || e.State.IsKeyDown(Keys.D))
            {
                Navigate(Direction.Right);
            }
            //USE / SELECT
            else if (GameState.Keyboard.WasKeyPressed(Keys.Enter))
            {
                SelectItem();
            }
            //EXIT
            else if (e.State.IsKeyDown(Keys.Escape))
            {
                PlayerPressesBack();
            }

            if (Mode == InventoryMode.Normal)
            {
                //DROP:
                if (GameState.Keyboard.WasKeyPressed(Keys.X))
                {
                    DropItem();
                }
                //Sell Item
                else if (GameState.Keyboard.WasKeyPressed(Keys.Y))
                {
                    SellItem();
                }
                else if (e.State.IsKeyDown(Keys.I))
                {
                    Parent.Exit();
                }
            }
        }

        /// <summary>
        /// Reads the live mouse state rather than e.State. A primary press inside the grid runs the
        /// click logic and returns; a secondary press inside the grid in Normal mode calls
        /// DropItem.
        /// </summary>
        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            MouseState state = Mouse.GetState();

            //Drag and Drop:

            int tempRow, tempColumn;
            if (GetMouseSelectedInventorySlot(out tempRow, out tempColumn))
            {
                if ((!GameState.SwappedMouseButtons && state.LeftButton == ButtonState.Pressed) || 
                    (GameState.SwappedMouseButtons && state.RightButton == ButtonState.Pressed))
                {
                    // A first click in Combining mode selects at once. In Normal mode it starts
                    // the double-click timer and either places a held item or arms dragging.
                    if (clickCount_ == 0)
                    {
                        if(Mode == InventoryMode.Combining)
                        {
                            SelectItem();
                        }
                        else
                        {
                            clickCount_++;
                            doubleClickStart_ = Parent.Engine.GameTime.TotalGameTime.TotalMilliseconds;
                            if (draggedItem_ != null)
                            {
                                PlaceDraggedItem();
                                // Placing ends the click sequence, so the next click cannot count
                                // as a double click.
                                clickCount_ = 0;
                            }
                            else if (GetHighlightedSlotIndex() != -1)
                            {
                                canBeginItemDragging_ = true;
                            }
                            else
                            {
                                canBeginItemDragging_ = false;
                            }

                        }
                    }
                    else if (clickCount_ == 1)
                    {
                        // A second click within DoubleClickTime is a double click: it sells with
                        // Shift held, otherwise selects, or places a held item. A late second
                        // click restarts the timer as a new first click.
                        if (doubleClickStart_ + Constants.DoubleClickTime > Parent.Engine.GameTime.TotalGameTime.TotalMilliseconds)
                        {
                            if (draggedItem_ == null)
                            {
                                if ((GameState.Keyboard.IsKeyDown(Keys.LeftShift) || GameState.Keyboard.IsKeyDown(Keys.RightShift)))
                                    SellItem();
                                else
                                    SelectItem();
                            }
                            else
                            {
                                PlaceDraggedItem();
                            }

                            clickCount_ = 0;
                        }
                        else
                        {
                            clickCount_ = 1;
                            doubleClickStart_ = Parent.Engine.GameTime.TotalGameTime.TotalMilliseconds;
                        }
                    }
                    return;
                }
            }
            if (GetMouseSelectedInventorySlot(out tempRow, out tempColumn) && Mode == InventoryMode.Normal)
            {
                if ((!GameState.SwappedMouseButtons && state.RightButton == ButtonState.Pressed) || 
                    (GameState.SwappedMouseButtons && state.LeftButton == ButtonState.Pressed))
                {
                    DropItem();
                }
            }           
        }

        /// <summary>
        /// Releasing the primary button finishes a drag by placing the held item. After a swap the
        /// displaced item stays held until the next press places it.
        /// </summary>
        public void MouseButtonReleaseDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            MouseState state = Mouse.GetState();

            //Drag and Drop:
            if ((!GameState.SwappedMouseButtons && state.LeftButton == ButtonState.Released) || 
                (GameState.SwappedMouseButtons && state.RightButton == ButtonState.Released))
            {
                // The press that armed dragging is over, so a later press elsewhere cannot start one.
                canBeginItemDragging_ = false;
                if (draggedItem_ != null)
                {
                    if (!switchedDraggedItem_)
                    {
                        PlaceDraggedItem();
                    }
                }
            }
        }
    }
}
