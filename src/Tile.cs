/*
 * Holds one map cell's state: sprite ids for ground, obstacle, shadow and overgrow, lists of
 * decoration, overlay and wall layer ids, and passability and transparency flags. Position is
 * absolute. The helper methods turn it into render-target, viewport or visibility coordinates by
 * offsetting against the playfield's screen centre or the top-left visible tile. MayMoveOn
 * combines the passable flag with the playfield's creature lookup.
 */
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using System.Collections.Generic;
using Battlepaths.Util;
using Battlepaths.Items;
using Battlepaths.Sound;
using Battlepaths.Creatures;

namespace Battlepaths
{
  // Represents a tile on the map.
  public class Tile
  {
    private List<int> groundDecoLayers_ = new List<int>();
    private List<int> overlayLayers_ = new List<int>();
    private List<int> wallLayers_ = new List<int>();

    public Playfield Playfield;

    public List<int> GroundDecoLayers
    {
      get { return groundDecoLayers_; }
    }

    public int GroundLayer
    {
      get;
      set;
    }

    public bool IsPassable
    {
      get;
      set;
    }

    public bool IsTransparent
    {
      get;
      set;
    }

    public int ObstacleLayer
    {
      get;
      set;
    }

    /// <summary>
    /// Player is moving through obstacle layer if nonzero.
    /// </summary>
    public int Overgrow
    {
      get;
      set;
    }

    public List<int> OverlayLayers
    {
      get { return overlayLayers_; }
    }

    public IntTupel Position      // Absolute: Relative to playfield's absPosition.
    {
      get;
      set;
    }

    public int ShadowLayer
    {
      get;
      set;
    }
    public int WallEndingCorner
    {
      get;
      set;
    }
    public List<int> WallLayers
    {
      get { return wallLayers_; }
    }

    // ctor.
    public Tile(int x, int y, Playfield playfield)
    {
      Position = new IntTupel(x, y);
      this.Playfield = playfield;

      // New tiles start passable and transparent, with all layer lists empty.
      IsPassable = true;
      IsTransparent = true;
    }

    public void AddGroundDecoLayer(int id)
    {
      groundDecoLayers_.Add(id);
    }

    public void AddOverlayLayer(int id)
    {
      overlayLayers_.Add(id);
    }

    public void Free()
    {
      // Free empties the three layer lists but leaves the single-value layers, flags, position and
      // playfield reference as they are.
      this.groundDecoLayers_.Clear();
      this.overlayLayers_.Clear();
      this.wallLayers_.Clear();
    }

    // Returns this tile's (x,y) on the render target.
    // 0,0 is render target's upper left corner.
    public IntTupel GetTilePositionOnRenderTarget()
    {
      // The render target's cell (0,0) lies 7 columns left of and 5 rows above the screen centre;
      // with centre (20,10), tile (15,8) maps to (2,3).
      int screenUpperLeftX = this.Playfield.ScreenCenter.X - 7;
      int screenUpperLeftY = this.Playfield.ScreenCenter.Y - 5;
      return new IntTupel(this.Position.X - screenUpperLeftX, this.Position.Y - screenUpperLeftY);
    }

    // Returns this tile's (x,y) on current screen.
    // 0,0 is screen's upper left corner.
    public IntTupel GetTilePositionOnViewport()
    {
      // Measured from whatever GameState reports as the top-left visible tile, not from the
      // playfield centre.
      Tile tl = GameState.GetTopLeftVisibleTile();

      return new IntTupel(this.Position.X - tl.Position.X, this.Position.Y - tl.Position.Y);
    }

    // Returns whether tile is visible on current screen.
    public bool IsTileOnScreen()
    {
      // Visibility uses a tighter window 6 columns and 4 rows from the centre, 13 by 9 cells; with
      // centre (20,10), columns 14 to 26 and rows 6 to 14 count as on screen.
      int screenUpperLeftX = this.Playfield.ScreenCenter.X - 6;
      int screenUpperLeftY = this.Playfield.ScreenCenter.Y - 4;
      IntTupel tileOnScreenPosition = new IntTupel(this.Position.X - screenUpperLeftX, this.Position.Y - screenUpperLeftY);

      if (tileOnScreenPosition.X < 0 || tileOnScreenPosition.X > 12 || tileOnScreenPosition.Y < 0 || tileOnScreenPosition.Y > 8)
        return false;

      return true;
    }

    public bool MayMoveOn(bool ignoreCreatures)
    {
      // With ignoreCreatures false, any creature on this position blocks the move even if the tile
      // is passable.
      return this.IsPassable && (ignoreCreatures || this.Playfield.CreatureManager.GetCreatureOnPosition(this.Position) == null);
    }
    
  }
}
