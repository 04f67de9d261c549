/*
 * Copies the visible window of a larger render target to the screen. On every Draw, SetupViewport
 * picks the window's top left corner from the player's sprite position. Draw then copies a
 * viewport-sized rectangle from that corner to the screen origin under the resolution transform.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BpEngine;

using Microsoft.Xna.Framework.Content;

namespace Battlepaths.Screens.Drawers
{
  /// <summary>
  /// Drawer helper class that draws the visible part of the render target on screen.
  /// </summary>
  internal class ViewportDrawer : Component
  {
    private RenderTarget2D source_;

    // Needed to adjust display during scrolling.
    private IntTupel viewportTopLeft_ = new IntTupel();

    public ViewportDrawer(RenderTarget2D source)
    {
      source_ = source;
    }

    public override void Draw()
    {
      SetupViewport();

      base.SpriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, null, null, null, null, Resolution.GetTransformationMatrix());

      SpriteBatch.Draw(
        source_,
        new Vector2(0, 0),
        new Rectangle(
          viewportTopLeft_.X,
          viewportTopLeft_.Y,
          Constants.ViewportWidth,
          Constants.ViewportHeight
        ),
        Color.White
      );

      base.SpriteBatch.End();
    }

    // Get viewport boundaries so player is centered as long as possible.
    private void SetupViewport()
    {
      bool centerHorizontal = false;
      bool centerVertical = false;

      IntTupel playerPositionOnScreen = PlayerState.PlayerPositionOnRenderTarget;
      IntTupel lastPlayerPositionOnScreen = PlayerState.LastPlayerPositionOnRenderTarget;

      // The view centres only when the player is at render-target column 7 and was there on the
      // previous update too; row 5 is checked the same way. Otherwise the window snaps to a fixed
      // offset.
      if (playerPositionOnScreen.X == 7 && playerPositionOnScreen.X == lastPlayerPositionOnScreen.X)
      {
        centerHorizontal = true;
      }
      if (playerPositionOnScreen.Y == 5 && playerPositionOnScreen.Y == lastPlayerPositionOnScreen.Y)
      {
        centerVertical = true;
      }

      if (centerHorizontal)
      {
        // The sprite's left edge minus 520 plus 40 gives the corner; a sprite at x 1200 gives 720.
        // The result is then clamped to the range from 0 to the source width minus the viewport
        // width.
        viewportTopLeft_.X = PlayerState.SpriteUpperLeft.X - 520 + 40;

        if (viewportTopLeft_.X < 0)
        {
          viewportTopLeft_.X = 0;
        }
        if (viewportTopLeft_.X > source_.Width - Constants.ViewportWidth)
        {
          viewportTopLeft_.X = source_.Width - Constants.ViewportWidth;
        }
      }
      else
      {
        // When not centring, the window starts one grid cell in, skipping the render target's
        // first column of cells.
        viewportTopLeft_.X = GameParameters.GridSize;
      }

      if (centerVertical)
      {
        // Same as the horizontal case with 360 instead of 520; a sprite at y 800 gives 480 before
        // clamping.
        viewportTopLeft_.Y = PlayerState.SpriteUpperLeft.Y - 360 + 40;

        if (viewportTopLeft_.Y < 0)
        {
          viewportTopLeft_.Y = 0; 
        }
        if (viewportTopLeft_.Y > source_.Height - Constants.ViewportHeight)
        {
          viewportTopLeft_.Y = source_.Height - Constants.ViewportHeight;
        }
      }
      else
      {
        viewportTopLeft_.Y = GameParameters.GridSize;
      }
    }

  }
}
