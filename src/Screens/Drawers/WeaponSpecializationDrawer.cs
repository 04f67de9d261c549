/*
 * Draws the weapon skills screen from a WeaponSpecializer. The screen has a centred background
 * panel and a caption. For each of four weapon categories it shows a level line, a progress bar
 * and a block of bonus text. Every Draw call reads levels, the specialized category, bonus
 * enchantments and progress straight from the specializer, so the screen reflects current values
 * without any state of its own. Load must run first, because it creates the textures and computes
 * the panel position used for drawing.
 */
#region

using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Items;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

#endregion

namespace Battlepaths.Screens.Drawers
{
    class WeaponSpecializationDrawer : Component
    {
        public WeaponSpecializationDrawer(WeaponSpecializer weaponSpecializer)
        {
            weaponSpecializer_ = weaponSpecializer;
        }

        protected override void Load()
        {
            background_ = Parent.Engine.Content.Load<Texture2D>("screens/inventoryBackground");
            rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");
            font_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
            captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
            smallFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontNormal");

            // The border is generated at 500x40. The progress bar's inner area is derived from
            // this size. The two 10x10 panels are only stretched into rectangles, so their own
            // size does not matter.
            progressBarBorder_ = BpGraphics.CreateBorderTexture(Parent.Engine.GraphicsDevice, 500, 40, Color.GhostWhite);
            // An alpha of 80 out of 255 keeps the blue fill translucent over the dark
            // half-transparent background.
            progressBarForeground_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 10, 10, new Color(68, 110, 153, 80));
            progressBarBackground_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 10, 10, new Color(0, 0, 0, 0.5f));

