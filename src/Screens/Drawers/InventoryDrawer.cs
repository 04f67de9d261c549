/*
 * Runs the player's inventory screen: the base grid drawer is extended with five equipment slots
 * (head, amulet, weapon, body, boots), a character stats panel and a row of controller button
 * hints. The public field SelectedEquipSlot is the shared switch for the whole class. While it is
 * Unassigned, highlighting, navigation, lookup, dropping and selling all go to the base grid
 * through selectedRow_ and selectedColumn_. Otherwise they act on the matching equipped item of
 * the player. Load must run before Draw, because it loads the textures and fonts and computes
 * screenTopLeft_. OnParentAdd reads whether a shop or stash is nearby and resets the mode, and
 * OnRemove sorts the inventory and saves if an item was stashed.
 */
#region Using Statements

using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Battlepaths.Items;
using Battlepaths.Creatures;

#endregion

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Draws the inventory screen of a player 
    /// </summary>
    public class InventoryDrawer : InventoryDrawerBase
    {
        /// <summary>
        /// Label color for captions and stat names; values are drawn white or tinted by
        /// DrawAttributeValue.
        /// </summary>
        Color captionColor_ = Color.Khaki;
        /// <summary>
        /// Set only when an item is moved into a stash; OnRemove saves only when it is set, and
        /// SaveAll clears it.
        /// </summary>
        bool inventoryChanged_ = false;

        #region Textures

        /// <summary>
        /// Its pixel size decides screenTopLeft_, so the whole panel is centered on it.
        /// </summary>
        Texture2D background;

        Texture2D buttonA;
        Texture2D buttonB;
        Texture2D buttonX;
        Texture2D buttonY;
        /// <summary>
        /// Drawn squeezed into a 57x23 rectangle near the top right of the panel, not at its native
        /// size.
        /// </summary>
        Texture2D rightShoulder_;

        /// <summary>
        /// Frame for the four large equipment slots; the amulet slot uses the small variant below.
        /// </summary>
        Texture2D equippedSlotGraphic;

        /// <summary>
        /// Frame for the amulet slot, which is smaller than the other equipment slots.
        /// </summary>
        Texture2D equippedSmallSlotGraphic;

        /// <summary>
        /// Highlight for the amulet slot; the large slots reuse the base class's
        /// selectedSlotGraphic_.
        /// </summary>
        Texture2D smallSelectedSlotGraphic;

        /// <summary>
        /// Overlay drawn over an equipped weapon, armor, boots or helmet when the matching
        /// MeetsRequirements flag is false.
        /// </summary>
        Texture2D unmetRequirementsSlot;

        #endregion

        #region Fonts

        /// <summary>
        /// Five sizes of the same bold font; the stats panel picks by importance, from tinyFont for
        /// stat diffs to hugefont for the title.
        /// </summary>
        SpriteFont tinyFont;
        SpriteFont smallFont;
        SpriteFont font;
        SpriteFont bigfont;
        SpriteFont hugefont;

        #endregion

        /// <summary>
        /// Player whose inventory is to be drawn
        /// </summary>
        Battlepaths.Creatures.Player player_;

        Vector2 inventoryScreenPosition_ = new Vector2(80, 60);
        /// <summary>
        /// Equipment slot corners in virtual resolution; the hit tests treat each slot as a 90x90
        /// square from these points, except the amulet which is inset.
        /// </summary>
        Vector2 slotHeadPosition_ = new Vector2(698, 154);
        Vector2 slotAmuletPosition_ = new Vector2(794, 154);
        Vector2 slotWeaponPosition_ = new Vector2(602, 250);
        Vector2 slotBodyPosition_ = new Vector2(698, 250);
        Vector2 slotBootsPosition_ = new Vector2(795, 250);


        


        /// <summary>
        /// Screenhparent's top left position in virtual resolution
        /// </summary>
        Vector2 screenTopLeft_;

        /// <summary>
        /// The equipment slot that is selected. Unassigned if no slot is selected
        /// </summary>
        public EquipableItemSlot SelectedEquipSlot;

        /// <summary>
        /// Set in OnParentAdd; never both true, so the Y button either sells or stashes.
        /// </summary>
        bool canSell_;
        bool canPutInStash_;
        /// <summary>
        /// Filled by PlayerState.PlayerNearStash and used by SellItem to pick the personal or
        /// shared stash.
        /// </summary>
        Battlepaths.Objects.StashType stashType_;

        #region Initialization

        /// <summary>
        /// Creates an inventory drawer for the passed player
        /// </summary>
        /// <param name="p">Player</param>
        public InventoryDrawer( Battlepaths.Creatures.Player p, int rows, int columns, Vector2 firstBoxPosition ) :
            base( p.Inventory, rows, columns, firstBoxPosition, true )
        {
            // Kept so equipment, attributes and turn state can be read; the grid itself works on
            // p.Inventory, handed to the base constructor.
            player_ = p;
        }

        /// <summary>
        /// Loads resources used by this drawer
        /// </summary>
        protected override void Load()
        {
            // The base drawer loads its own resources first; later drawing uses base fields such
            // as itemsSpritesheet_ and selectedSlotGraphic_.
            base.Load();

            background = Parent.Engine.Content.Load<Texture2D>( "Screens/inventoryBackground" );
            // Integer-centers the background in the virtual screen, e.g. a virtual width of 1280
            // and a background 1120 wide gives a left edge of 80.
            screenTopLeft_ = new Vector2( (Engine.VirtualWidth - background.Width) / 2,
                                          (Engine.VirtualHeight - background.Height) / 2 );

            // Controller button icons, used only as hint graphics in the bottom button row.
            buttonA = Parent.Engine.Content.Load<Texture2D>( "Graphics/Buttons/xboxControllerButtonA" );
            buttonB = Parent.Engine.Content.Load<Texture2D>( "Graphics/Buttons/xboxControllerButtonB" );
            buttonX = Parent.Engine.Content.Load<Texture2D>( "Graphics/Buttons/xboxControllerButtonX" );
            buttonY = Parent.Engine.Content.Load<Texture2D>( "Graphics/Buttons/xboxControllerButtonY" );
            rightShoulder_ = Parent.Engine.Content.Load<Texture2D>( "Graphics/Buttons/xboxControllerRightShoulder" );

            #region Equipment Spritesheets
            equippedSlotGraphic = Parent.Engine.Content.Load<Texture2D>( "Screens/equippedSlot" );
            
            equippedSmallSlotGraphic = Parent.Engine.Content.Load<Texture2D>( "Screens/equippedSlot_small" );
            
            smallSelectedSlotGraphic = Parent.Engine.Content.Load<Texture2D>( "Screens/selectedEquippedSlot_small" );

            unmetRequirementsSlot = Parent.Engine.Content.Load<Texture2D>( "Screens/unmetRequirementsSlot" );
            #endregion

            #region Fonts
            // Font loading order does not matter; each is loaded once here and kept for the life
            // of the drawer.
            tinyFont = Parent.Engine.Content.Load<SpriteFont>( "Fonts/BoldFontVerySmall" );
            smallFont = Parent.Engine.Content.Load<SpriteFont>( "Fonts/BoldFontSmall" );
            font = Parent.Engine.Content.Load<SpriteFont>( "Fonts/BoldFontNormal" );
            bigfont = Parent.Engine.Content.Load<SpriteFont>( "Fonts/BoldFontLarge" );
            hugefont = Parent.Engine.Content.Load<SpriteFont>( "Fonts/BoldFontXL" );
            #endregion
        }
        #endregion

        #region Character Stats Drawing

        /// <summary>
        /// Draws an attribute name and the corresponding value
        /// </summary>
        /// <param name="name">Name of the attribute</param>
        /// <param name="baseVal">Base value of the attribute</param>
        /// <param name="actualVal">Actual value of the attribute</param>
        /// <param name="posX">X-position where the name is drawn. The value is right aligned with
        /// an offset of 100px</param>
        /// <param name="posY">Y-position that the text is drawn at</param>
        private void DrawAttributeValue( string name, int baseVal, int actualVal, int posX, int posY )
        {
            // Color rule: cyan when gear or effects raise the attribute above its base, crimson
            // when they lower it, white when equal.
            Color finalColor = Color.White;
            if ( actualVal > baseVal )
            {
                finalColor = Color.Cyan;
            }
            else if ( actualVal < baseVal )
            {
                finalColor = Color.Crimson;
            }

            // The name goes at posX and the value is placed through DrawCenteredText at posX +
            // 115, so all attribute values line up in one column.
            SpriteBatch.DrawString( font, name, new Vector2( posX, posY ), captionColor_ );
            DrawCenteredText( font, actualVal.ToString(), posX + 115, posY, finalColor, true );

            // draw diff
            if ( actualVal != baseVal )
            {
                // Only the positive case needs an explicit plus, since a negative number already
                // prints its minus: base 10 and actual 13 gives "(+3)", base 10 and actual 8 gives
                // "(-2)".
                string diffString = baseVal < actualVal ? "(+" : "(";
                diffString += (actualVal - baseVal).ToString() + ")";

                // The diff sits 28 px right of the value and 2 px lower, in tinyFont, to read as a
                // small annotation.
                DrawCenteredText( tinyFont, diffString, posX + 143, posY + 2, finalColor, true );
            }
        }

        /// <summary>
        /// Draws the character stats
        /// </summary>
        private void DrawCharacterStats()
        {
            // Local alias for the SpriteBatch used for the many plain DrawString calls below.
            SpriteBatch s = SpriteBatch;
            // Row pitch for the right column of derived stats; the left attribute rows use the
            // same 20 px step through literal offsets.
            const int fontHeight = 20;
            // Origin of the left column, 30 px right of and 100 px below the panel's top left
            // corner.
            IntTupel pos = new IntTupel( (int)screenTopLeft_.X + 30, 
                                         (int)screenTopLeft_.Y + 100 );

            // Title is centered horizontally on the virtual screen rather than on the panel; both
            // coincide because the panel is centered in Load.
            DrawCenteredText( hugefont, "Your Character", Engine.VirtualWidth / 2, 
                              (int)screenTopLeft_.Y + 40, captionColor_ );

            // Level uses bigfont and sits at pos itself; the attribute rows start 40 px lower to
            // leave room for the larger font.
            s.DrawString( bigfont, "Level", new Vector2( pos.X, pos.Y ), captionColor_ );
            DrawCenteredText( bigfont, player_.Attributes.Level.ToString(), pos.X + 115, 
                              pos.Y, Color.White, true );


            // Five attribute rows at pos.Y + 40, +60, +80, +100 and +120, each comparing base
            // attributes with current attributes.
            DrawAttributeValue( "Strength", player_.BaseAttributes.Strength,
                                            player_.Attributes.Strength,
                                pos.X, pos.Y + 40 );
            DrawAttributeValue( "Endurance", player_.BaseAttributes.Endurance,
                                             player_.Attributes.Endurance,
                                pos.X, pos.Y + 60 );
            DrawAttributeValue( "Dexterity", player_.BaseAttributes.Dexterity,
                                             player_.Attributes.Dexterity,
                                pos.X, pos.Y + 80 );
            DrawAttributeValue( "Speed", player_.BaseAttributes.Speed,
                                         player_.Attributes.Speed,
                                pos.X, pos.Y + 100 );
            DrawAttributeValue( "Willpower", player_.BaseAttributes.Willpower,
                                             player_.Attributes.Willpower,
                                pos.X, pos.Y + 120 );

            // Right column: labels start 180 px right of the left column, and values are placed
            // 220 px further right.
            const int realOffset1 = 180;
            const int realOffset2 = 220;
            int value1 = pos.X + realOffset1;
            int value2 = value1 + realOffset2;

            // vert1 walks down the right column, advancing fontHeight per stat.
            int vert1 = pos.Y;

            // character stats here
            s.DrawString( font, "Experience", new Vector2( value1, pos.Y ), captionColor_ );
            string expStr = player_.EXP.ToString();
            // XpLimits is indexed by the current level to show the next threshold; at or past the
            // last entry only the raw EXP is shown, so the index never runs past the list. For
            // example, level 3 with ten entries shows "EXP / XpLimits[3]".
            if ( player_.Attributes.Level < Constants.XpLimits.Count )
            {
                expStr = player_.EXP.ToString() + " / " + Constants.XpLimits[player_.Attributes.Level];
            }
            DrawCenteredText( font, expStr, value2, vert1, Color.White, true );

            // next stat
            vert1 += fontHeight;
            s.DrawString( font, "Hitpoints", new Vector2( value1, vert1 ), captionColor_ );
            // Shown as current over maximum, e.g. "35 / 50".
            string hpStr = player_.Attributes.Stats.HP.ToString() + " / " +
                            player_.Attributes.Stats.HPMax.ToString();
            DrawCenteredText( font, hpStr, value2, vert1, Color.White, true );

            // next stat
            vert1 += fontHeight;
            s.DrawString( font, "Damage", new Vector2( value1, vert1 ), captionColor_ );
            // Damage range shown as minimum and maximum, e.g. "4 - 9".
            string dmgStr = player_.Attributes.Stats.DmgMin + " - " +
                            player_.Attributes.Stats.DmgMax;
            DrawCenteredText( font, dmgStr, value2, vert1, Color.White, true );

            // next stat
            vert1 += fontHeight;
            s.DrawString( font, "Attack Rating", new Vector2( value1, vert1 ), captionColor_ );
            DrawCenteredText( font, player_.Attributes.Stats.AR.ToString(), value2, vert1,
                              Color.White, true );

            // next stat
            vert1 += fontHeight;
            s.DrawString( font, "Armor Class", new Vector2( value1, vert1 ), captionColor_ );
            DrawCenteredText( font, player_.Attributes.Stats.AC.ToString(), value2, vert1,
                              Color.White, true );

            vert1 += fontHeight;
            s.DrawString( font, "Phys. Dmg. Abs.", new Vector2( value1, vert1 ), captionColor_ );
            // Absorbed damage is always shown; the percentage is appended only when PhysicalRes is
            // above zero, e.g. "3 / 10%", otherwise just "3".
            string absorbAmountStr = player_.Attributes.Stats.AD.ToString();
            if ( player_.Attributes.Stats.PhysicalRes > 0 )
            {
                absorbAmountStr += " / " +
                                    player_.Attributes.Stats.PhysicalRes + "%";

            }
            DrawCenteredText( font, absorbAmountStr, value2, vert1, Color.White, true );

            // next stat
            vert1 += fontHeight;
            s.DrawString( font, "Movement Cost", new Vector2( value1, vert1 ), captionColor_ );
            DrawCenteredText( font, player_.Attributes.Stats.MC.ToString(),
                              value2, vert1, Color.White, true );

            vert1 += fontHeight;
            // The resistances entry spans two rows: the label and a small legend naming the order
            // of the three values below it.
            IntTupel labelTop = new IntTupel( value1, vert1 );

            s.DrawString( font, "Resistances", new Vector2( labelTop.X, labelTop.Y ),
                                captionColor_ );
            s.DrawString( smallFont, "(Magic/Curse/Poison)",
                              new Vector2( labelTop.X, labelTop.Y + fontHeight ), captionColor_ );
            // Order of the three values matches the legend drawn just above: magic, curse, poison.
            string resistanceString = player_.Attributes.Stats.MagicRes.ToString() + " / " +
                                        player_.Attributes.Stats.CurseRes.ToString() + " / " +
                                        player_.Attributes.Stats.PoisonRes.ToString();
            // Value is aligned with the label row, not with the legend row under it.
            DrawCenteredText( smallFont, resistanceString, value2, labelTop.Y,
                              Color.White, true );
        }
        #endregion

        #region Input
        /// <summary>
        /// Drops the selected item in the parents tile
        /// </summary>
        protected override void DropItem()
        {
            // Non-removing lookup first, so an empty grid slot or empty equipment slot does
            // nothing and nothing is taken out.
            if ( GetHighlightedItem( false ) != null )
            {
                Item item = null;
                // Grid items are taken out through the removing lookup; equipped items go through
                // the player's UnequipItem instead of GetHighlightedItem(true).
                if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
                {
                    item = GetHighlightedItem( true );
                }
                else
                {
                    item = player_.UnequipItem( SelectedEquipSlot ) as Item;
                }

                // The item is placed on the playfield at the player's own tile position.
                player_.Tile.Playfield.ItemManager.AddItem( item, player_.Tile.Position );
                Sound.SfxMaster.PlaySound( "putput" );
            }
        }

        /// <summary>
        /// Transforms the mouse's position to the according slot and returns the hit type
        /// </summary>
        /// <param name="row">Row of the slot affected by the most recent mouse event</param>
        /// <param name="column">Column of the slot affected by the most recent mouse event</param>
        /// <returns>True if a slot was hit, otherwise false</returns>
        protected override bool GetMouseSelectedInventorySlot( out int row, out int column )
        {
            // Unproject maps window pixels into virtual resolution, the same space as
            // firstBoxPosition_ and the slot positions.
            Vector2 mousePos = BpEngine.Resolution.Unproject(
                new Vector2( Mouse.GetState().X, Mouse.GetState().Y ) );
            // The current selection is the default, so both out values are always assigned and
            // stay unchanged on a miss.
            column = selectedColumn_;
            row = selectedRow_;

            // first the ordinary inventory
            if ( mousePos.X > firstBoxPosition_.X &&
                 mousePos.X < firstBoxPosition_.X + maxColumns_ * XBoxSpread &&
                 mousePos.Y > firstBoxPosition_.Y &&
                 mousePos.Y < firstBoxPosition_.Y + maxRows_ * YBoxSpread )
            {
                // calculate position in inventory grid
                int diffX = (int)mousePos.X - (int)firstBoxPosition_.X;
                // Bounds above are strict, so a pointer exactly on the grid's outer edge counts as
                // outside.
                int diffY = (int)mousePos.Y - (int)firstBoxPosition_.Y;

                // temporary integer casting required to make it work...
                int selC = (diffX / XBoxSpread) + 1;
                if ( selC > 0 )
                {
                    column = selC;
                }

                // Rows use the same 1-based scheme with YBoxSpread.
                int selR = (diffY / YBoxSpread) + 1;
                if ( selR > 0 )
                {
                    row = selR;
                }

                // A grid hit clears any equipment selection, so later actions go to the grid
                // rather than to a previously clicked equipment slot.
                SelectedEquipSlot = EquipableItemSlot.Unassigned;
                return true;
            }


            // weapon slot
            if ( mousePos.X > slotWeaponPosition_.X &&
                 mousePos.X < slotWeaponPosition_.X + 90 &&
                 mousePos.Y > slotWeaponPosition_.Y &&
                 mousePos.Y < slotWeaponPosition_.Y + 90 )
            {
                SelectedEquipSlot = EquipableItemSlot.Weapon;
                return true;
            }

            // chest slot
            if ( mousePos.X > slotBodyPosition_.X &&
                 mousePos.X < slotBodyPosition_.X + 90 &&
                 mousePos.Y > slotBodyPosition_.Y &&
                 mousePos.Y < slotBodyPosition_.Y + 90 )
            {
                SelectedEquipSlot = EquipableItemSlot.Body;
                return true;
            }

            // boots slot
            if ( mousePos.X > slotBootsPosition_.X &&
                 mousePos.X < slotBootsPosition_.X + 90 &&
                 mousePos.Y > slotBootsPosition_.Y &&
                 mousePos.Y < slotBootsPosition_.Y + 90 )
            {
                SelectedEquipSlot = EquipableItemSlot.Boots;
                return true;
            }

            // helmet slot
            if ( mousePos.X > slotHeadPosition_.X &&
                 mousePos.X < slotHeadPosition_.X + 90 &&
                 mousePos.Y > slotHeadPosition_.Y &&
                 mousePos.Y < slotHeadPosition_.Y + 90 )
            {
                SelectedEquipSlot = EquipableItemSlot.Head;
                return true;
            }

            // amulet slot (experimental pos)
            if ( mousePos.X > slotAmuletPosition_.X + 15 &&
                 mousePos.X < slotAmuletPosition_.X + 90 - 15 &&
                 mousePos.Y > slotAmuletPosition_.Y + 15 &&
                 mousePos.Y < slotAmuletPosition_.Y + 90 - 15 )
            {
                SelectedEquipSlot = EquipableItemSlot.Amulet;
                return true;
            }

            // not in any
            return false;
        }

        /// <summary>
        /// Navigates through the inventory slots using the passed direction
        /// </summary>
        /// <param name="direction">Direction to navigate to</param>
        /// <returns>True, if selected slot has changed</returns>
        protected override bool Navigate( Direction direction )
        {
            // Slot and grid index are recorded first so the final return reports a change in
            // either one.
            bool changed = false;
            EquipableItemSlot slotBefore = SelectedEquipSlot;
            // GetHighlightedSlotIndex returns -1 while an equipment slot is selected, so a move
            // between grid and equipment also shows up as a change.
            int indexBefore = GetHighlightedSlotIndex();
            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                // Grid navigation is tried first; equipment navigation below runs only if the grid
                // reports no change or an equipment slot is selected.
                changed = base.Navigate( direction );
            }

            if ( !changed )
            {
                // Equipment layout: Head and Amulet in the top row above Body and Boots, with
                // Weapon to the left of Body; the grid is below.
                switch ( direction )
                {
                    case Direction.Up:
                        // Leaving the grid upward lands on Weapon; it is not Body or Boots, so the
                        // checks below leave it there.
                        if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Weapon;
                        }

                        if ( SelectedEquipSlot == EquipableItemSlot.Body )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Head;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Boots )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Amulet;
                        }
                        break;

                    // Down from Head or Amulet moves to the slot below; from any other position,
                    // including a grid that could not move further down, the cursor goes to grid
                    // row 1 with the column unchanged.
                    case Direction.Down:
                        if ( SelectedEquipSlot == EquipableItemSlot.Head )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Body;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Amulet )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Boots;
                        }
                        else
                        {
                            SelectedEquipSlot = EquipableItemSlot.Unassigned;
                            selectedRow_ = 1;
                        }
                        break;

                    // Left from Head or Weapon and left at the grid edge match no case and leave
                    // the selection as it was.
                    case Direction.Left:
                        if ( SelectedEquipSlot == EquipableItemSlot.Amulet )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Head;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Boots )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Body;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Body )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Weapon;
                        }
                        break;

                    // Right from Amulet or Boots has no target and leaves the selection unchanged.
                    case Direction.Right:
                        if ( SelectedEquipSlot == EquipableItemSlot.Head )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Amulet;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Weapon )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Body;
                        }
                        else if ( SelectedEquipSlot == EquipableItemSlot.Body )
                        {
                            SelectedEquipSlot = EquipableItemSlot.Boots;
                        }
                        break;
                }
            }

            // Reports a change when either the equipment slot or the grid index differs from
            // before.
            return SelectedEquipSlot != slotBefore || GetHighlightedSlotIndex() != indexBefore;
        }

        /// <summary>
        /// Selects the item a player wants to use or select
        /// </summary>
        protected override void SelectItem()
        {
            // Acting is only allowed on the player's turn; otherwise the A button does nothing.
            if ( !player_.HasTurn )
            {
                return;
            }
            // In combining mode the A button applies the stored item to the highlighted grid slot
            // and saves right away, whether or not a combination happened.
            if ( Mode == InventoryMode.Combining )
            {
                CombineItems();
                SaveAll();
                return;
            }

            // Non-removing lookup so the requirement check can run before anything is taken out.
            Item highI = GetHighlightedItem( false );
            if ( highI == null )
            {
                return;
            }

            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                if ( player_.CheckItemRequirements( highI ) )
                {
                    EquipableItem unequippedItem = null;
                    // The removing lookup takes the item out of the grid; the branches below then
                    // equip or use it.
                    Item l_item = GetHighlightedItem( true );
                    if ( l_item as EquipableItem != null )
                    {
                        Sound.SfxMaster.PlaySound( "putput" );

                        // EquipItem reports any item it replaced through unequippedItem.
                        player_.EquipItem( l_item as EquipableItem, ref unequippedItem, true );

                        // Zero-based grid index of the slot the new item came from, e.g. row 2,
                        // column 3 with 5 columns gives 1 * 5 + 3 - 1 = 7; the replaced item goes
                        // back into that same slot.
                        int pos = (selectedRow_ - 1) * maxColumns_ + selectedColumn_ - 1;
                        if ( unequippedItem != null )
                        {
                            inventory_.AddItemAtPosition( unequippedItem, pos );
                        }
                    }
                    else if ( l_item as SingleUseItem != null )
                    {
                        if ( l_item.IsCombinable )
                        {
                            // The combinable item is kept in combiningItem_ after the removing
                            // lookup took it out of the grid, and the mode switch changes the
                            // button row and highlight color.
                            combiningItem_ = l_item;
                            Mode = InventoryMode.Combining;
                        }
                        else
                        {
                            // A non-combinable single-use item is used at once and the screen is
                            // closed.
                            player_.UseItem( l_item as SingleUseItem );
                            Parent.Exit();
                        }
                    }
                }
                else
                {
                    GameState.QueueGameMessage( "You cannot use this yet" );
                }
            }
            else
            {
                // With an equipment slot selected, A unequips into the inventory, but only if a
                // grid slot is free; otherwise nothing happens.
                if ( inventory_.HasFreeSlots() )
                {
                    Sound.SfxMaster.PlaySound( "putput" );
                    inventory_.AddItem( player_.UnequipItem( SelectedEquipSlot ) );
                }
            }
        }

        /// <summary>
        /// Combines two items
        /// </summary>
        private void CombineItems()
        {
            // Returns -1 when an equipment slot is selected, so combining only ever targets grid
            // items, as the combining-mode hint says.
            int index = GetHighlightedSlotIndex();
            if ( index == -1 || inventory_.Items[index] == null )
            {
                return;
            }

            // The cast gives null for items that are not equipable; ItemCombiner decides whether
            // that pair is valid.
            EquipableItem eqItem = inventory_.Items[index] as EquipableItem;

            if ( ItemCombiner.IsValidCombination( combiningItem_, eqItem ) )
            {
                // The combined item replaces the target in place, and the player's level goes to
                // the combiner; only a successful combine returns to normal mode.
                inventory_.Items[index] = ItemCombiner.CombineItems( combiningItem_,
                                                       eqItem,
                                                       player_.Attributes.Level );
                Mode = InventoryMode.Normal;
            }
        }

        /// <summary>
        /// Sells or stashes the highlighted item and adds its value to the player's gold
        /// </summary>
        protected override void SellItem()
        {
            // Nothing happens on an empty slot; equipped items are never sold or stashed, since
            // both branches require the grid to be selected.
            if ( GetHighlightedItem( false ) != null )
            {
                // canSell_ is checked first, but OnParentAdd keeps the two flags from both being
                // true.
                if ( canSell_ )
                {
                    if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
                    {
                        Item item = GetHighlightedItem( true );

                        // Sell price is the item price times the sell factor, truncated toward
                        // zero by the int cast, so a product of 37.8 gives 37.
                        int sellValue = (int)(item.Price * Constants.ItemPriceSellFactor);
                        player_.ReceiveGold( sellValue, true, true );

                        GameState.QueueGameMessage( "Sold " + item.Name + " for " + sellValue + " Gold" );
                    }
                }
                else if ( canPutInStash_ )
                {
                    if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
                    {
                        // Non-removing lookup here: the item stays in the inventory until the
                        // stash has accepted it.
                        Item item = GetHighlightedItem( false );
                        Inventory stash = null;

                        // stashType_ from OnParentAdd picks the personal stash or the shared one.
                        if ( stashType_ == Battlepaths.Objects.StashType.PlayerStash )
                        {
                            stash = GameState.StashContent;
                        }
                        else if ( stashType_ == Battlepaths.Objects.StashType.SharedStash )
                        {
                            stash = GameState.SharedStashContent;
                        }


                        if ( stash.CanCollect( item ) )
                        {
                            // Added to the stash first and removed from the inventory only
                            // afterwards; when the stash cannot collect it, the inventory stays
                            // unchanged and a message is queued.
                            stash.AddItem( item );

                            Sound.SfxMaster.PlaySound( "putput" );
                            GameState.QueueGameMessage( "Stashed " + item.Name );

                            inventory_.RemoveItem( item );

                            // Marks the game for saving in OnRemove, since stash contents changed.
                            inventoryChanged_ = true;
                        }
                        else
                        {
                            GameState.QueueGameMessage( "The stash is full" );
                        }
                    }
                }
            }
        }

        #endregion

        #region Drawing

        public override void Draw()
        {
            // One batch wraps the whole screen; the resolution matrix lets all positions in this
            // class be given in virtual coordinates, and Immediate mode draws each call in issue
            // order.
            SpriteBatch.Begin( SpriteSortMode.Immediate, BlendState.AlphaBlend,
                               null, null, null, null,
                               BpEngine.Resolution.GetTransformationMatrix() );

            // Background goes first so that stats, slots and items are drawn on top of it.
            DrawBackground();

            DrawCharacterStats();

            // Base drawing runs inside the same batch and reaches the overridden slot, item and
            // selection hooks of this class.
            base.Draw();

            SpriteBatch.End();
        }

        protected override void DrawInventory()
        {
            // Grid items are drawn by the base; equipped items are added on top, inset 5 px into
            // their frames.
            base.DrawInventory();

            Rectangle slotRect = new Rectangle();
            Vector2 borderSpace = new Vector2( 5, 5 );

            if ( player_.EquippedHelmet != null )
            {
                slotRect = player_.EquippedHelmet.GetSpriteSheetPosition();
                SpriteBatch.Draw( itemsSpritesheet_, slotHeadPosition_ + borderSpace, slotRect,
                                  Color.White );
                // MeetsRequirements indices used here: 0 weapon, 1 body armor, 2 boots, 3 helmet;
                // the amulet gets no overlay.
                if ( !player_.MeetsRequirements[3] )
                {
                    SpriteBatch.Draw( unmetRequirementsSlot, new Vector2( slotHeadPosition_.X + 5, slotHeadPosition_.Y + 5 ), Color.White );
                }
            }

            // The amulet is drawn from the same spritesheet as the other items; no requirement
            // overlay is drawn for it.
            if ( player_.EquippedAmulet != null )
            {
                slotRect = player_.EquippedAmulet.GetSpriteSheetPosition();
                SpriteBatch.Draw( itemsSpritesheet_, slotAmuletPosition_ + borderSpace, slotRect,
                                  Color.White );
            }

            if ( player_.EquippedWeapon != null )
            {
                slotRect = player_.EquippedWeapon.GetSpriteSheetPosition();
                SpriteBatch.Draw( itemsSpritesheet_, slotWeaponPosition_ + borderSpace, slotRect,
                                  Color.White );
                if ( !player_.MeetsRequirements[0] )
                {
                    SpriteBatch.Draw( unmetRequirementsSlot, new Vector2( slotWeaponPosition_.X + 5, slotWeaponPosition_.Y + 5 ), Color.White );
                }
            }

            if ( player_.EquippedBodyArmor != null )
            {
                slotRect = player_.EquippedBodyArmor.GetSpriteSheetPosition();
                SpriteBatch.Draw( itemsSpritesheet_, slotBodyPosition_ + borderSpace, slotRect,
                                  Color.White );
                if ( !player_.MeetsRequirements[1] )
                {
                    SpriteBatch.Draw( unmetRequirementsSlot, new Vector2( slotBodyPosition_.X + 5, slotBodyPosition_.Y + 5 ), Color.White );
                }
            }

            if ( player_.EquippedBoots != null )
            {
                slotRect = player_.EquippedBoots.GetSpriteSheetPosition();
                SpriteBatch.Draw( itemsSpritesheet_, slotBootsPosition_ + borderSpace, slotRect,
                                  Color.White );
                if ( !player_.MeetsRequirements[2] )
                {
                    SpriteBatch.Draw( unmetRequirementsSlot, new Vector2( slotBootsPosition_.X + 5, slotBootsPosition_.Y + 5), Color.White );
                }
            }

        }


        /// <summary>
        /// Draws the equipment slots
        /// </summary>
        protected override void DrawInventorySlots()
        {
            // Grid slot frames are drawn first, then the five equipment frames, with the small
            // frame for the amulet.
            base.DrawInventorySlots();

            SpriteBatch.Draw( equippedSlotGraphic, slotHeadPosition_, Color.White );
            SpriteBatch.Draw( equippedSmallSlotGraphic, slotAmuletPosition_, Color.White );
            SpriteBatch.Draw( equippedSlotGraphic, slotWeaponPosition_, Color.White );
            SpriteBatch.Draw( equippedSlotGraphic, slotBodyPosition_, Color.White );
            SpriteBatch.Draw( equippedSlotGraphic, slotBootsPosition_, Color.White );
        }

        /// <summary>
        /// Draws a selected slot
        /// </summary>
        protected override void DrawSelectedSlot()
        {
            // Grid highlighting is left entirely to the base class.
            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                base.DrawSelectedSlot();
                return;
            }

            Color c = Color.White;
            // Red marks combining mode, matching the combining button row.
            if ( Mode == InventoryMode.Combining )
            {
                c = Color.Red;
            }

            // The amulet needs its own small highlight; the other four reuse the base class's
            // large selection graphic.
            switch ( SelectedEquipSlot )
            {
                case EquipableItemSlot.Head:
                    SpriteBatch.Draw( selectedSlotGraphic_, slotHeadPosition_, c );
                    break;
                case EquipableItemSlot.Amulet:
                    SpriteBatch.Draw( smallSelectedSlotGraphic, slotAmuletPosition_, c );
                    break;
                case EquipableItemSlot.Weapon:
                    SpriteBatch.Draw( selectedSlotGraphic_, slotWeaponPosition_, c );
                    break;
                case EquipableItemSlot.Body:
                    SpriteBatch.Draw( selectedSlotGraphic_, slotBodyPosition_, c );
                    break;
                case EquipableItemSlot.Boots:
                    SpriteBatch.Draw( selectedSlotGraphic_, slotBootsPosition_, c );
                    break;
            }
        }

        /// <summary>
        /// Draws the background, the shoulder button and the button descriptions
        /// </summary>
        private void DrawBackground()
        {
            // draws the background and buttons
            SpriteBatch.Draw( background, screenTopLeft_, Color.White );

            // Button row positions are fixed virtual coordinates, not offsets from screenTopLeft_;
            // text sits 4 px lower than the icons.
            const int textYDistance = 628;
            const int buttonYPosition = 624;
            const int buttonXPosition = 117;

            // Shoulder button icon placed relative to the panel, 750 px right and 27 px down from
            // its top left corner.
            SpriteBatch.Draw( rightShoulder_, new Rectangle( (int)screenTopLeft_.X + 750, (int)screenTopLeft_.Y + 27,
                                                             57, 23 ),
                              Color.White );

            // Mode picks which button set is shown; every mode other than Normal gets the
            // combining set.
            if ( Mode == InventoryMode.Normal )
            {
                DrawNormalModeButtons( buttonYPosition, textYDistance, buttonXPosition );

            }
            else
            {
                DrawCombiningModeButtons( buttonYPosition, textYDistance, buttonXPosition );
            }


        }

        /// <summary>
        /// Draws the button descriptions in standard mode
        /// </summary>
        /// <param name="buttonsYPos"></param>
        /// <param name="textY"></param>
        /// <param name="left"></param>
        private void DrawNormalModeButtons( int buttonsYPos, int textY, int left )
        {
            // A button
            SpriteBatch.Draw( buttonA, new Rectangle( left, buttonsYPos, 30, 30 ), Color.White );
            // Each hint's text starts 40 px right of its 30x30 icon.
            SpriteBatch.DrawString( font, "Equip/Use", new Vector2( left + 40, textY ),
                              Color.White );
            // X button
            SpriteBatch.Draw( buttonX, new Rectangle( left + 200, buttonsYPos, 30, 30 ), Color.White );
            SpriteBatch.DrawString( font, "Drop Item", new Vector2( left + 240, textY ),
                              Color.White );

            // B button
            SpriteBatch.Draw( buttonB, new Rectangle( left + 720, buttonsYPos, 30, 30 ), Color.White );
            SpriteBatch.DrawString( font, "Back", new Vector2( left + 760, textY ), Color.White );

            // Y button if the player is near a shop or a stash
            Item highI = GetHighlightedItem( false );
            // The Y hint appears only when a grid item is highlighted and the player is at a shop
            // or stash, matching the conditions SellItem acts on.
            if ( highI != null )
            {
                if ( canSell_ && SelectedEquipSlot == EquipableItemSlot.Unassigned )
                {
                    string sellOrStash = "Sell Item";
                    SpriteBatch.Draw( buttonY, new Rectangle( left + 400, buttonsYPos, 30, 30 ), Color.White );
                    SpriteBatch.DrawString( font, sellOrStash, new Vector2( left + 440, textY ),
                                      Color.White );
                }

                else if ( canPutInStash_ && SelectedEquipSlot == EquipableItemSlot.Unassigned )
                {
                    SpriteBatch.Draw( buttonY, new Rectangle( left + 400, buttonsYPos, 30, 30 ), Color.White );
                    SpriteBatch.DrawString( font, "Put in Stash", new Vector2( left + 440, textY ),
                                      Color.White );
                }
            }
        }


        /// <summary>
        /// Draws the button descriptions in combining-mode
        /// </summary>
        /// <param name="buttonsYPos"></param>
        /// <param name="textY"></param>
        /// <param name="left"></param>
        private void DrawCombiningModeButtons( int buttonsYPos, int textY, int left )
        {
            // A button
            SpriteBatch.Draw( buttonA, new Rectangle( left, buttonsYPos, 30, 30 ), Color.White );
            SpriteBatch.DrawString( font, "Combine", new Vector2( left + 40, textY ),
                              Color.White );
            // B button
            SpriteBatch.Draw( buttonB, new Rectangle( left + 720, buttonsYPos, 30, 30 ), Color.White );
            SpriteBatch.DrawString( font, "Cancel", new Vector2( left + 760, textY ), Color.White );

            // Hint centered at x 520 and 8 px below the button text line, between the Combine and
            // Cancel hints.
            DrawCenteredText( font, "Combine Only With Non-Equipped Items", new Vector2( 520, textY + 8 ),
                              Color.White );
        }
        #endregion

        #region Item Managinmg

        /// <summary>
        /// Gets the highlighted item
        /// </summary>
        /// <param name="remove">If true, the item is removed from its current slot</param>
        /// <returns>The highlighted Item from this Drawer's GetInventory</returns>
        public override Item GetHighlightedItem( bool remove )
        {
            // Grid lookup, and removal from the grid, is left to the base class.
            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                return base.GetHighlightedItem( remove );
            }

            // For an equipment slot the player's equipped item is returned, and with remove the
            // player's field is set to null directly, not through UnequipItem.
            Item i = null;
            switch ( SelectedEquipSlot )
            {
                case EquipableItemSlot.Amulet:
                    i = player_.EquippedAmulet;
                    if ( remove )
                    {
                        player_.EquippedAmulet = null;
                    }
                    break;
                case EquipableItemSlot.Body:
                    i = player_.EquippedBodyArmor;
                    if ( remove )
                    {
                        player_.EquippedBodyArmor = null;
                    }
                    break;
                case EquipableItemSlot.Boots:
                    i = player_.EquippedBoots;
                    if ( remove )
                    {
                        player_.EquippedBoots = null;
                    }
                    break;
                case EquipableItemSlot.Head:
                    i = player_.EquippedHelmet;
                    if ( remove )
                    {
                        player_.EquippedHelmet = null;
                    }
                    break;
                case EquipableItemSlot.Weapon:
                    i = player_.EquippedWeapon;
                    if ( remove )
                    {
                        player_.EquippedWeapon = null;
                    }
                    break;
            }

            // Null when the selected equipment slot is empty.
            return i;
        }

        /// <summary>
        /// Calculates the item index of the highlighted slot.
        /// </summary>
        /// <returns>Item Index of the highlighted slot. If no slot is selected, returns -1</returns>
        public override int GetHighlightedSlotIndex()
        {
            // Equipment slots have no grid index; -1 is what CombineItems and Navigate rely on to
            // detect them.
            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                return base.GetHighlightedSlotIndex();
            }
            return -1;
        }

        /// <summary>
        /// Returns the bottom left corner of the current item's slot
        /// or the equipment slot, if the currentiItem is equipped
        /// </summary>
        /// <returns>The bottom left corner of the currently highlighted item's slot</returns>
        public override Vector2 GetSelectedSlotBottomLeft()
        {
            if ( SelectedEquipSlot == EquipableItemSlot.Unassigned )
            {
                // Bottom left of a grid cell from 1-based row and column, e.g. column 2, row 1
                // gives X = firstBoxPosition_.X + XBoxSpread + 5 and Y = firstBoxPosition_.Y + 95.
                return new Vector2( firstBoxPosition_.X + XBoxSpread * (selectedColumn_ - 1) + 5,
                                    firstBoxPosition_.Y + YBoxSpread * (selectedRow_ - 1) + 95 );
            }

            // Same 5 px and 95 px offsets as for grid cells, applied to the selected equipment
            // slot's corner.
            Vector2 borderOffset = new Vector2( 5, 95 );
            switch ( SelectedEquipSlot )
            {
                case EquipableItemSlot.Amulet:
                    return slotAmuletPosition_ + borderOffset;
                case EquipableItemSlot.Body:
                    return slotBodyPosition_ + borderOffset;
                case EquipableItemSlot.Boots:
                    return slotBootsPosition_ + borderOffset;
                case EquipableItemSlot.Head:
                    return slotHeadPosition_ + borderOffset;
                case EquipableItemSlot.Weapon:
                    return slotWeaponPosition_ + borderOffset;
                default:
                    return slotAmuletPosition_;
            }


        }
        #endregion

        #region Parent Methods

        public override void OnParentAdd()
        {
            // Shop and stash proximity and the mode are recomputed each time the screen is added,
            // so they reflect where the player stands now.
            base.OnParentAdd();

            canSell_ = PlayerState.PlayerNearShop();
            canPutInStash_ = PlayerState.PlayerNearStash( out stashType_ );

            // When both a shop and a stash are in reach, selling is switched off and the Y button
            // stashes.
            if ( canSell_ && canPutInStash_ )
            {
                canSell_ = false;
            }

            // Reopening the screen always starts in normal mode, even if it was left while
            // combining.
            Mode = InventoryMode.Normal;
        }

        public override void OnRemove()
        {
            base.OnRemove();
            // The inventory is sorted on every close, after the base removal logic.
            PlayerState.Player.Inventory.Sort();

            // Only a stash change triggers a save here; combining saves immediately in SelectItem
            // instead.
            if ( inventoryChanged_ )
            {
                SaveAll();
            }
        }

        #endregion

        private void SaveAll()
        {
            // Any exception from saving is caught and turned into the SavingErrorAlert flag rather
            // than propagated.
            try
            {
                SaveGame.SaveCharacterAndStash();
            }
            catch
            {
                StorageDeviceHandling.SavingErrorAlert = true;
            }
            // The flag is cleared whether or not the save succeeded, so OnRemove does not try the
            // same save again.
            inventoryChanged_ = false;
        }
    }
}
