/*
 * Covers the outer edges of the 1280x720 virtual screen with four panels so only the inner area
 * stays visible.
 */
using BpEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using Battlepaths.Creatures;
using Battlepaths.Items;
using Battlepaths.Util;

namespace Battlepaths.Screens.Drawers
{
	public class SafeAreaIndicator : Component
	{
		public Texture2D horizontalVisionBlocker_;
		public Texture2D verticalVisionBlocker_;

		protected override void Load()
		{
			base.Load();
			// The horizontal strips are 54 high and the vertical strips are 96 wide.
			horizontalVisionBlocker_ = BpGraphics.CreatePanelTexture(this.Parent.Engine.GraphicsDevice, 1280, 54);
			verticalVisionBlocker_ = BpGraphics.CreatePanelTexture(this.Parent.Engine.GraphicsDevice, 96, 720);
		}
		
		public override void Draw()
		{
			// The resolution matrix scales these fixed coordinates to the real back buffer.
			SpriteBatch.Begin(
			SpriteSortMode.BackToFront,
			BlendState.AlphaBlend,
			null,
			null,
			null,
			null,
			Resolution.GetTransformationMatrix());

			SpriteBatch.Draw(horizontalVisionBlocker_, new Vector2(0, 0), new Color(255, 255, 255, 255));
			// Starting at y=666, the bottom strip ends exactly at 720 (666+54).
			SpriteBatch.Draw(horizontalVisionBlocker_, new Vector2(0, 666), new Color(255, 255, 255, 255));
			SpriteBatch.Draw(verticalVisionBlocker_, new Vector2(0, 0), new Color(255, 255, 255, 255));
			// Starting at x=1184, the right strip ends exactly at 1280 (1184+96).
			SpriteBatch.Draw(verticalVisionBlocker_, new Vector2(1184, 0), new Color(255, 255, 255, 255));


			SpriteBatch.End();
		}
	}
}
