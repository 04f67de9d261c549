using System;
using Microsoft.Xna.Framework;
using Battlepaths.Creatures;

namespace Battlepaths.Screens.Drawers
{
    /// <summary>
    /// Draws the player into the render target on its map row, and its effect animations and
    /// floating texts after all rows. While a step slides, the sprite moves from the tile it left
    /// to the tile it entered.
    /// </summary>
    public class PlayerDrawer : CreatureDrawer
    {
        private Player player_;

        public PlayerDrawer(Player p)
        {
            player_ = p;
        }

        public void DrawPlayer(int row)
        {
            if (player_.Position.Y != row)
                return;

            Rectangle destRect = GetPlayerRectangle();

            // ViewportDrawer follows this point, so the view scrolls along with the sliding sprite.
            PlayerState.SpriteUpperLeft = new IntTupel(destRect.X, destRect.Y);

            SpriteBatch.Begin();
            DrawCreatureSprite(player_, destRect);
            SpriteBatch.End();
        }

        public void DrawPlayerEffectAnimations()
        {
            Rectangle destRect = GetPlayerRectangle();

            SpriteBatch.Begin();
            DrawEffectAnimations(player_, destRect, destRect);
            SpriteBatch.End();
        }

        /// <summary>
        /// The player's tile on the render target, moved back by the part of the step still to go:
        /// a quarter into a step to the right it is 60 px left of the new tile.
        /// </summary>
        private Rectangle GetPlayerRectangle()
        {
            Rectangle destRect = GetRectangleOnRenderTarget(player_.Tile);

            if (GameState.InTileTransition)
            {
                double rest = 1.0 - Math.Min(1.0, GameState.TileTransitionProgress);

                destRect.X -= (int)(GameState.TileTransitionDirection.X * Constants.TileSize * rest);
                destRect.Y -= (int)(GameState.TileTransitionDirection.Y * Constants.TileSize * rest);
            }

            return destRect;
        }
    }
}
