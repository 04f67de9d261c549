/*
 * Builds solid-colour and one-pixel-outline textures in memory for use as UI panel backgrounds and
 * frames. Each method fills a Color array row by row and uploads it to a new texture with SetData.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Battlepaths.Screens
{
	public static class BpGraphics
	{
		public static Texture2D CreatePanelTexture(GraphicsDevice graphicsDevice, int width, int height)
		{
			// The default panel colour is a dark grey at 80 % opacity, so whatever lies behind the
			// panel stays faintly visible.
			return CreatePanelTexture(graphicsDevice, width, height, new Color(0.1f, 0.1f, 0.1f, 0.8f));
		}

		public static Texture2D CreatePanelTexture(GraphicsDevice graphicsDevice, int width, int height, Color color)
		{
			// Create Box
			int numElements = width * height;
			// The array length must equal width * height for SetData to fill the whole texture,
			// and the pixels are laid out row by row.
			Color[] pixels = new Color[numElements];
			Texture2D texture = new Texture2D(graphicsDevice, width, height, false, SurfaceFormat.Color);
			
			for (int i = 0; i < numElements; i++)
			{
				pixels[i] = color;
			}
			
			texture.SetData<Color>(pixels);

			return texture;
		}

		public static Texture2D CreateBorderTexture(GraphicsDevice graphicsDevice, int width, int height, Color color)
		{
		
			Color emptyColor = new Color(0f, 0f, 0f, 0f);
			// Create Box
			int numElements = width * height;
			Color[] pixels = new Color[numElements];
			Texture2D texture = new Texture2D(graphicsDevice, width, height, false, SurfaceFormat.Color);
			
			int currentLine = -1;
			for (int i = 0; i < numElements; i++)
			{
				// currentLine starts at -1 and increases on every index divisible by width, so it
				// holds the row number; with width 4, i = 0..3 is row 0 and i = 4 starts row 1.
				if (i % width == 0) currentLine++;
				int currentOffsetX = i % width;
				
				// Pixels in the first or last column or row get the colour and everything inside
				// is transparent; for a 4x3 texture only the two inner pixels, i = 5 and 6, stay
				// empty.
				if (currentOffsetX == 0 || currentLine == 0 || currentOffsetX == width - 1 || currentLine == height - 1)
				{
					pixels[i] = color;
				}
				else
				{
					pixels[i] = emptyColor;
				}
			}
			
			texture.SetData<Color>(pixels);
			
			return texture;
		}
	}
}
