/*
 * Lets the player move a cursor over the visible tiles with the keyboard or a gamepad, shows what
 * the cursor's tile holds, and marks the tile as a valid or invalid target. The constructor puts
 * the cursor on the player's tile, sets PlayerState.PlayerSelectingTile and subscribes to input
 * events. Each input handler moves the cursor through Navigate and then reruns
 * ValidateSelectedTile, and Draw uses that result to pick the marker graphic. Escape or the B
 * button calls the optional cancel callback and then Quit, which clears the flag, unsubscribes the
 * handlers and removes the component from its parent.
 */
using System;
using BpEngine;
using Battlepaths.Creatures;
using Battlepaths.Objects;
using Battlepaths.Specials;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;

namespace Battlepaths.Screens.Drawers
{
	/// <summary>
	/// Easy Tile Selector
	/// </summary>
	public class TileDebugger : Component
	{
		private enum Direction
		{
			Up,
			Down,
			Left,
			Right
		}

		/// <summary>
		/// For a cancel, the callback receives null as the tile.
		/// </summary>
		public delegate void TileSelectedCallbackFunction(Object sender, Tile tile);

		private TileSelectedCallbackFunction callbackFunction_ = null;
		/// <summary>
		/// This callback may be null, and TriggerCancel checks for that before calling it.
		/// </summary>
		private TileSelectedCallbackFunction callbackCancelFunction_ = null;

		private Texture2D tileSelectorGraphic;
		private Texture2D tileSelectorInvalidGraphic;
		private Texture2D creaturePanel_;
		private Texture2D tilePanel_;
		private SpriteFont smallFont;
		private SpriteFont font;
		/// <summary>
		/// The creature panel sits just below the tile panel, which is 190 pixels high and drawn at
		/// the origin.
		/// </summary>
		private Vector2 creaturePanelTopLeft_ = new Vector2(0, 200);

		private bool forceLineOfSight_;
		private bool maySelectCreature_;
		private bool maySelectGround_;

		private Tile selectedTile_;
		/// <summary>
		/// The cursor's cell, measured from the top-left visible tile. It must stay in step with
		/// selectedTile_, and Navigate keeps them in step by deriving the tile from this cell.
		/// </summary>
		private IntTupel selectedCell_ = new IntTupel();

		/// <summary>
		/// Recomputed after every input event. It only chooses the marker graphic.
		/// </summary>
		private bool validTile_;

		private Map renderedMapPart_;

		private bool keyHoldClocking_;
		/// <summary>
		/// Holds the time of the last repeat step, used by CheckCommandTiming while a gamepad
		/// direction is held.
		/// </summary>
		private TimeSpan startHoldKeyTime_;

		/// <summary>
		/// Creates a debugger with no cancel callback and with line of sight required.
		/// </summary>
		public TileDebugger(Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, ValidTarget validTarget)
			: this(renderedMapPart, callbackFunction, null, validTarget, true)
		{}

		public TileDebugger(Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, TileSelectedCallbackFunction callbackCancelFunction, ValidTarget validTarget)
			: this(renderedMapPart, callbackFunction, callbackCancelFunction, validTarget, true)
		{}

		public TileDebugger(Map renderedMapPart, TileSelectedCallbackFunction callbackFunction, TileSelectedCallbackFunction callbackCancelFunction, ValidTarget validTarget, bool forceLineOfSight)
		{
			renderedMapPart_ = renderedMapPart;

			selectedTile_ = PlayerState.Player.Tile;

			// Converts the player's map position into a viewport cell. For example, player (12,8)
			// minus top-left (5,3) gives cell (7,5).
			selectedCell_ = this.selectedTile_.Position - GameState.GetTopLeftVisibleTile().Position;

			callbackFunction_ = callbackFunction;
			callbackCancelFunction_ = callbackCancelFunction;
			 
			this.forceLineOfSight_ = forceLineOfSight;

			// With All, both creatures and empty ground can be chosen. Creature or Ground enables
			// only one of them.
			if (validTarget == ValidTarget.All || validTarget == ValidTarget.Creature)
				maySelectCreature_ = true;

			if (validTarget == ValidTarget.All || validTarget == ValidTarget.Ground)
				maySelectGround_ = true;

			// Validating here lets the first Draw show the correct marker before any input
			// arrives.
			ValidateSelectedTile();

			PlayerState.PlayerSelectingTile = true;

			// These subscriptions last until Quit removes them, so the handlers keep running as
			// long as Quit has not been called.
			GameState.Keyboard.KeyPressed += KeyPressDetected;

			GameState.Gamepad.ButtonHeld += ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed += ButtonPressDetected;
		}

