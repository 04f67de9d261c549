/*
 * Lets the player pick a tile on the visible map with keyboard, gamepad or mouse, and draws a
 * cursor that shows whether that tile is a valid target. The constructor starts the cursor on the
 * player's tile, sets the target flags and subscribes to input events. Each move updates a
 * viewport cell, maps it back to a map tile and revalidates it. Confirming or cancelling goes
 * through Quit, which clears PlayerState.PlayerSelectingTile, unsubscribes the handlers and
 * removes the component, while the matching callback fires. A selection can only be confirmed
 * while the current tile is valid.
 */
using BpEngine;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Battlepaths.Screens.Drawers
{
	public class TileSelector : Component
	{
		// called when a tile was successfully selected.
		// TileSelector instance itself and the selected tile gets passed to the function.
		public delegate void TileSelectedCallbackFunction (object sender, Tile tile);  // declare delegate
		/// <summary>
		/// Invoked with the chosen tile after Quit has already detached this component; it must not
		/// be null, because TriggerSelection calls it directly.
		/// </summary>
		private TileSelectedCallbackFunction callbackFunction_;
		
		// called when the TileSelector is closed without selecting a Tile (cancel).
		// TileSelector instance gets passed to the function.
		private TileSelectedCallbackFunction callbackCancelFunction_; 

		// graphic for surrounding the tile
		private Texture2D tileSelectorGraphic;
		/// <summary>
		/// Drawn instead of tileSelectorGraphic whenever validTile_ is false.
		/// </summary>
		private Texture2D tileSelectorInvalidGraphic;
		private SpriteFont smallFont;
		private SpriteFont font;

		// button graphics
		private Texture2D buttonA;
		private Texture2D buttonB;

		// flags
		private bool forceLineOfSight_;
		/// <summary>
		/// Set from the ValidTarget passed in: All sets both flags, Creature or Ground sets only
		/// one, and any other value leaves both false, which makes every tile invalid.
		/// </summary>
		private bool maySelectCreature_;
		private bool maySelectGround_;

		private enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}

		private Tile selectedTile_;
		private bool validTile_;
		
		private Map renderedMapPart_;

		/// <summary>
		/// Cursor position in viewport cells relative to the top-left visible tile; Navigate and
		/// GetMouseSelectedTile keep it within 0..ViewportTileWidth-1 and 0..ViewportTileHeight-1.
		/// </summary>
		private IntTupel selectedCell_ = new IntTupel();


		// constructor
		public TileSelector (Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, Specials.ValidTarget validTarget)
			: this(renderedMapPart, callbackFunction, null, validTarget, true)
		{}

		public TileSelector (Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, TileSelectedCallbackFunction callbackCancelFunction, Specials.ValidTarget validTarget)
			 : this(renderedMapPart,callbackFunction, callbackCancelFunction, validTarget, true)
		{}

		public TileSelector (Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, TileSelectedCallbackFunction callbackCancelFunction, Specials.ValidTarget validTarget, bool forceLineOfSight)
		{
			renderedMapPart_ = renderedMapPart;
			selectedTile_ = PlayerState.Player.Tile;
			// Converts the player's map position to a viewport cell; a player at map (15, 9) with
			// top-left (10, 5) starts the cursor at cell (5, 4).
			selectedCell_ = selectedTile_.Position - GameState.GetTopLeftVisibleTile().Position;
			callbackFunction_ = callbackFunction;
			callbackCancelFunction_ = callbackCancelFunction;
			forceLineOfSight_ = forceLineOfSight;

			if (validTarget == Specials.ValidTarget.All || validTarget == Specials.ValidTarget.Creature)
			{
				maySelectCreature_ = true;
			}

			if (validTarget == Specials.ValidTarget.All || validTarget == Specials.ValidTarget.Ground)
			{
				maySelectGround_ = true;
			}

			// Validates right away so the first Draw shows the correct cursor for the player's own
			// tile.
			ValidateSelectedTile();

			PlayerState.PlayerSelectingTile = true;

			// These four handlers must be removed again in Quit, or they would keep reacting to
			// input after the component is gone.
			GameState.Keyboard.KeyPressed += KeyPressDetected;
			GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed += ButtonPressDetected;
			GameState.Mouse.ButtonPressed += MouseButtonPressDetected;
		}
		
		protected override void Load()
		{
			smallFont = Parent.Engine.Content.Load<SpriteFont>(@"Fonts/FontNormal");
			font = Parent.Engine.Content.Load<SpriteFont>(@"Fonts/BoldFontXL");
			tileSelectorGraphic = Parent.Engine.Content.Load<Texture2D>(@"Screens/TileSelector");
			tileSelectorInvalidGraphic = Parent.Engine.Content.Load<Texture2D>(@"Screens/TileSelectorInvalid");
			buttonA = Parent.Engine.Content.Load<Texture2D>(@"Graphics/Buttons/xboxControllerButtonA");
			buttonB = Parent.Engine.Content.Load<Texture2D>(@"Graphics/Buttons/xboxControllerButtonB");
		}

		#region Selection of tile

		// Function returns the map position of the selected tile at the current mouse position.
		// If the mouse is not hovering over the visible map, it returns false.
		private bool GetMouseSelectedTile(out int x, out int y)
		{
			// Get virtual mouse position
			MouseState mouseState = Mouse.GetState();
			// Converts window pixels to the virtual resolution used for drawing, so dividing by
			// TileSize matches the drawn grid.
			Vector2 unprojectedMousePosition = Resolution.Unproject(new Vector2(mouseState.X, mouseState.Y));

			// Rounded down, so a position left of or above the map gives a negative cell and counts
			// as off the grid.
			x = (int)Math.Floor(unprojectedMousePosition.X / Constants.TileSize);
			
			// If TileSize were 32, a virtual position of (100, 40) would give cell (3, 1).
			y = (int)Math.Floor(unprojectedMousePosition.Y / Constants.TileSize);
			
			// Returns false for cells outside the viewport grid; x and y are still set in that
			// case, and callers must ignore them.
			if (0 <= x && x < Constants.ViewportTileWidth && 0 <= y && y < Constants.ViewportTileHeight)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		// Move selection according to given direction
		private void Navigate (Direction direction)
		{
			// Moves one cell but refuses to leave the viewport grid, so the cursor stops at the
			// edges instead of going past them.
			switch (direction)
			{
				case Direction.Up:
					if (selectedCell_.Y - 1 >= 0)
					{
						selectedCell_.Y--;
					}
					break;
				case Direction.Down:
					if (selectedCell_.Y + 1 < Constants.ViewportTileHeight)
					{
						selectedCell_.Y++;
					}
					break;
				case Direction.Left:
					if (selectedCell_.X - 1 >= 0)
					{
						selectedCell_.X--;
					}
					break;
				case Direction.Right:
					if (selectedCell_.X + 1 < Constants.ViewportTileWidth)
					{
						selectedCell_.X++;
					}
					break;
			}
			// Runs even when the move was refused, which just re-reads and revalidates the same
			// tile.
			UpdateSelectedTile();
		}

#endregion

		public override void OnParentPush()
		{
			base.OnParentPush();
		}

		private void Quit()
		{
			// Reverses the constructor's setup: clears the selecting flag, detaches all four input
			// handlers and removes this component from its parent.
			PlayerState.PlayerSelectingTile = false;
			
			GameState.Keyboard.KeyPressed -= KeyPressDetected;
			GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed -= ButtonPressDetected;
			GameState.Mouse.ButtonPressed -= MouseButtonPressDetected;

			Parent.RemoveComponent(this);
		}

		public override void Draw()
		{
			// Draws through the resolution transform, so every coordinate below is in virtual
			// screen units.
			SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

			// The position is read from the selected tile itself and scaled by TileSize into a
			// rectangle one tile in size.
			IntTupel sel = selectedTile_.GetTilePositionOnViewport();
			Rectangle selectRect = new Rectangle(sel.X * Constants.TileSize, sel.Y * Constants.TileSize,
			                                     Constants.TileSize, Constants.TileSize);

			// Write some text
			int helpButtonSize = 40;
			// The help prompts sit 85 units above the bottom of the field. The Cancel prompt is
			// 400 units right of the Select prompt, and each label is 20 units right of its
			// 40-unit button icon.
			int helpButtonY = GameState.FieldHeight - 85;
			int helpButtonX = 255;

			// Draw tile selection
			if (validTile_)
			{
				SpriteBatch.Draw(tileSelectorGraphic, selectRect, Color.White);
			}
			else
			{
				SpriteBatch.Draw(tileSelectorInvalidGraphic, selectRect, Color.White);
			}

			SpriteBatch.Draw(buttonA, new Rectangle(helpButtonX, helpButtonY, helpButtonSize, helpButtonSize), Color.White);
			SpriteBatch.DrawString(font, "Select", new Vector2(helpButtonX + helpButtonSize + 20, helpButtonY + 5), Color.White);

			SpriteBatch.Draw(buttonB, new Rectangle(helpButtonX + 400, helpButtonY, helpButtonSize, helpButtonSize), Color.White);
			SpriteBatch.DrawString(font, "Cancel", new Vector2(helpButtonX + 400 + helpButtonSize + 20, helpButtonY + 5), Color.White);

			DrawCenteredText(font, "Choose a Tile", GameState.FieldWidth / 2, 65, Color.White);
			SpriteBatch.End();
		}

		private void TriggerCancel()
		{
			// The cancel callback is optional (the first constructor passes null), so it is only
			// called when set, and it receives null for the tile.
			if ( callbackCancelFunction_ != null )
			{
				callbackCancelFunction_(this, null);
			}
		}

		private void TriggerSelection()
		{
			callbackFunction_(this, selectedTile_);
		}
		
		#region Update

		public override void Update()
		{
			base.Update();			
			int x, y;

			// Mouse hover moves the cursor only when the mouse actually moved, so a resting mouse
			// does not overwrite keyboard or gamepad navigation every frame.
			if (GameState.Mouse.Delta != Vector2.Zero)
			{
				if (GetMouseSelectedTile(out x, out y))
				{
					selectedCell_.X = x;
					selectedCell_.Y = y;
					UpdateSelectedTile();
				}
			}
		}

		// Set selectedTile_  to correct Tile and validate the selection.
		private void UpdateSelectedTile()
		{
			Tile topLeftTile = GameState.GetTopLeftVisibleTile();
			// Tiles are indexed [row][column], so Y comes first; adding the top-left tile's map
			// position turns the viewport cell back into map coordinates.
			selectedTile_ = PlayfieldManager.ActivePlayfield.Map.Tiles[topLeftTile.Position.Y + selectedCell_.Y][topLeftTile.Position.X + selectedCell_.X];
			ValidateSelectedTile();
		}

		// Checks whether tile at cursor position is a valid target.
		private void ValidateSelectedTile()
		{
			// Check for objects that cannot be passed
			Objects.ObjectBase obj = selectedTile_.Playfield.ObjectManager.GetObjectOnPosition(selectedTile_.Position);
			// A tile with no object on it counts as not blocking.
			bool isObjectBlocking = (obj != null)? obj.IsBlocking : false;

			// Check for collision
			Creatures.CreatureBase creature = selectedTile_.Playfield.CreatureManager.GetCreatureOnPosition (selectedTile_.Position);

			// Invalidate if selectedTile is Wall
			if (selectedTile_.WallLayers.Count > 0 || isObjectBlocking || selectedTile_.ObstacleLayer != 0)
			{
				// Walls, blocking objects and any non-zero obstacle layer reject the tile before
				// the creature and ground rules are checked.
				validTile_ = false;
			}
			// Invalidate if there is a creature, but creatures are invalid targets
			else if (creature != null && !maySelectCreature_)
			{
				validTile_ = false;
			}
			// Invalidate if there is no creature, but ground is not a valid target
			else if (creature == null && !maySelectGround_)
			{
				validTile_ = false;
			}
			else
			{
				validTile_ = true;
			}

			// Also check line of sight.
			if (forceLineOfSight_)
			{
				// Line of sight is checked after the other rules and can only turn a valid tile
				// invalid, never the reverse.
				if (!PlayfieldManager.ActivePlayfield.CheckLineOfSight(selectedTile_.Position, PlayerState.Player.Position))
				{
					validTile_ = false;
				}
			}
		}

		#endregion

		
		#region Input Callbacks

		// Workaround to get clocked movement in tile selection mode.
		private bool keyHoldClocking_;
		/// <summary>
		/// Marks the start of the current repeat interval; together with keyHoldClocking_ it
		/// throttles input while a direction is held.
		/// </summary>
		private TimeSpan startHoldKeyTime_;

		// Runs a clock and executes Navigate if time is up.
		private void CheckCommandTiming (Direction direction)
		{
			// The first held event only starts the clock. Later events move once the elapsed time
			// exceeds KeyRepeatInterval milliseconds and then restart the clock, so holding a
			// direction gives one step per interval.
			if (keyHoldClocking_)
			{
				TimeSpan diff = Parent.Engine.GameTime.TotalGameTime - startHoldKeyTime_;

				// Echo Delay
				if (diff.TotalMilliseconds > Constants.KeyRepeatInterval)
				{
					Navigate(direction);
					startHoldKeyTime_ = GameState.GameTime.TotalGameTime;
				}
			}
			else
			{
				startHoldKeyTime_ = Parent.Engine.GameTime.TotalGameTime;
				keyHoldClocking_ = true;
			}
		}
		
		public void ButtonHoldDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			// The checks are exclusive, in the order Up, Down, Left, Right, so a diagonal stick
			// moves only along the first matching axis; the thumbstick counts only beyond
			// ThumbstickThreshold.
			if (e.State.IsButtonDown(Buttons.DPadUp) || e.State.ThumbSticks.Left.Y > Constants.ThumbstickThreshold)
			{
				CheckCommandTiming(Direction.Up);
			}
			else if (e.State.IsButtonDown(Buttons.DPadDown) || e.State.ThumbSticks.Left.Y < -Constants.ThumbstickThreshold)
			{
				CheckCommandTiming(Direction.Down);
			}
			else if (e.State.IsButtonDown(Buttons.DPadLeft) || e.State.ThumbSticks.Left.X < -Constants.ThumbstickThreshold)
			{
				CheckCommandTiming(Direction.Left);
			}
			else if (e.State.IsButtonDown(Buttons.DPadRight) || e.State.ThumbSticks.Left.X > Constants.ThumbstickThreshold)
			{
				CheckCommandTiming(Direction.Right);
			}
		}

		public void ButtonPressDetected(object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			// B is tested before A, so pressing both cancels. Cancel notifies its callback before
			// Quit, while confirm quits first and then reports the tile.
			if (e.State.IsButtonDown(Buttons.B))
			{
				TriggerCancel();
				Quit();
			}
			else if (e.State.IsButtonDown(Buttons.A) && validTile_)
			{
				Quit();
				TriggerSelection();
			}
		}

		public void KeyPressDetected(object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			// Arrow keys and WASD step once per press; because of the else-if chain, only the
			// first matching key in a press is handled.
			if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
			{
				Navigate(Direction.Up);
			}
			else if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
			{
				Navigate(Direction.Down);
			}
			else if (e.State.IsKeyDown(Keys.Left) || e.State.IsKeyDown(Keys.A))
			{
				Navigate(Direction.Left);
			}
			else if (e.State.IsKeyDown(Keys.Right) || e.State.IsKeyDown(Keys.D))
			{
				Navigate(Direction.Right);
			}
			else if (e.State.IsKeyDown(Keys.Escape))
			{
				TriggerCancel();
				Quit();
			}
			else if (e.State.IsKeyDown(Keys.Enter) && validTile_)
			{
				Quit();
				TriggerSelection();
			}
		}

		public void MouseButtonPressDetected(object sender, InputDeviceEventArgs<MouseButtons, MouseState> e)
		{
			// Reads the live mouse state rather than the event args; SwappedMouseButtons makes the
			// right button the primary one.
			MouseState mouseState = Mouse.GetState();

			if ((!GameState.SwappedMouseButtons && mouseState.LeftButton == ButtonState.Pressed) ||
			    (GameState.SwappedMouseButtons && mouseState.RightButton == ButtonState.Pressed))
			{
				int x, y;
				// The returned cell is used only to check that the mouse is over the grid; the
				// tile confirmed is the one Update last selected as the mouse moved.
				if (GetMouseSelectedTile(out x, out y) && validTile_)
				{
					Quit();
					TriggerSelection();
				}
			}
		}

		#endregion

	}
}
