/*
 * Draws one full-screen help page in a single SpriteBatch pass: a background, a title, a page
 * marker with a shoulder-button image, a hint line, and three blocks explaining attributes, stats
 * and damage colours. The hint is picked at random once in the constructor, so it stays fixed for
 * the life of the instance even though Draw runs every frame. Load fills the texture and font
 * fields from the engine's content manager and Draw reads them, so Load has to run before the
 * first Draw. Every position is a hard-coded pixel coordinate.
 */
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using BpEngine;

using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
	/// <summary>
	/// Title and hint are set at construction and textures and fonts in Load; nothing changes them
	/// afterwards.
	/// </summary>
	public class HelpTextDrawer : Component
	{
		private Texture2D background_;
		private Texture2D rightShoulder_;
		private SpriteFont bigFont_;
		private SpriteFont captionFont_;
		/// <summary>
		/// Holds the one hint this instance shows, so the same line appears on every frame until a
		/// new drawer is created.
		/// </summary>
		private string hint_;
		private string title_;

    public HelpTextDrawer(string title)
    {
      title_ = title;
      // Works before Load because SelectRandomHint needs no loaded content.
      hint_ = SelectRandomHint();
    }

		protected override void Load()
		{
			base.Load ();
      // Paths are relative to the content root; XNA's ContentManager throws if an asset cannot be
      // found, so a wrong path fails here rather than in Draw.
      background_ = Parent.Engine.Content.Load<Texture2D>("screens/HelpScreenBackground");
      rightShoulder_ = Parent.Engine.Content.Load<Texture2D>("Graphics/Buttons/xboxControllerRightShoulder");
			bigFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontXL");
			captionFont_ = Parent.Engine.Content.Load<SpriteFont>("fonts/BoldFontLarge");
    }

		public override void Draw()
		{
			base.Draw();
			// Every draw call below, including those in the three helpers, must sit between this
			// Begin and the End at the bottom. The background goes first so all later text lands
			// on top of it.
			SpriteBatch.Begin();
      SpriteBatch.Draw(background_, new Vector2(0,0), Color.White);
      DrawCenteredText(bigFont_, title_, 640, 44, Color.White);
      // The literal 027 is plain decimal 27 in C#, so the page marker and the button image share
      // the same top edge. The image is stretched into a 57 by 28 rectangle.
      SpriteBatch.DrawString(bigFont_, "2/3", new Vector2(1075,027), Color.White);
      SpriteBatch.Draw(rightShoulder_, new Rectangle(1135,027,57,28), Color.White);
      // Drawn at y 682, below all three help blocks, in the same colour as the row labels.
      DrawCenteredText(bigFont_, hint_, 640, 682, Color.Chartreuse);

      // The helpers only issue draw calls and rely on the Begin above and the End below.
      this.DrawAttributeHelp();
			this.DrawStatHelp();
			this.DrawDamageHelp();

			SpriteBatch.End();
		}

		public void DrawAttributeHelp()
		{
			// The header uses bigFont_, so it gets 10 extra pixels before the first row; after
			// that, rows are yincr apart.
			int y = 125;
			int tab1 = 80;
			int tab2 = 275;
			int curry = y;
			int yincr = 22;
			// Worked positions: the header sits at 125, the first label at 125 + 32 = 157, then
			// 179, 201 and 223, and Willpower at 245.
			SpriteBatch.DrawString(bigFont_, "Attributes", new Vector2(tab1,curry), Color.White); curry += (yincr+10);
			SpriteBatch.DrawString(captionFont_, "Strength", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Endurance", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Dexterity", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Speed", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Willpower", new Vector2(tab1,curry), Color.Chartreuse);

      // Resetting curry and applying the same header gap puts each description in column tab2 on
      // the same y as its label. The two lists must keep the same order to stay paired.
      curry = y;
      curry += yincr+10;
      SpriteBatch.DrawString(captionFont_, "increases physical damage", new Vector2(tab2,curry), Color.White); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "increases Hitpoints", new Vector2(tab2,curry), Color.White); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "increases Attack Rating and Armor Class", new Vector2(tab2,curry), Color.White); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "reduces Movement Cost ", new Vector2(tab2,curry), Color.White); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "reduces regeneration time of specials", new Vector2(tab2,curry), Color.White);
		}

    private void DrawDamageHelp()
    {
      // The label column starts at 975, 75 pixels right of the sample numbers.
      int col1 = 900;
      int col2_2 = col1+75;

      int y = 200;
      int curry = y;
      int yincr = 50;

      // Each sample number is drawn four times in black at one-pixel diagonal offsets and then
      // once in colour at the exact spot, which gives it an outline. The coloured copy must come
      // last so that it covers the black ones.
      string damageStr = "-37";
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry-1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry-1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1, curry), Color.Red);
      SpriteBatch.DrawString(captionFont_, "Physical Damage", new Vector2(col2_2, curry), Color.White);
      // Rows are 50 pixels apart, at y 200, 250 and 300.
      curry += yincr;

      damageStr = "-24";
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry-1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry-1), Color.Black);
      // Same outline pattern as above; only the string and the final colour change from row to
      // row.
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1, curry), Color.Cyan);
      SpriteBatch.DrawString(captionFont_, "Magical Damage", new Vector2(col2_2, curry), Color.White);
      curry += yincr;

      damageStr = "-15";
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1+1, curry-1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry+1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1-1, curry-1), Color.Black);
      SpriteBatch.DrawString(captionFont_, damageStr, new Vector2(col1, curry), Color.Fuchsia);
      SpriteBatch.DrawString(captionFont_, "Poison Damage", new Vector2(col2_2, curry), Color.White);
      curry += yincr;
    }

    public void DrawStatHelp()
    {
			// Starts 90 pixels below the last attribute row at 245.
			int y = 335;
			int tab1 = 80;
			int tab2 = 275;
			int curry = y;
			int yincr = 22;
      // Labels land at 367, 389, 411, 433, 455 and 477, and Resistances at 499.
      SpriteBatch.DrawString(bigFont_, "Stats", new Vector2(tab1,curry), Color.White); curry += (yincr+10);
      SpriteBatch.DrawString(captionFont_, "Experience", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Hitpoints", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Damage", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Attack Rating", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Armor Class", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Movement Cost", new Vector2(tab1,curry), Color.Chartreuse); curry += yincr;
      SpriteBatch.DrawString(captionFont_, "Resistances", new Vector2(tab1,curry), Color.Chartreuse);

      // Nine descriptions follow seven labels. The first seven pair with labels, so Magic
      // Resistance lines up with Resistances at 499, and the curse and poison lines continue below
      // it at 521 and 543 without labels.
      curry = y;
      curry += yincr+10;
			SpriteBatch.DrawString(captionFont_, "gained by killing hostile creatures", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "amount of damage you can take before dying", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "the amount of physical damage you deal", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "determines the chance to hit a hostile creature", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "reduces the chance to get hit", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "the lower the Movement Cost, the more turns you get", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Magic Resistance decreases the amount of damage taken from magic projectiles", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Curse Resistance decreases the chance to get cursed (slow, irritation, disease, weaken, sleep)", new Vector2(tab2,curry), Color.White); curry += yincr;
			SpriteBatch.DrawString(captionFont_, "Poison Resistance decreases the chance to get poisoned and reduces poison damage", new Vector2(tab2,curry), Color.White);
		}

		/// <summary>
		/// Builds the 19-entry list afresh on each call; it is called only from the constructor.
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

      // Passes the first and last valid index, 0 and 18 for the 19 hints, as the range.
      int randomIndex = BpRandom.GetRandomInteger(0, hints.Count - 1);
      return hints[randomIndex];
		}
	}
}