		protected override void Load()
		{
			smallFont = this.Parent.Engine.Content.Load<SpriteFont>("Fonts/FontNormal");
			font = this.Parent.Engine.Content.Load<SpriteFont>("Fonts/BoldFontXL");

			tileSelectorGraphic = this.Parent.Engine.Content.Load<Texture2D>("Screens/TileSelector");
			tileSelectorInvalidGraphic = this.Parent.Engine.Content.Load<Texture2D>("Screens/TileSelectorInvalid");

			// Both panels are dark and half transparent, so the map stays visible beneath them.
			creaturePanel_ = BpGraphics.CreatePanelTexture(this.Parent.Engine.GraphicsDevice, 270, 720, new Color(0.1f, 0.1f, 0.1f, 0.5f));
			tilePanel_ = BpGraphics.CreatePanelTexture(this.Parent.Engine.GraphicsDevice, 370, 190, new Color(0.1f, 0.1f, 0.1f, 0.5f));
		}

		public override void OnParentPush()
		{
			base.OnParentPush();
		}

		private void Quit()
		{
			// Clearing the flag and unhooking the handlers before removing the component stops
			// further input from reaching it.
			PlayerState.PlayerSelectingTile = false;
			GameState.Keyboard.KeyPressed -= KeyPressDetected;

			GameState.Gamepad.ButtonHeld -= ButtonHoldDetected;
			GameState.Gamepad.ButtonPressed -= ButtonPressDetected;

			this.Parent.RemoveComponent(this);
		}

		public override void Draw()
		{
			SpriteBatch.Begin(
				SpriteSortMode.BackToFront,
				BlendState.AlphaBlend,
				null,
				null,
				null,
				null,
				Resolution.GetTransformationMatrix());

			IntTupel tileOnViewPort = selectedTile_.GetTilePositionOnViewport();
			// The marker covers exactly one tile, placed by multiplying the tile's viewport
			// position by TileSize.
			Rectangle greenRect = new Rectangle(tileOnViewPort.X * Constants.TileSize, tileOnViewPort.Y * Constants.TileSize, Constants.TileSize, Constants.TileSize);

			DrawCenteredText(font, "Tile Debugger", 520, 20, Color.White);

			if (validTile_)
				SpriteBatch.Draw(tileSelectorGraphic, greenRect, Color.White);
			else
				SpriteBatch.Draw(tileSelectorInvalidGraphic, greenRect, Color.White);

			DrawTileInfo();
			SpriteBatch.End();
		}


