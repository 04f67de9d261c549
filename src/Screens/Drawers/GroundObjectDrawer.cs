/*
 * Draws the animated fluid objects that lie within the playfield's visible area. Each one is
 * placed relative to the screen's top-left tile, using sprite sheets loaded through the engine's
 * content manager.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;
using Battlepaths.Objects;

namespace Battlepaths.Screens.Drawers
{
	public class GroundObjectDrawer : AnimationDrawerBase
	{
		private Texture2D objectSprites_;
		private Texture2D overgrowSprites_;

		public List<List<Tile>> TilesToDraw { get; set; }

		protected override void Load()
		{
			base.Load();
			objectSprites_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/objects");
			overgrowSprites_ = Parent.Engine.Content.Load<Texture2D>("Spritesheets/overgrow");
		}

		public void DrawObjects(Playfield playfield)
		{
			SpriteBatch.Begin();

			Objects.ObjectBase obj = null;
			IntTupel topLeft = playfield.ScreenUpperLeft;
			IntTupel bottomRight = playfield.ScreenLowerRight;

			IntTupel objScreenPosition = null;
			// Object locations are requested only for the visible rectangle bounded by the two
			// screen corners.
			List<ObjectLocation> objectLocations = playfield.ObjectManager.GetObjectLocations(topLeft, bottomRight);

			// Draw non-blocking objects
			foreach (ObjectLocation objLocation in objectLocations)
			{
				obj = objLocation.Object;

				// Only objects that have an animation and are Fluid get drawn here; every other
				// entry in the list is skipped.
				if (obj.Animation != null && obj is Fluid)
				{
					// Subtracting the top-left tile turns the map position into a viewport tile
					// offset; an object at map (12, 7) with top-left (10, 5) lands in cell (2, 2).
					objScreenPosition = objLocation.Position - topLeft;

					Rectangle destRect = GetObjectRectangle(objScreenPosition, obj.Animation);
					DrawAnimationSprite(obj.Animation, destRect, SpriteEffects.None, Color.White);
				}
			}

			SpriteBatch.End();
		}

	}
}
