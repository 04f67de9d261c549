/*
 * Draws a full-screen help overlay made of pages that the player flips through, and closes the
 * hosting screen on request. The constructor stores the starting page, picks a random hint and
 * subscribes to the global keyboard, gamepad and mouse press events; OnRemove detaches those same
 * handlers. Load fetches the textures and fonts, and Draw paints the background, then the content
 * of the current page, then the hint line. The input handlers either call Parent.Exit or
 * ToggleView, which moves the current page forward and picks a new hint, so the next Draw shows
 * the new page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// A Component hosted by a parent screen; it reaches content through Parent.Engine and closes
    /// itself through Parent.Exit.
    /// </summary>
    public class HelpDrawer : Component
    {
        /// <summary>
        /// Private auto-property holding the page that Draw renders; it is set by the constructor
        /// and then changed only by ToggleView.
        /// </summary>
        private HelpPage currentHelpPage_ { set; get; }

        /// <summary>
        /// Textures stay null until Load runs, so Draw relies on Load having been called before the
        /// first frame.
        /// </summary>
        private Texture2D background_;
        private Texture2D gamepadMapping_;
        private Texture2D keyboardMapping_;
        private Texture2D effects_;
        private Texture2D rightShoulder_;
        private Texture2D battleInfoExample_;
        private Texture2D magicStone_;

        /// <summary>
        /// bigFont_ is used for page titles, section headers and the page counter; captionFont_ is
        /// used for every caption and description line.
        /// </summary>
        private SpriteFont bigFont_;
        private SpriteFont captionFont_;

        /// <summary>
        /// Hint text shown at the bottom of every page; it is re-rolled on construction and on each
        /// page change, not on every frame.
        /// </summary>
        private String hint_;


        /// <summary>
        /// The page passed in decides the first page shown; passing HelpPage.Loading shows the
        /// loading view, which ToggleView never leaves.
        /// </summary>
        public HelpDrawer(HelpPage helpPage)
        {
            currentHelpPage_ = helpPage;
            // Picks the hint before the first Draw so the hint line is never null while drawing.
            hint_ = SelectRandomHint();

            // GameState's input devices are global, so these subscriptions keep this drawer
            // reachable and receiving presses until OnRemove removes them.
            GameState.Keyboard.KeyPressed +=
                new InputEventHandler<Microsoft.Xna.Framework.Input.Keys, KeyboardState>
                (KeyPressDetected);

            GameState.Gamepad.ButtonPressed +=
                new InputEventHandler<Microsoft.Xna.Framework.Input.Buttons, GamePadState>
                (ButtonPressDetected);

            GameState.Mouse.ButtonPressed +=
                new InputEventHandler<MouseButtons, MouseState>
                (MouseButtonPressDetected);

        }

        /// <summary>
        /// Runs the base load first, then loads every asset through the parent engine's content
        /// manager by asset path.
        /// </summary>
        protected override void Load()
        {
            base.Load();
            // The background is drawn at the origin without scaling, so it must match the virtual
            // resolution used by the transform in Draw.
            background_ = Parent.Engine.Content.Load<Texture2D>("screens/HelpScreenBackground");
            gamepadMapping_= Parent.Engine.Content.Load<Texture2D>("screens/GamepadMapping");
            keyboardMapping_ = Parent.Engine.Content.Load<Texture2D>("screens/KeyboardMapping");
            effects_ = Parent.Engine.Content.Load<Texture2D>("spritesheets/effects");
            battleInfoExample_ = Parent.Engine.Content.Load<Texture2D>("screens/battleInfoExample");

            magicStone_ = Parent.Engine.Content.Load<Texture2D>("screens/magicStonesHelp");

            rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");

            bigFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
            captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
        }

        /// <summary>
        /// Draws in a single SpriteBatch pass: background, then the selected page's content, then
        /// the hint, all inside one Begin/End pair.
        /// </summary>
        public override void Draw()
        {
            base.Draw();
            // The resolution transform maps the fixed layout coordinates used below (for example
            // the title centered at x 640) onto the actual back buffer.
            SpriteBatch.Begin
                (SpriteSortMode.BackToFront, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            // Drawn first at the origin; every page draws its content over this background.
            SpriteBatch.Draw(background_, new Vector2(0, 0), Color.White);

            // Any HelpPage value without a case here draws only the background and the hint.
            switch (currentHelpPage_) 
            { 
                // The loading view reuses the control mapping image chosen by input device but
                // shows no page counter, because ToggleView does not page through it.
                case HelpPage.Loading: 
                    if (GameState.PlayerUsesGamepad)
                    {
                        SpriteBatch.Draw(gamepadMapping_, new Vector2(0, 0), Color.White);
                    }
                    else
                    {
                        SpriteBatch.Draw(keyboardMapping_, new Vector2(0, 0), Color.White);
                    }
                    // Title lines for all pages use bigFont_ centered on x 640 at y 44 through
                    // DrawCenteredText.
                    DrawCenteredText(bigFont_, "Loading Realm Data ...", 640, 44, Color.White);
                    break;

                // Page 1 of the 4-page cycle; the mapping image depends on
                // GameState.PlayerUsesGamepad, read on every frame.
                case HelpPage.KeyMapping:

                    if (GameState.PlayerUsesGamepad)
                    {
                        SpriteBatch.Draw(gamepadMapping_, new Vector2(0, 0), Color.White);
                    }
                    else
                    {
                        SpriteBatch.Draw(keyboardMapping_, new Vector2(0, 0), Color.White);
                    }
                    DrawCenteredText(bigFont_, "Controller Setup", 640, 44, Color.White);
                    // Each paged view draws "n/4" at (1075, 27) and the right-shoulder button icon
                    // scaled to 57x28 beside it as the hint for flipping pages.
                    SpriteBatch.DrawString(bigFont_, "1/4", new Vector2(1075, 27), Color.White);
                    SpriteBatch.Draw(rightShoulder_, new Rectangle(1135, 27, 57, 28), Color.White);

                    break;

                // Page 2 stacks attributes and stats in the left column and damage number samples
                // on the right.
                case HelpPage.General:

                    DrawCenteredText(bigFont_, "General Help", 640, 44, Color.White);
                    SpriteBatch.DrawString(bigFont_, "2/4", new Vector2(1075, 27), Color.White);
                    SpriteBatch.Draw(rightShoulder_, new Rectangle(1135, 27, 57, 28), Color.White);
                    DrawAttributeHelp();
                    DrawStatHelp();
                    DrawDamageHelp();
                    break;

                // Page 3 puts positive effects in the left column (x 90) and negative ones in the
                // right column (x 720), using the same row layout.
                case HelpPage.Effects:

                    DrawCenteredText(bigFont_, "Effects", 640, 44, Color.White);
                    SpriteBatch.DrawString(bigFont_, "3/4", new Vector2(1075, 27), Color.White);
                    SpriteBatch.Draw(rightShoulder_, new Rectangle(1135, 27, 57, 28), Color.White);
                    DrawGoodEnchantmentHelp();
                    DrawBadEnchantmentHelp();
                    break;

                // Page 4 shows the battle info example on the left and magic stone text on the
                // right.
                case HelpPage.BattleInfo:

                    DrawCenteredText(bigFont_, "Battle Info / Magic Stones", 640, 44, Color.White);
                    SpriteBatch.DrawString(bigFont_, "4/4", new Vector2(1075, 27), Color.White);
                    SpriteBatch.Draw(rightShoulder_, new Rectangle(1135, 27, 57, 28), Color.White);
                    DrawBattleInfoHelp();
                    DrawMagicStoneHelp();
                    break;

           }
            // The hint is drawn on every page, including the loading view, centered on x 640 at y
            // 682.
            DrawCenteredText(bigFont_, hint_, 640, 682, Color.Chartreuse);
            SpriteBatch.End();
        }

        /// <summary>
        /// Removes the three handlers added in the constructor; C# delegate removal matches on
        /// target and method, so the new delegate instances here remove the ones added earlier.
        /// </summary>
        public override void OnRemove()
        {
            base.OnParentExit();

            // Without these removals the global devices would keep calling this drawer's handlers
            // and its Parent after removal.
            GameState.Keyboard.KeyPressed -=
                new InputEventHandler<Microsoft.Xna.Framework.Input.Keys, KeyboardState>
                (KeyPressDetected);
            GameState.Gamepad.ButtonPressed -=
                new InputEventHandler<Microsoft.Xna.Framework.Input.Buttons, GamePadState>
                (ButtonPressDetected);
            GameState.Mouse.ButtonPressed -=
                new InputEventHandler<MouseButtons, MouseState>
                (MouseButtonPressDetected);
        }


        /// <summary>
        /// Draws two aligned columns: attribute names at x 80 and descriptions at x 275, both
        /// starting one header row below y 125.
        /// </summary>
        private void DrawAttributeHelp()
        {
            // Worked layout: the header sits at y 125, the first row at 125 + 22 + 10 = 157, and
            // Willpower at 157 + 4 * 22 = 245.
            int fromY = 125;
            int fromXAttr = 80;
            int fromXDescr = 275;

            int currentY = fromY;
            int spacing = 22;

            SpriteBatch.DrawString(bigFont_, "Attributes", new Vector2(fromXAttr, currentY), Color.White);
            // The extra 10 pixels separate the larger bigFont_ header from the caption rows.
            currentY += spacing + 10;

            SpriteBatch.DrawString(captionFont_, "Strength", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Endurance", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Dexterity", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Speed", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Willpower", new Vector2(fromXAttr, currentY), Color.Chartreuse);

            // Resets y so the description column starts on the same row as the first name; rows
            // pair up by drawing order.
            currentY = fromY;
            currentY += spacing + 10;
            SpriteBatch.DrawString(captionFont_, "increases physical damage", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "increases Hitpoints", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "increases Attack Rating and Armor Class", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "reduces Movement Cost ", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "increases the recharge rate of specials", new Vector2(fromXDescr, currentY), Color.White);
            // The description column has one more line than the name column, so this line lands at
            // y 267 under Willpower's description with no name beside it.
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "the special meter recharges with every strike", new Vector2(fromXDescr, currentY), Color.White);
         }


        /// <summary>
        /// Draws six rows for negative effects, each with a 60x60 icon at x 720 and a
        /// name/description pair at x 820.
        /// </summary>
        private void DrawBadEnchantmentHelp()
        {
            int fromY = 125;
            int fromXAttr = 720;
            int fromXDescr = 820;

            int currentY = fromY;
            // 80 pixels per row: rows start at y 125, 205, 285, 365, 445 and 525, leaving room for
            // the 60-pixel icon plus a gap.
            int spacing = 80;

          
            // The source rectangle selects an 80x80 cell in the effects sheet at x 0; the cell y
            // moves down 80 per effect (400 to 800 here), and the cell is scaled down to 60x60.
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY,60,60),
                new Rectangle(0, 400, 80, 80), Color.White);
            // The name sits 3 pixels below the row top and the description 28 pixels below it, so
            // both lines fit beside the icon.
            SpriteBatch.DrawString(captionFont_, "Irritation", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "decreases Dexterity", new Vector2(fromXDescr, currentY + 28), Color.White);


            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY,60,60),
                new Rectangle(0, 480, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Disease", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "decreases all attributes", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY,60,60),
                new Rectangle(0, 560, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Poison", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "deals poison damage over time", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY,60,60),
            new Rectangle(0, 640, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Sleep", new Vector2(fromXDescr, currentY+3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "while asleep, a creature is easier to hit", new Vector2(fromXDescr, currentY+28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 720, 80, 80), Color.White); ;
            SpriteBatch.DrawString(captionFont_, "Slow", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "slows down the creature", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 800, 80, 80), Color.White); ;
            SpriteBatch.DrawString(captionFont_, "Weaken", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "decreases Strength", new Vector2(fromXDescr, currentY + 28), Color.White);
   
        }

        /// <summary>
        /// Shows sample floating damage numbers, each with its damage-type color and a label 75
        /// pixels to the right; rows are 50 pixels apart from y 200.
        /// </summary>
        private void DrawDamageHelp()
        {
            int fromX = 900;
            int fromY = 200;
            int yOffset = fromY;
            int spacing = 50;
            int labelX = 75;

            // The four black copies offset by one pixel diagonally form an outline so the colored
            // number reads on any background.
            SpriteBatch.DrawString(captionFont_, "-37", new Vector2(fromX+1, yOffset+1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-37", new Vector2(fromX+1, yOffset-1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-37", new Vector2(fromX-1, yOffset+1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-37", new Vector2(fromX-1, yOffset-1), Color.Black);
            // The colored copy goes at the exact position, inside the outline; red here, cyan for
            // magical and fuchsia for poison below.
            SpriteBatch.DrawString(captionFont_, "-37", new Vector2(fromX, yOffset), Color.Red);
            SpriteBatch.DrawString(captionFont_, "Physical Damage", new Vector2(fromX + labelX, yOffset), Color.White);
            yOffset += spacing;
            SpriteBatch.DrawString(captionFont_, "-24", new Vector2(fromX + 1, yOffset + 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-24", new Vector2(fromX + 1, yOffset - 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-24", new Vector2(fromX - 1, yOffset + 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-24", new Vector2(fromX - 1, yOffset - 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-24", new Vector2(fromX, yOffset), Color.Cyan);
            SpriteBatch.DrawString(captionFont_, "Magical Damage", new Vector2(fromX + labelX, yOffset), Color.White);
            yOffset += spacing;
            SpriteBatch.DrawString(captionFont_, "-15", new Vector2(fromX + 1, yOffset + 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-15", new Vector2(fromX + 1, yOffset - 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-15", new Vector2(fromX - 1, yOffset + 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-15", new Vector2(fromX - 1, yOffset - 1), Color.Black);
            SpriteBatch.DrawString(captionFont_, "-15", new Vector2(fromX, yOffset), Color.Fuchsia);
            SpriteBatch.DrawString(captionFont_, "Poison Damage", new Vector2(fromX + labelX, yOffset), Color.White);
            yOffset += spacing;
        }

        /// <summary>
        /// Draws six rows for positive effects with the same spacing and text offsets as
        /// DrawBadEnchantmentHelp, placed at x 90 and x 190.
        /// </summary>
        private void DrawGoodEnchantmentHelp()
        {
            int fromY = 125;
            int fromXAttr = 90;
            int fromXDescr = 190;

            int currentY = fromY;
            int spacing = 80;

            // Icons come from the same 80x80 grid in the effects sheet: cell y 80, 160, 240 and
            // 320, then 960 and 1040 for the last two rows.
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 80, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Charge / Power Strike", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "increases physical damage", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 160, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Vitality", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "increases maximal Hitpoints", new Vector2(fromXDescr, currentY + 28), Color.White);


            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 240, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Accuracy", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "increases Attack Rating", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 320, 80, 80), Color.White);
            SpriteBatch.DrawString(captionFont_, "Haste / Lightning Speed", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "decreases Movement Cost", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 960, 80, 80), Color.White); ;
            SpriteBatch.DrawString(captionFont_, "Healing / Regeneration", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "heals the creature over time", new Vector2(fromXDescr, currentY + 28), Color.White);

            currentY += spacing;
            SpriteBatch.Draw(effects_, new Rectangle(fromXAttr, currentY, 60, 60),
                new Rectangle(0, 1040, 80, 80), Color.White); ;
            SpriteBatch.DrawString(captionFont_, "Eagle Eye", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);
            SpriteBatch.DrawString(captionFont_, "increases Attack Rating and critical hit chance", new Vector2(fromXDescr, currentY + 28), Color.White);

        }

        /// <summary>
        /// Draws the stats section below the attributes with the same two-column scheme at x 80 and
        /// x 275.
        /// </summary>
        private void DrawStatHelp()
        {
            // Starts at y 335, below the attribute block that ends near y 267; the header, then
            // rows from y 367 in steps of 22.
            int fromY = 335;
            int fromXAttr = 80;
            int fromXDescr = 275;

            int currentY = fromY;
            int spacing = 22;

            SpriteBatch.DrawString(bigFont_, "Stats", new Vector2(fromXAttr, currentY), Color.White);
            currentY += spacing + 10;

            SpriteBatch.DrawString(captionFont_, "Experience", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Hitpoints", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Damage", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;

            SpriteBatch.DrawString(captionFont_, "Attack Rating", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Armor Class", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Phys. Dmg. Abs.", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Movement Cost", new Vector2(fromXAttr, currentY), Color.Chartreuse);
            currentY += spacing;
            // Eight names but ten description lines: the Resistances name sits at y 521, and its
            // three descriptions fill y 521, 543 and 565.
            SpriteBatch.DrawString(captionFont_, "Resistances", new Vector2(fromXAttr, currentY), Color.Chartreuse);

            // Same reset as in DrawAttributeHelp so each description lines up with its name by
            // position in the sequence.
            currentY = fromY;
            currentY += spacing + 10;
            SpriteBatch.DrawString(captionFont_, "gained by killing hostile creatures", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "amount of damage you can take before dying", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "the amount of physical damage you deal", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "higher Attack Rating increases your chance to hit when attacking", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "higher Armor Class increases your chance to dodge an attack", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "the amount of physical damage that is absorbed by your current equipment", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "the lower the Movement Cost, the more turns you get", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Magic Resistance decreases the amount of damage taken from magic projectiles", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Curse Resistance decreases the chance to get cursed (slow, irritation, disease, weaken, sleep)", new Vector2(fromXDescr, currentY), Color.White);
            currentY += spacing;
            SpriteBatch.DrawString(captionFont_, "Poison Resistance decreases the chance to get poisoned and reduces poison damage", new Vector2(fromXDescr, currentY), Color.White);

        }

        /// <summary>
        /// Left column of page 4: a caption, the example image 50 pixels lower, then a multi-line
        /// description 170 pixels below the image's top.
        /// </summary>
        private void DrawBattleInfoHelp()
        {
            int fromY = 125;
            int fromXDescr = 80;

            int currentY = fromY;
            int spacing = 22;

            SpriteBatch.DrawString(captionFont_, "Battle Info", new Vector2(fromXDescr, currentY+3), Color.Chartreuse);
            currentY += 50;

            // Drawn at its own size, so the 170-pixel step after it assumes the image is no taller
            // than that.
            SpriteBatch.Draw(battleInfoExample_, new Vector2(80, currentY), Color.White);
            currentY += 170;

            // Lines are broken with explicit "\r\n" because DrawString does not wrap text;
            // widening a line means re-breaking it here.
            String description = "The battle info informs you about the current time progress \r\nduring battles and shows your chances to hit and to dodge.\r\n\r\n'Current Time Unit' is the current time in an ongoing battle.\r\nYour character's Movement Cost determines when you will \r\nget your next turn. \r\n\r\nThe second part of the battle info shows the hit chance of\r\nyour last attack, and the chance you had to dodge the last \r\ntime you were attacked.\r\n";
            SpriteBatch.DrawString(captionFont_, description, new Vector2(fromXDescr, currentY), Color.White);

            currentY += spacing;
        }


        /// <summary>
        /// Right column of page 4, from x 760: a caption with the stone image at a fixed (900,
        /// 122), a description, and a "More Help" block 325 pixels lower at y 450.
        /// </summary>
        private void DrawMagicStoneHelp()
        {
            int fromY = 125;
            int fromXDescr = 760;

            int currentY = fromY;

            // Positioned independently of fromXDescr and fromY, so moving the column means
            // updating this point as well.
            SpriteBatch.Draw(magicStone_, new Vector2(900, 122), Color.White);
            SpriteBatch.DrawString(captionFont_, "Magic Stones", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);

            String description = "\r\nDuring the game, you'll find magic stones like\r\nthe one displayed here.\r\nMagic stones can be used to enhance your \r\nequipment in different ways. Each stone has\r\na certain restriction on the kind of item it can\r\nbe combined with. In general, magic stones can't\r\nbe combined with unique items or Chaos items.\r\nYou can only combine magic stones with non-\r\nequipped items, so be sure to unequip your\r\nfavorite item before combining.\r\n";

            SpriteBatch.DrawString(captionFont_, description, new Vector2(fromXDescr, currentY + 20), Color.White);

            // Leaves room for the eleven-line description above; a longer description would
            // overlap the "More Help" block.
            currentY += 325;

            SpriteBatch.DrawString(captionFont_, "More Help", new Vector2(fromXDescr, currentY + 3), Color.Chartreuse);

            // The leading "\r\n" leaves an empty first line, so the text starts one line below the
            // offset of 20.
            String description2 = "\r\nThe ingame help only briefly covers the most\r\nimportant aspects of the game. Visit our\r\nhomepage http://studio.example to learn about the\r\ngame mechanics in more detail.";
            SpriteBatch.DrawString(captionFont_, description2, new Vector2(fromXDescr, currentY + 20), Color.White);
        }

        /// <summary>
        /// Builds the hint list on every call and returns one entry chosen through BpRandom.
        /// </summary>
        private String SelectRandomHint()
        {
           List<String> hints = new List<String>()
            {
                "Staying low on Speed will get you into trouble sooner or later...",
                "Raising Endurance early on will give you more Hitpoints",
                "High Willpower will allow you to activate two Skills simultaneously",
                "Dexterity improves your overall combat skill (Attack Rating and Armor Class)",
                "Higher Strength does not only increase your damage but allows for wearing more powerful items",
                "Activating Haste with maxed out Speed will make you up to 8 times faster than slow characters",
                "You can partially compensate for low Dexterity by learning Eagle Eye",
                "Don't flash onto islands if you can't swim...",
                "Eagle Eye combined with Charge and high Strength will maximize your overall damage",
                "Adventuring will help you get better loot",
                "When you get into trouble flash away, throw sleeping bombs, or summon a Jinn",
                "Dying will make you lose experience and gold",
                "Equipping or using an item will end your turn",
                "You can save your character by visiting the Stash",
                "Creatures will slightly heal themselves when you leave a map or when you respawn",
                "Replay easy maps if you feel you are not strong enough",
                "The alchemist heals you",
                "When not in combat, skip your turn to slowly heal yourself up to 2/3 of your maximum HP",
                "Resistances (Magic, Curse, Poison) are capped at 85%, Physical Absorption is capped at 66%",
                "When you miss often, increase your Attack Rating by raising Dexterity or by other means",
                "The Shared Stash is accessible for any profile and can be used to exchange items",
                "Each weapon skill yields different bonuses when wearing a weapon of the corresponding type",
                "Mastering the Bludgeon Skill will greatly increase the damage you do with bludgeons",
                "Mastering the Piercing Skill will increase the critical hit chance with piercing weapons",
                "Mastering the Sword Skill will increase your Armor Class when wearing a sword",
                "The first weapon skill to reach level 10 will become your specialized weapon skill",
                "Your specialized weapon skill can be trained up to level 20, all others up to level 9"
             };

           // The result is used directly as an index, so it must come back within 0 and
           // hints.Count - 1; the bounds are passed to BpRandom as given.
           int index = BpRandom.GetRandomInteger(0, hints.Count - 1);
           return hints[index];
        }


        /// <summary>
        /// Moves to the next page in the cycle KeyMapping, General, Effects, BattleInfo, then back
        /// to KeyMapping.
        /// </summary>
        private void ToggleView()
        {
            // A new hint is chosen even when the page does not change.
            hint_ = SelectRandomHint();

            // From Loading, or any page outside the cycle, no branch matches, so the page stays as
            // it is and only the hint changes.
            if (currentHelpPage_ == HelpPage.KeyMapping)
            {
                currentHelpPage_ = HelpPage.General;
            }
            else if (currentHelpPage_ == HelpPage.General)
            {
                currentHelpPage_ = HelpPage.Effects;
            }
            else if (currentHelpPage_ == HelpPage.Effects)
            {
                currentHelpPage_ = HelpPage.BattleInfo;
            }
            else if (currentHelpPage_ == HelpPage.BattleInfo)
            {
                currentHelpPage_ = HelpPage.KeyMapping;
            }


        }

        /// <summary>
        /// Start and Back both close the help through the parent; the right shoulder button flips
        /// pages. Only the first matching button in this order is handled per event.
        /// </summary>
        public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
        {
            // The sender is cast to GamepadDevice, so this handler expects to be raised only by
            // the gamepad device it was attached to in the constructor.
            GamepadDevice device = (GamepadDevice)sender;

            if (device.WasButtonPressed(Buttons.Start))
            {
                Parent.Exit();
            }
            else if (device.WasButtonPressed(Buttons.Back))
            {
                Parent.Exit();
            }
            else if (device.WasButtonPressed(Buttons.RightShoulder))
            {
                ToggleView();
            }
        }

        /// <summary>
        /// Escape and Enter close the screen and Tab pages forward.
        /// </summary>
        public void KeyPressDetected(object sender, InputDeviceEventArgs<Microsoft.Xna.Framework.Input.Keys, KeyboardState> e)
        {
            // Checks the device state rather than the event arguments, so a press event whose key
            // is not one of these three does nothing.
            var device = (KeyboardDevice)sender;

            if (device.WasKeyPressed(Keys.Escape))
            {
                Parent.Exit();
            }
            else if (device.WasKeyPressed(Keys.Enter))
            {
                Parent.Exit();
            }
            else if (device.WasKeyPressed(Keys.Tab))
            {
                ToggleView();
            }
        }      


        /// <summary>
        /// Any mouse press event leads here; the event arguments are ignored and the live mouse
        /// state decides whether to flip the page.
        /// </summary>
        public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
        {
            // Reads the current state directly from XNA's Mouse rather than from the event, so the
            // check reflects the moment the handler runs.
            MouseState currentMouseState = Mouse.GetState();
            // Only the primary button flips pages: the left button normally, or the right one when
            // GameState.SwappedMouseButtons is set. The mouse cannot close the help.
            if ((!GameState.SwappedMouseButtons && currentMouseState.LeftButton == ButtonState.Pressed) ||
                 (GameState.SwappedMouseButtons && currentMouseState.RightButton == ButtonState.Pressed))
            {
                ToggleView();
            }
        }
    }
}
