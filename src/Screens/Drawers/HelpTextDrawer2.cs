/*
 * Draws another help page with the same frame as the attribute page (background, title, page
 * marker, shoulder-button image, random hint) plus two columns of effect icons, each with a name
 * and a description. Every icon is cut from an 80-pixel cell in the first column of one sprite
 * sheet and drawn scaled to 60 by 60. The hint is chosen once in the constructor. Load fills the
 * texture and font fields, and Draw, which runs inside a single Begin/End pair, depends on them
 * being loaded first.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BpEngine;

using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
	/// <summary>
	/// Holds the same fields as HelpTextDrawer plus the effects sprite sheet.
	/// </summary>
	public class HelpTextDrawer2 : Component
	{
		private Texture2D background_;
    /// <summary>
    /// Effect icons sit in the sheet's first column in 80-pixel cells, and the draw helpers select
    /// them by row number.
    /// </summary>
    private Texture2D effects_;
		private Texture2D rightShoulder_;
		private SpriteFont bigFont_;
		private SpriteFont captionFont_;
		private string hint_;
		private string title_;

    public HelpTextDrawer2(string title)
    {
      title_ = title;
      // Safe to call before Load because picking a hint needs no content.
      hint_ = SelectRandomHint();
    }

		protected override void Load()
		{
			base.Load ();
      background_ = Parent.Engine.Content.Load<Texture2D>("screens/HelpScreenBackground");
      // Both enchantment helpers read their icons from this sheet.
      effects_ = Parent.Engine.Content.Load<Texture2D>("spritesheets/effects");
      rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");
			bigFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
			captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
    }

		public override void Draw()
		{
			base.Draw();
			SpriteBatch.Begin();
      SpriteBatch.Draw(background_, new Vector2(0,0), Color.White);
      DrawCenteredText(bigFont_, title_, 640, 44, Color.White);
      // 027 is decimal 27, matching the button image's top edge.
      SpriteBatch.DrawString(bigFont_, "3/3", new Vector2(1075,027), Color.White);
      SpriteBatch.Draw(rightShoulder_, new Rectangle(1135,027,57,28), Color.White);
      DrawCenteredText(bigFont_, hint_, 640, 682, Color.Chartreuse);

      // Bad effects fill the right column, starting at x 720, and good effects fill the left
      // column at x 90. Both columns start at y 125.
      this.DrawBadEnchantmentHelp();
			this.DrawGoodEnchantmentHelp();

			SpriteBatch.End();
		}

		private void DrawBadEnchantmentHelp()
		{
			// Each row is 80 pixels tall: the icon sits at (tab1, curry), with the name at curry +
			// 3 and the description at curry + 28 beside it at tab2. This gives rows at 125, 205,
			// 285, 365, 445 and 525.
			int y = 125;
			int tab1 = 720;
			int tab2 = 820;
			int curry = y;
			int yincr = 80;
      // The source rectangle picks sheet row 5: y = 5 * 80 = 400, an 80 by 80 cell at x 0, scaled
      // down into the 60 by 60 destination.
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,5*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Irritation", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "decreases Dexterity", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      // Sheet rows 6 through 10 follow in order, so the sheet's row order must match the labels
      // here.
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,6*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Disease", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "decreases all attributes", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,7*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Poison", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "deals poison damage over time", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,8*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Sleep", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "while asleep, a creature is easier to hit", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,9*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Slow", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "slows down the creature", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,10*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Weaken", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "decreases Strength", new Vector2(tab2,curry+28), Color.White);
		}

		private void DrawGoodEnchantmentHelp()
		{
			int y = 125;
			// Same row layout as the bad column, moved to the left edge with the text 100 pixels
			// right of the icon.
			int tab1 = 90;
			int tab2 = 190;
			int curry = y;
			int yincr = 80;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,1*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Charge / Power Strike", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "increases physical damage", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,2*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Vitality", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "increases maximal Hitpoints", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,3*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Accuracy", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "increases Attack Rating", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,4*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Haste / Lightning Speed", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "decreases Movement Cost", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      // Jumps from sheet row 4 to row 12 (y 960). Rows 5 to 10 belong to the bad column, and this
      // page draws nothing from row 0 or row 11.
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,12*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Healing / Regeneration", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "heals the creature over time", new Vector2(tab2,curry+28), Color.White);
			curry += yincr;
      SpriteBatch.Draw(effects_, new Rectangle(tab1,curry,60,60), new Rectangle(0,13*80,80,80), Color.White);
			SpriteBatch.DrawString(captionFont_, "Eagle Eye", new Vector2(tab2,curry+3), Color.Chartreuse);
			SpriteBatch.DrawString(captionFont_, "increases Attack Rating and critical hit chance", new Vector2(tab2,curry+28), Color.White);
		}

		/// <summary>
		/// Same 19-hint list as in HelpTextDrawer, so an edited hint has to be changed in both
		/// classes to keep the pages consistent.
		/// </summary>
		private string SelectRandomHint()
		{
      var hints = new List<string>();
			hints.Add("Staying low on Speed will get you into trouble sooner or later...");
			hints.Add("Raising Endurance early on will give you more Hitpoints");
			hints.Add("High Willpower will allow you to activate two Skills simultaneously");
			hints.Add("Dexterity improves your overall combat skill (Attack Rating and Armor Class)");
			hints.Add("Higher Strength does not only increase your damage but allows for wearing more powerful items");
			hints.Add("Activating Haste with maxed out Speed will make you up to 8 times faster than slow characters");
			hints.Add("You can partially compensate for low Dexterity by learning Eagle Eye");
			hints.Add("Don't flash onto islands if you can't swim...");
			hints.Add("Eagle Eye combined with Charge and high Strength will maximize your overall damage");
			hints.Add("Adventuring will help you get better loot");
			hints.Add("When you get into trouble flash away, throw sleeping bombs, or summon a Jinn");
			hints.Add("Dying will make you loose experience and gold");
			hints.Add("Equipping or using an item will end your turn");
			hints.Add("You can save your character by visiting the Stash");
			hints.Add("Creatures will slightly heal themselves when you leave a map or when you respawn");
			hints.Add("Replay easy maps if you feel you are not strong enough");
			hints.Add("The alchemist heals you");
			hints.Add("When not in combat, skip your turn to slowly heal yourself up to 2/3 of your maximum HP");
			hints.Add("Resistances (Magic, Curse, Poison) are capped at 85%, Physical Resistance is capped at 66%");

      // Passes 0 and 18, the first and last index of the 19 hints, as the range.
      int randomIndex = BpRandom.GetRandomInteger(0, hints.Count - 1);
      return hints[randomIndex];
		}
	}
}
