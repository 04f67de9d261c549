/*
 * An overlay component that lets the player move a selection cursor across the visible tiles with
 * the arrow keys or D-pad. It marks the cursor tile as valid or blocked and shows pathfinder
 * distances around it. The constructor starts the cursor at the player's screen cell, computes the
 * grid once, sets PlayerSelectingTile and subscribes to input; Quit undoes all of this and removes
 * the component. Each move reruns the Pathfinder centered on the cursor, and Draw reads
 * tileLocations_ to print distances: green for cells on the marked path, grey for the rest.
 */
using Battlepaths.Creatures;

using BpEngine;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Battlepaths.Screens.Drawers
{
	public class PathDrawer : Component
	{
		private const int RADIUS = 13;
		/// <summary>
		/// DIAMETER is 2 * RADIUS + 1, the side length of the grid centered on the cursor. CENTER
		/// is that grid's middle index.
		/// </summary>
		private const int DIAMETER = 27;
		private const int CENTER = 13;

		private Texture2D tileSelectorGraphic;
		private Texture2D tileSelectorInvalidGraphic;

		private SpriteFont font;

		private IntTupel selectedCell_ = new IntTupel();
		private IntTupel playerScreenPosition_;

		private bool validTile_;

		private Map visibleMapPart_;

		/// <summary>
		/// Indexed [i, j], where i is a column and j is a row offset by RADIUS from the cursor.
		/// </summary>
		private Pathfinder.TileLocation[,] tileLocations_;

		public PathDrawer(Map visiblePlayfield, IntTupel playerScreenPosition)
		{
			visibleMapPart_ = visiblePlayfield;
			playerScreenPosition_ = playerScreenPosition;

			// The coordinates are copied field by field, so the cursor and playerScreenPosition_
			// stay independent.
			selectedCell_.X = playerScreenPosition_.X;
			selectedCell_.Y = playerScreenPosition_.Y;

			ValidateSelectedTile();
			SelectDestination();

			PlayerState.PlayerSelectingTile = true;

			GameState.Keyboard.KeyPressed +=
				new InputEventHandler<Keys, KeyboardState>(KeyPressDetected);

			GameState.Gamepad.ButtonPressed +=
				new InputEventHandler<Buttons, GamePadState>(ButtonPressDetected);
		}

		public override void Draw()
		{
			SpriteBatch.Begin(
				SpriteSortMode.Deferred,
				BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

			// Tile coordinates on the render target are scaled by TileSize to get the cursor
			// rectangle.
			IntTupel position = visibleMapPart_.Tiles[selectedCell_.Y][selectedCell_.X].GetTilePositionOnRenderTarget();

			Rectangle newRect = new Rectangle(
				position.X * Constants.TileSize,
				position.Y * Constants.TileSize,
				Constants.TileSize,
				Constants.TileSize);

			if (validTile_)
			{
				SpriteBatch.Draw(tileSelectorGraphic, newRect, Color.White);
			}
			else
			{
				SpriteBatch.Draw(tileSelectorInvalidGraphic, newRect, Color.White);
			}

			DrawDistanceMap();

			SpriteBatch.End();
		}

		private void DrawDistanceMap()
		{
			IntTupel position = visibleMapPart_.Tiles[selectedCell_.Y][selectedCell_.X].GetTilePositionOnRenderTarget();
			IntTupel textPosition = new IntTupel();

			// Grid cell (i, j) maps to screen cell (startX + i, startY + j). For a cursor at (5,
			// 4), startX is -8, so i = 8 lands on screen column 0.
			int startX = selectedCell_.X - RADIUS;
			int startY = selectedCell_.Y - RADIUS;

			Color unreachableColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
			Color reachableColor = new Color(0f, 1f, 0f, 1f);

			if (tileLocations_ != null)
			{
				for (int i = 0; i < DIAMETER; i++)
				{
					for (int j = 0; j < DIAMETER; j++)
					{
						// Only screen cells with column 0 to 12 and row 0 to 8 are drawn. Blocking
						// cells and cells with distance -1 are skipped.
						if (startX + i >= 0 && startX + i <= 12 && startY + j >= 0 && startY + j <= 8)
						{
							if (!tileLocations_[i, j].blocking)
							{
								if (tileLocations_[i, j].distance != -1)
								{
									string distance = tileLocations_[i, j].distance.ToString();
									// Each number is centered at the tile's origin plus 40 pixels
									// on both axes.
									textPosition = new IntTupel((startX + i) * Constants.TileSize + 40, (startY + j) * Constants.TileSize + 40);

									if (tileLocations_[i, j].isOnPath)
									{
										DrawCenteredText(font, distance, textPosition.X, textPosition.Y, reachableColor);
									}
									else
									{
										DrawCenteredText(font, distance, textPosition.X, textPosition.Y, unreachableColor);
									}
								}
							}
						}
					}
				}
			}
		}

		protected override void Load()
		{
			// Load fetches the font and both selector textures through the parent engine's content
			// manager.
			font = Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");
			tileSelectorGraphic = Parent.Engine.Content.Load<Texture2D>("Screens/TileSelector");
			tileSelectorInvalidGraphic = Parent.Engine.Content.Load<Texture2D>("Screens/TileSelectorInvalid");
		}

		private void Quit()
		{
			PlayerState.PlayerSelectingTile = false;

			// Removing with a new delegate instance works because C# delegate equality compares
			// the target and the method.
			GameState.Keyboard.KeyPressed -=
				new InputEventHandler<Keys, KeyboardState>(KeyPressDetected);

			GameState.Gamepad.ButtonPressed -=
				new InputEventHandler<Buttons, GamePadState>(ButtonPressDetected);

			Parent.RemoveComponent(this);
		}

		private void SelectDestination()
		{
			Pathfinder pathfinder = new Pathfinder(visibleMapPart_, selectedCell_, RADIUS, false);

			// Converts the player's screen cell into grid coordinates: RADIUS + player - cursor.
			// With the player at (6, 4) and the cursor at (8, 4), this gives (11, 13), which is
			// passed to MarkPathToDestination.
			int startX = RADIUS + playerScreenPosition_.X - selectedCell_.X;
			int startY = RADIUS + playerScreenPosition_.Y - selectedCell_.Y;

			pathfinder.MarkPathToDestination(startX, startY);
			tileLocations_ = pathfinder.TileLocations;
		}

		private void ValidateSelectedTile()
		{
			Tile selectedTile = visibleMapPart_.Tiles[selectedCell_.Y][selectedCell_.X];
			Objects.ObjectBase obj = selectedTile.Playfield.ObjectManager.GetObjectOnPosition(selectedTile.Position);

			// A tile is invalid if it has any wall layer, has an object on it, or has a nonzero
			// obstacle layer.
			if (selectedTile.WallLayers.Count > 0 || obj != null || selectedTile.ObstacleLayer != 0)
			{
				validTile_ = false;
			}
			else
			{
				validTile_ = true;
			}
		}

		public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			if (e.State.IsButtonDown(Buttons.DPadUp))
			{
				// Moves are clamped to 0 through ViewportTileHeight - 1 (or Width for X).
				// SelectDestination reruns even when the clamp stops the move.
				if (selectedCell_.Y - 1 >= 0)
				{
					selectedCell_.Y--;
				}

				SelectDestination();
			}
			else if (e.State.IsButtonDown(Buttons.DPadDown))
			{
				if (selectedCell_.Y + 1 < Constants.ViewportTileHeight)
				{
					selectedCell_.Y++;
				}

				SelectDestination();
			}
			else if (e.State.IsButtonDown(Buttons.DPadLeft))
			{
				if (selectedCell_.X - 1 >= 0)
				{
					selectedCell_.X--;
				}

				SelectDestination();
			}
			else if (e.State.IsButtonDown(Buttons.DPadRight))
			{
				if (selectedCell_.X + 1 < Constants.ViewportTileWidth)
				{
					selectedCell_.X++;
				}

				SelectDestination();
			}
			else if (e.State.IsButtonDown(Buttons.B))
			{
				// B closes the overlay. Validation below still runs after Quit.
				Quit();
			}

			// Validation runs after every press, including buttons that are not handled above.
			ValidateSelectedTile();
		}

		public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			// The keyboard mirrors the gamepad: the arrow keys move the cursor and Escape quits.
			if (e.State.IsKeyDown(Keys.Up))
			{
				if (selectedCell_.Y - 1 >= 0)
				{
					selectedCell_.Y--;
				}

				SelectDestination();
			}
			else if (e.State.IsKeyDown(Keys.Down))
			{
				if (selectedCell_.Y + 1 < Constants.ViewportTileHeight)
				{
					selectedCell_.Y++;
				}

				SelectDestination();
			}
			else if (e.State.IsKeyDown(Keys.Left))
			{
				if (selectedCell_.X - 1 >= 0)
				{
					selectedCell_.X--;
				}

				SelectDestination();
			}
			else if (e.State.IsKeyDown(Keys.Right))
			{
				if (selectedCell_.X + 1 < Constants.ViewportTileWidth)
				{
					selectedCell_.X++;
				}

				SelectDestination();
			}
			else if (e.State.IsKeyDown(Keys.Escape))
			{
				Quit();
			}

			// As with the gamepad, the tile is revalidated after every key press.
			ValidateSelectedTile();
		}
	}
}