		/// <summary>
		/// Draws only for Monster instances and draws nothing for other creatures. Labels go in a
		/// left column at X+10 and values at X+170. Rows are 20 pixels apart, starting at y=220
		/// with the panel at (0,200), so the last row, drop info, lands at y=460.
		/// </summary>
		private void DrawCreatureInfo(CreatureBase c)
		{
			if (c is Monster)
			{
				Monster m = c as Monster;

				SpriteBatch.Draw(creaturePanel_, creaturePanelTopLeft_, Color.White);

				int leftLane = (int)this.creaturePanelTopLeft_.X + 10;
				int rightLane = (int)this.creaturePanelTopLeft_.X + 170;
				int appendYOffset = (int)this.creaturePanelTopLeft_.Y + 20;

				string strHP = m.Attributes.Stats.HP + " / " + m.Attributes.Stats.HPMax;
				string strPhys = m.Attributes.Stats.DmgMin.ToString() + " - " + m.Attributes.Stats.DmgMax.ToString();
				string strMagic = m.Attributes.Stats.MagicDmgMin.ToString() + " - " + m.Attributes.Stats.MagicDmgMax.ToString();

				SpriteBatch.DrawString(smallFont, "Creature Info", new Vector2(leftLane, appendYOffset), Color.Lime);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Level", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Level.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "HitPoints", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, strHP, new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Physical Damage", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, strPhys, new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Magic Damage", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, strMagic, new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Attack Rating", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Stats.AR.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Armor Class", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Stats.AC.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Absorb Damage", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Stats.AD.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Resistances (M/C/P)", new Vector2(leftLane, appendYOffset), Color.Chartreuse);

				string strResistances = m.Attributes.Stats.MagicRes.ToString() + " / " + m.Attributes.Stats.CurseRes.ToString() + " / " + m.Attributes.Stats.PoisonRes.ToString();
				SpriteBatch.DrawString(smallFont, strResistances, new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Movement Cost", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Stats.MC.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Next Action TU", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.NextActionTimePoint.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Chance Critical", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				SpriteBatch.DrawString(smallFont, m.Attributes.Stats.ChanceCritical.ToString(), new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				appendYOffset += 20;

				SpriteBatch.DrawString(smallFont, "Drop Quality/Level", new Vector2(leftLane, appendYOffset), Color.Chartreuse);
				
				string strDropInfo = m.DropStats.DropQuality + " / " + m.DropStats.DropLevel.ToString();
				SpriteBatch.DrawString(smallFont, strDropInfo, new Vector2(rightLane, appendYOffset), Color.Chartreuse);

				DrawEnchantmentInfo(m);
			}
		}

		/// <summary>
		/// The header is drawn at panel Y+320, which is y=520. That is below the last stat row at
		/// 460. Each enchantment then adds a 20-pixel row showing its name and duration.
		/// </summary>
		private void DrawEnchantmentInfo(Creature c)
		{
			int leftLane = (int)this.creaturePanelTopLeft_.X + 10;
			int rightLane = (int)this.creaturePanelTopLeft_.X + 170;
			int appendYOffset = (int)this.creaturePanelTopLeft_.Y + 320;

			SpriteBatch.DrawString(smallFont, "Enchantments", new Vector2(leftLane, appendYOffset), Color.Lime);

			foreach (var e in c.Enchantments)
			{
				appendYOffset += 20;
				SpriteBatch.DrawString(smallFont, e.Name, new Vector2(leftLane, appendYOffset), Color.Chartreuse);

				string strDurationInfo = e.Duration.ToString();
				SpriteBatch.DrawString(smallFont, strDurationInfo, new Vector2(rightLane, appendYOffset), Color.Chartreuse);
			}
		}

		/// <summary>
		/// Draws eight rows inside the 370x190 panel, with labels at x=10 and values at x=150. The
		/// rows run from y=10 down to the Passable row at y=150.
		/// </summary>
		private void DrawTileInfo()
		{
			int appendYOffset = 10;

			SpriteBatch.Draw(tilePanel_, new Vector2(0, 0), Color.White);
			SpriteBatch.DrawString(smallFont, "Position", new Vector2(10, appendYOffset), Color.White);

			string strposition = this.selectedTile_.Position.X + ", " + this.selectedTile_.Position.Y;
			SpriteBatch.DrawString(smallFont, strposition, new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Ground", new Vector2(10, appendYOffset), Color.White);
			SpriteBatch.DrawString(smallFont, this.selectedTile_.GroundLayer.ToString(), new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;

			SpriteBatch.DrawString(smallFont, "Overgrow", new Vector2(10, appendYOffset), Color.White);
			SpriteBatch.DrawString(smallFont, this.selectedTile_.Overgrow.ToString(), new Vector2(150, appendYOffset), Color.White);
			
			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Creature", new Vector2(10, appendYOffset), Color.White);

			// When a creature is present, its name and team go here, and its detailed stats panel
			// is drawn as well.
			if (this.selectedTile_.Playfield.CreatureManager.GetCreatureOnPosition(this.selectedTile_.Position) != null)
			{
				CreatureBase c = this.selectedTile_.Playfield.CreatureManager.GetCreatureOnPosition(this.selectedTile_.Position);
				string strCreatureInfo = c.CreatureName + " (" + c.Team.ToString() + ")";

				SpriteBatch.DrawString(smallFont, strCreatureInfo, new Vector2(150, appendYOffset), Color.White);
				DrawCreatureInfo(c);
			}
			else
				SpriteBatch.DrawString(smallFont, "none", new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Object", new Vector2(10, appendYOffset), Color.White);

			ObjectBase o = this.selectedTile_.Playfield.ObjectManager.GetObjectOnPosition(this.selectedTile_.Position);

			if (o != null)
				SpriteBatch.DrawString(smallFont, o.ToString(), new Vector2(150, appendYOffset), Color.White);
			else
				SpriteBatch.DrawString(smallFont, "none", new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Obstacle", new Vector2(10, appendYOffset), Color.White);
			SpriteBatch.DrawString(smallFont, this.selectedTile_.ObstacleLayer.ToString(), new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Wall", new Vector2(10, appendYOffset), Color.White);

			if (this.selectedTile_.WallLayers.Count > 0)
			{
				foreach (int i in this.selectedTile_.WallLayers)
				{
					SpriteBatch.DrawString(smallFont, i.ToString() + ", ", new Vector2(150, appendYOffset), Color.White);
				}
			}
			else
				SpriteBatch.DrawString(smallFont, "n/A", new Vector2(150, appendYOffset), Color.White);

			appendYOffset += 20;
			SpriteBatch.DrawString(smallFont, "Passable", new Vector2(10, appendYOffset), Color.White);

			if (this.selectedTile_.IsPassable)
				SpriteBatch.DrawString(smallFont, "True", new Vector2(150, appendYOffset), Color.White);
			else
				SpriteBatch.DrawString(smallFont, "False", new Vector2(150, appendYOffset), Color.White);
		}

		/// <summary>
		/// Changes the selected cell according to the given direction.
		/// </summary>
		/// <param name="direction">The direction.</param>
		private void Navigate(Direction direction)
		{
			// Each direction moves the cell by one, but only while it stays inside the viewport (0
			// to ViewportTileWidth/Height minus 1). At an edge the move is ignored and the view
			// does not scroll.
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

			Tile topLeftVisibleTile = GameState.GetTopLeftVisibleTile();
			// The tile grid is indexed row first. For example, top-left (5,3) with cell (7,5)
			// reads Tiles[8][12].
			selectedTile_ =
				PlayfieldManager.ActivePlayfield.Map.Tiles
				[topLeftVisibleTile.Position.Y + selectedCell_.Y]
				[topLeftVisibleTile.Position.X + selectedCell_.X];
		}

		private void TriggerCancel()
		{
			if (callbackCancelFunction_ != null)
				this.callbackCancelFunction_(this, null);
		}

		/// <summary>
		/// Hands the current tile to the selection callback. validTile_ is not consulted here.
		/// </summary>
		private void TriggerSelection()
		{
			this.callbackFunction_(this, this.selectedTile_);
		}

		/// <summary>
		/// The checks run in order. Walls, a blocking object or a non-zero obstacle make the tile
		/// invalid in every case. Next, a creature is rejected when creatures are not allowed, and
		/// an empty tile is rejected when ground is not allowed. For example, with
		/// ValidTarget.Creature, an empty floor tile fails at the third check.
		/// </summary>
		private void ValidateSelectedTile()
		{
			ObjectBase o = selectedTile_.Playfield.ObjectManager.GetObjectOnPosition(selectedTile_.Position);
			bool isBlocking;

			if (o != null && o.IsBlocking)
				isBlocking = true;
			else
				isBlocking = false;

			CreatureBase c = selectedTile_.Playfield.CreatureManager.GetCreatureOnPosition(selectedTile_.Position);

			if (selectedTile_.WallLayers.Count > 0 || isBlocking || selectedTile_.ObstacleLayer != 0)
			{
				this.validTile_ = false;
				return;
			}
			else if (c != null && !this.maySelectCreature_)
			{
				this.validTile_ = false;
				return;
			}
			else if (c == null && !this.maySelectGround_)
			{
				this.validTile_ = false;
				return;
			}
			else
				this.validTile_ = true;

			// A tile that passes every check above can still be rejected when line of sight is
			// required and the tile cannot see the player's position.
			if (this.forceLineOfSight_ && !PlayfieldManager.ActivePlayfield.CheckLineOfSight(this.selectedTile_.Position, PlayerState.Player.Position))
				this.validTile_ = false;
		}

		/// <summary>
		/// The first held event only starts the clock and does not move the cursor. Later events
		/// move the cursor one cell each time more than KeyRepeatInterval milliseconds have passed,
		/// then restart the clock.
		/// </summary>
		private void CheckCommandTiming(Direction direction)
		{
			if (keyHoldClocking_)
			{
				if ((this.Parent.Engine.GameTime.TotalGameTime - startHoldKeyTime_).TotalMilliseconds > Constants.KeyRepeatInterval)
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

		/// <summary>
		/// Button Held Event Callback
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ButtonHoldDetected(Object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			// Either the D-pad or the left thumbstick past its threshold counts. The checks run in
			// the order up, down, left, right, so a diagonal input moves along only the first
			// matching direction.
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

			ValidateSelectedTile();
		}

		/// <summary>
		/// Button Pressed Event Callback
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void ButtonPressDetected(Object sender, InputDeviceEventArgs<Buttons, GamePadState> e)
		{
			// B is the only button handled on press. Gamepad movement arrives through held events
			// only.
			if (e.State.IsButtonDown(Buttons.B))
			{
				TriggerCancel();
				Quit();
			}

			ValidateSelectedTile();
		}
		/// <summary>
		/// Key Pressed Event Callback
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void KeyPressDetected(Object sender, InputDeviceEventArgs<Keys, KeyboardState> e)
		{
			// Unlike the gamepad, each key press moves the cursor one cell at once, with no repeat
			// timing. Arrow keys and WASD do the same thing.
			if (e.State.IsKeyDown(Keys.Up) || e.State.IsKeyDown(Keys.W))
				Navigate(Direction.Up);
			else if (e.State.IsKeyDown(Keys.Down) || e.State.IsKeyDown(Keys.S))
				Navigate(Direction.Down);
			else if (e.State.IsKeyDown(Keys.Left) || e.State.IsKeyDown(Keys.A))
				Navigate(Direction.Left);
			else if (e.State.IsKeyDown(Keys.Right) || e.State.IsKeyDown(Keys.D))
				Navigate(Direction.Right);
			else if (e.State.IsKeyDown(Keys.Escape))
			{
				TriggerCancel();
				Quit();
			}

			ValidateSelectedTile();
		}
	}
}