            // Centres the background panel in the viewport. Only the caption and the text's x
            // coordinate follow this position; the bars and level lines use fixed screen y values.
            screenTopLeft_ = new Vector2((Constants.ViewportWidth - background_.Width) / 2, (Constants.ViewportHeight - background_.Height) / 2);
            // Level lines start 55 pixels right of the panel's left edge.
            textLeft_ = screenTopLeft_.X + 55;
        }

        public override void Draw()
        {
            SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

            DrawBackground();
            DrawCaptions();
            DrawSkillOverview();

            SpriteBatch.End();
        }

        private void DrawBackground()
        {
            SpriteBatch.Draw(background_, screenTopLeft_, Color.White);

            SpriteBatch.Draw(rightShoulder_, new Rectangle((int)screenTopLeft_.X + 750, (int)screenTopLeft_.Y + 27, 57, 23), Color.White);

            // x = 520 is the horizontal centre used for the caption.
            DrawCenteredText(captionFont_, "Weapon Skills", 520, (int)screenTopLeft_.Y + 40, Color.Khaki);
        }

        private void DrawCaptions()
        {
            // Each level line gets " (specialized)" appended only for the category the specializer
            // reports as specialized. At most one line carries it.
            var swordLevel = weaponSpecializer_.GetLevel(WeaponCategory.Sword);
            string swordStr = "Sword - Level " + swordLevel.ToString();
            if (weaponSpecializer_.SpecializedCategory == WeaponCategory.Sword)
                swordStr = swordStr + " (specialized)";

            var axeLevel = weaponSpecializer_.GetLevel(WeaponCategory.Axe);
            string axeStr = "Axe - Level " + axeLevel.ToString();
            if (weaponSpecializer_.SpecializedCategory == WeaponCategory.Axe)
                axeStr = axeStr + " (specialized)";

            var bludgeonLevel = weaponSpecializer_.GetLevel(WeaponCategory.Bludgeon);
            string bludgeonStr = "Bludgeon - Level " + bludgeonLevel.ToString();
            if (weaponSpecializer_.SpecializedCategory == WeaponCategory.Bludgeon)
                bludgeonStr = bludgeonStr + " (specialized)";

            var piercingLevel = weaponSpecializer_.GetLevel(WeaponCategory.Piercing);
            string piercingStr = "Piercing - Level " + piercingLevel.ToString();
            if (weaponSpecializer_.SpecializedCategory == WeaponCategory.Piercing)
                piercingStr = piercingStr + " (specialized)";

            // The y values 185, 295, 405 and 515 are 110 apart, the same step as in
            // DrawSkillOverview. Each line therefore sits 30 pixels above its bar, since the first
            // bar is at y = 215.
            SpriteBatch.DrawString(font_, swordStr, new Vector2(textLeft_, 185), Color.Khaki);
            SpriteBatch.DrawString(font_, axeStr, new Vector2(textLeft_, 295), Color.Khaki);
            SpriteBatch.DrawString(font_, bludgeonStr, new Vector2(textLeft_, 405), Color.Khaki);
            SpriteBatch.DrawString(font_, piercingStr, new Vector2(textLeft_, 515), Color.Khaki);
        }

        private void DrawSkillOverview()
        {
            // Bars sit at fixed screen positions starting at (145, 215), each one 110 pixels below
            // the last.
            Vector2 pos = new Vector2(145, 215);
            int offset = 110;

            DrawSkillInfo(pos, WeaponCategory.Sword);
            pos.Y += offset;
            DrawSkillInfo(pos, WeaponCategory.Axe);
            pos.Y += offset;
            DrawSkillInfo(pos, WeaponCategory.Bludgeon);
            pos.Y += offset;
            DrawSkillInfo(pos, WeaponCategory.Piercing);
        }

        private void DrawSkillInfo(Vector2 topLeft, WeaponCategory category)
        {
            // Bonus text is placed 555 pixels to the right of and 15 pixels above the bar. For the
            // sword bar at (145, 215) that gives (700, 200).
            Vector2 bonusPos = new Vector2(555, -15);
            var bonusEnch = weaponSpecializer_.GetBonusEnchantments(category);
            // A non-empty list is expected to hold at least two entries. The first supplies the
            // attack rating, armor class and damage values; the second supplies critical chance.
            if (bonusEnch.Count > 0)
            {
                var bonusEnchant1 = bonusEnch[0];
                var bonusEnchant2 = bonusEnch[1];
                DrawBonusDetails(topLeft + bonusPos, bonusEnchant1.Stats, bonusEnchant2.Stats, category);
            }
            else
                DrawNoBonus(topLeft + bonusPos);

            // The value is multiplied by the inner bar width, so it is used as a fraction from 0
            // to 1. A value of 0.5 fills 246 of 492 pixels.
            var percentage = weaponSpecializer_.GetProgressPercentage(category);
            DrawProgressBar(topLeft, percentage);
        }

        private void DrawProgressBar(Vector2 topLeft, float percentage)
        {
            SpriteBatch.Draw(progressBarBorder_, topLeft, Color.White);

            // Insets 4 pixels on every side so the border stays visible: the 500x40 border leaves
            // a 492x32 interior.
            Rectangle target = new Rectangle((int)topLeft.X + 4, (int)topLeft.Y + 4, progressBarBorder_.Width - 8, progressBarBorder_.Height - 8);
            SpriteBatch.Draw(progressBarBackground_, target, Color.White);

            // The filled width is truncated to whole pixels.
            Rectangle targetFore = new Rectangle((int)topLeft.X + 4, (int)topLeft.Y + 4, (int)((progressBarBorder_.Width - 8) * percentage), progressBarBorder_.Height - 8);
            SpriteBatch.Draw(progressBarForeground_, targetFore, Color.White);

        }
        private void DrawBonusDetails(Vector2 topLeft, Stats bonusStats1, Stats bonusStats2, WeaponCategory category)
        {
            // The first three stats are shown as the amount above 100, so an AR of 115 reads "+
            // 15%". Critical chance is shown as stored.
            var arBonus = "Attack Rating + " + (bonusStats1.AR - 100).ToString() + "%";
            var acBonus  = "Armor Class + " + (bonusStats1.AC - 100).ToString() + "%";
            var dmgBonus = "Damage + " + (bonusStats1.DmgMin - 100).ToString() + "%";
            var critBonus = "Critical Hit Chance + " + bonusStats2.ChanceCritical.ToString() + "%";

            // Each category shows its own set of lines, each 25 pixels below the last: sword shows
            // AR, damage and AC; axe shows AR, damage and crit; piercing shows AR, crit and AC.
            // Any category not listed draws no bonus text.
            switch (category){

                case WeaponCategory.Sword:
                    SpriteBatch.DrawString(smallFont_, arBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, dmgBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, acBonus, topLeft, Color.GhostWhite);
                break;

                case WeaponCategory.Axe:
                    SpriteBatch.DrawString(smallFont_, arBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, dmgBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, critBonus, topLeft, Color.GhostWhite);
                break;

                case WeaponCategory.Bludgeon:
                    // Bludgeon has only two lines, so it starts 12 pixels lower, about half a line
                    // step, to centre them in the three-line space.
                    topLeft.Y += 12;
                    SpriteBatch.DrawString(smallFont_, arBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, dmgBonus, topLeft, Color.GhostWhite);
                break;

                case WeaponCategory.Piercing:
                    SpriteBatch.DrawString(smallFont_, arBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, critBonus, topLeft, Color.GhostWhite);
                    topLeft.Y += 25;
                    SpriteBatch.DrawString(smallFont_, acBonus, topLeft, Color.GhostWhite);
                break;
            
            }
        }
        // draw it the same way as with a bonus, just add an offset
        private void DrawNoBonus(Vector2 topLeft)
        {
            // One 25-pixel step puts the text on the middle of the three bonus lines.
            topLeft.Y += 25;
            SpriteBatch.DrawString(smallFont_, "No Bonus", topLeft, Color.GhostWhite);
        }

        private SpriteFont font_;
        private SpriteFont captionFont_;
        private SpriteFont smallFont_;


        private Texture2D background_;
        private Texture2D rightShoulder_;
        private Texture2D progressBarBorder_;
        private Texture2D progressBarBackground_;
        private Texture2D progressBarForeground_;

        private Vector2 screenTopLeft_;

        private float textLeft_;
        private WeaponSpecializer weaponSpecializer_;
    }
}
