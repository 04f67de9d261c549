/*
 * A drawable component holding a settable text string; each Draw loads the debug font through the
 * engine's content manager, then opens and closes a sprite batch under the resolution transform.
 */
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Battlepaths.Creatures;
using Battlepaths;
using Battlepaths.Screens;

namespace Battlepaths.Screens
{
	public class DebugTexter : Component
	{
		public string DebugText {
			get;
			set;
		}

		public override void Draw()
		{
			SpriteFont font = Parent.Engine.Content.Load<SpriteFont>("Fonts/DebugText");

			// Begin must be matched by the End below before this SpriteBatch can begin again.
			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

			SpriteBatch.End();
		}
	}
}
