/*
 * Renders a detail panel for one item: title, requirement and description lines in tag-dependent
 * colors, and an optional buy or sell price. SetItem rebuilds the parallel string and color lists
 * and measures the panel only when the item changes or an update is forced. Draw repaints that
 * cached layout at TopLeft every frame. Load must run before the first SetItem, because measuring
 * uses the fonts it fetches.
 */
using System;
using System.Collections.Generic;
using BpEngine;
using Battlepaths.Items;
using Battlepaths.Creatures;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Battlepaths.Screens.Drawers
{
	public class ItemDetailsDrawer : Component
	{
		Item item_;
		/// <summary>
		/// Starts at 1 and is replaced by CalculatePanelSize with the widest measured line plus 50.
		/// </summary>
		int panelWidth_ = 1;
		int panelHeight_ = 1;

		Texture2D backgroundPanelBlack_;
		Texture2D backgroundPanelGreen_;

		List<string> descriptionStrings_;
		List<Color> descriptionStringColors_;
		SpriteFont font_;
		Player player_;
		PriceDisplay priceDisplay_;
		/// <summary>
		/// When set, Draw uses the green panel and DrawItemName puts an "(Equipped)" line above the
		/// name.
		/// </summary>
		public bool showEquippedHint_;
		SpriteFont titleFont_;

		// for drawing
		int lineCount_;
		int centerX_;
		/// <summary>
		/// Recomputed every Draw as TopLeft.Y + 25; DrawItemName may push it further down, which
		/// moves every later line too.
		/// </summary>
		int startY_;
		int ySpacing_ = 22;
		int maxLineWidth_ = 0;

		public bool HidePrice { get; set; }

		public Item Item {
			get { return item_; }
			set { item_ = value; }
		}

		public Vector2 TopLeft { get; set; }

		public ItemDetailsDrawer(PriceDisplay priceDisplay, bool showEquippedHint, Player player)
		{
			player_ = player;
			priceDisplay_ = priceDisplay;
			showEquippedHint_ = showEquippedHint;
		}

		#region IDrawable Members

		public override void Draw()
		{
			base.Draw();
			if (Item == null)
				return;

			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null,
							  Resolution.GetTransformationMatrix());

			Rectangle borderRectangle = new Rectangle((int)TopLeft.X, (int)TopLeft.Y,
													  panelWidth_, panelHeight_);
			if (showEquippedHint_)
				SpriteBatch.Draw(backgroundPanelGreen_, borderRectangle, Color.White);
			else
				SpriteBatch.Draw(backgroundPanelBlack_, borderRectangle, Color.White);

			centerX_ = (int)TopLeft.X + panelWidth_/2;
			startY_ = (int)TopLeft.Y + 25;

			if (Item != null)
			{
				// AddLine increments before drawing, so resetting to 0 puts the first description
				// line one spacing below the title.
				lineCount_ = 0;
				DrawItemName();
				for (int i = 0; i < descriptionStrings_.Count; i++) {
					AddLine(descriptionStrings_[i], descriptionStringColors_[i]);
				}

				// Print the price if necessary
				if (!HidePrice)
				{
					if (priceDisplay_ == PriceDisplay.ShowBuyPrice)
					{
						// Affordability is checked against PlayerState.Player's gold, not the
						// player_ passed to the constructor.
						if (Item.Price <= PlayerState.Player.Gold)
							AddLine("Buy for " + Item.Price + " Gold", Color.Chartreuse);
						else
							AddLine("Price " + Item.Price + " Gold", Color.Red);
					}
					else if (priceDisplay_ == PriceDisplay.ShowSellPrice)
					{
						// The int cast truncates: were the factor 0.5, a price of 15 would give 7.
						int sellPrice = (int)(Item.Price * Constants.ItemPriceSellFactor);
						AddLine("Sell for " + sellPrice + " Gold", Color.Chartreuse);
					}
				}
			}

			SpriteBatch.End();
		}

		protected override void Load()
		{
			font_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontNormal");
			titleFont_ = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontLarge");
			backgroundPanelBlack_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2);
			backgroundPanelGreen_ = BpGraphics.CreatePanelTexture(Parent.Engine.GraphicsDevice, 2, 2, new Color(0.1f, 0.2f, 0.1f, 0.8f));
		}

		#endregion

		public void SetItem(Item item)
		{
			SetItem(item, false);
		}

		public void SetItem(Item item, bool forceUpdate)
		{
			int resultingWidth;
			int resultingHeight;
			SetItem(item, out resultingWidth, out resultingHeight, forceUpdate);
		}

		public void SetItem(Item item, out int resultingWidth, out int resultingHeight)
		{
			SetItem(item, out resultingWidth, out resultingHeight, false);
		}

		public void SetItem(Item item, out int resultingWidth, out int resultingHeight, bool forceUpdate)
		{
			// A null item clears the drawer and reports a 0 by 0 size, so Draw returns early.
			if (item == null) {
				Item = null;
				resultingHeight = 0;
				resultingWidth = 0;
				return;
			}

			// The same reference without forceUpdate skips the rebuild and just reports the size
			// cached from the last measurement.
			if (item != Item || forceUpdate)
			{// if item is different than the one already set or we wnat to forcefully update it
				if (item != null)
				{
					this.Item = item;
					panelWidth_ = 1; // Force size calculation to begin from 1
					CreateDescriptionStrings();
					CalculatePanelSize();
				}
			}

			resultingWidth = panelWidth_;
			resultingHeight = panelHeight_;
		}

		/// <summary>
		/// Forces a rebuild for the current item so requirement lines and colors follow the
		/// player's current attributes; with no item it takes the null path and clears.
		/// </summary>
		public void Refresh() {
			panelWidth_ = 1;
			SetItem(Item, true);
		}

		public override void OnParentPush()
		{
			base.OnParentPush();
			Item = null;
		}

		/// <summary>
		/// Line n is drawn at startY_ + ySpacing_ * n, so the third line lands 66 units below
		/// startY_.
		/// </summary>
		void AddLine(string text, Color color) {
			lineCount_++;
			DrawCenteredText(font_, text, centerX_,
						   startY_ + ySpacing_*lineCount_, color);
		}

		void CalculatePanelSize()
		{
			// Height example: no equipped hint, three description lines and a shown price give 50
			// + 3*22 + 22 = 138.
			panelHeight_ = 50; // Padding
			maxLineWidth_ = (int)titleFont_.MeasureString(Item.Name).X;
			if (showEquippedHint_)
				panelHeight_ += (int)titleFont_.MeasureString("Equipped").Y;
			foreach (string line in descriptionStrings_)
			{
				panelHeight_ += ySpacing_;

				int lineWidth = (int)font_.MeasureString(line).X;
				if (lineWidth > maxLineWidth_)
					maxLineWidth_ = lineWidth;
			}
			if (priceDisplay_ != PriceDisplay.None && !HidePrice)
				panelHeight_ += ySpacing_;

			// Width is the widest of the title (in the title font) and the description lines, plus
			// 50; the price line is not measured.
			panelWidth_ = maxLineWidth_ + 50;
		}

		void CreateDescriptionStrings() 
		{
			descriptionStrings_ = new List<string>();
			descriptionStringColors_ = new List<Color>();

			Color requirementColor = Color.LightSeaGreen;
			requirementColor = Color.ForestGreen;

			// Add special criteria lines
			if (player_.Attributes.Level < Item.RequiredLevel || GameState.ShowRequirements)
			{
				if (player_.Attributes.Level < Item.RequiredLevel) {
					descriptionStrings_.Add("Required Level " + Item.RequiredLevel.ToString());
					descriptionStringColors_.Add(Color.Red);
				} else {
					descriptionStrings_.Add("Required Level " + Item.RequiredLevel.ToString());
					descriptionStringColors_.Add(requirementColor);
				}
			}

			if (player_.Attributes.Strength < Item.RequiredStrength || GameState.ShowRequirements)
			{
				if (player_.Attributes.Strength < Item.RequiredStrength) {
					descriptionStrings_.Add("Required Strength " + Item.RequiredStrength.ToString());
					descriptionStringColors_.Add(Color.Red);
				} else if (Item.RequiredStrength > 0) {
					descriptionStrings_.Add("Required Strength " + Item.RequiredStrength.ToString());
					descriptionStringColors_.Add(requirementColor);
				}
			}
			if (player_.Attributes.Dexterity < Item.RequiredDexterity || GameState.ShowRequirements)
			{
				if (player_.Attributes.Dexterity < Item.RequiredDexterity) {
					descriptionStrings_.Add("Required Dexterity " + Item.RequiredDexterity.ToString());
					descriptionStringColors_.Add(Color.Red);
				} else if (Item.RequiredDexterity > 0) {
					descriptionStrings_.Add("Required Dexterity " + Item.RequiredDexterity.ToString());
					descriptionStringColors_.Add(requirementColor);
				}
			}

			// Add the desciption vars of the item, colored by their tag.
			foreach (string line in Item.DescriptionStrings)
			{
				// Tags are tested in this order, and Substring drops the tag's length from the
				// front: 7 characters for [magic] and [prime], 8 for [master].
				if (line.Contains("[magic]")) {
					descriptionStrings_.Add(line.Substring(7));
					descriptionStringColors_.Add(Color.DodgerBlue);
				} else if (line.Contains("[prime]")) {
					descriptionStrings_.Add(line.Substring(7));
					descriptionStringColors_.Add(Color.LightSteelBlue);
				} else if (line.Contains("[master]")) {
					descriptionStrings_.Add(line.Substring(8));
					descriptionStringColors_.Add(Color.CornflowerBlue);
				} else {	
					descriptionStrings_.Add(line);
					descriptionStringColors_.Add(Color.White);
				}
			}
		}

		void DrawItemName()
		{
			Color color = Item.GetColor();
			if (showEquippedHint_) {
				DrawCenteredText(titleFont_, "(Equipped)", centerX_, startY_, Color.LightCyan);
				// The 27-unit shift lasts for the rest of this Draw, pushing the name and every
				// AddLine row below the "(Equipped)" caption.
				startY_ += 27;
				DrawCenteredText(titleFont_, Item.Name, centerX_, startY_, color);
			} else
				DrawCenteredText(titleFont_, Item.Name, centerX_, startY_, color);
		}
	}
}
