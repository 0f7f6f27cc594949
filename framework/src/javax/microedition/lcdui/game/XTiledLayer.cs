/*
 * Gives the pixels of each cell's tile for collision tests, reading that tile's rectangle from the
 * tile image on first request and caching it, so cells showing the same tile share one array.
 */
using Microsoft.Xna.Framework.Graphics;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// A tiled layer that also gives each tile's pixels, read once from the tile image, for pixel
    /// collisions.
    /// </summary>
    public class XTiledLayer : TiledLayer
    {
        private readonly Color[][] tilePixels;

        public XTiledLayer(int columns, int rows, Image image, int tileWidth, int tileHeight)
            : base(columns, rows, image, tileWidth, tileHeight)
        {
            // One slot per tile number plus slot 0, unused because tiles count from 1; a 64x32
            // image of 16x16 tiles gives 9 slots.
            tilePixels = new Color[(image.getWidth() / tileWidth) * (image.getHeight() / tileHeight) + 1][];
        }

        public override Color[] getPixelData(int col, int row)
        {
            int tile = getCell(col, row);
            if (tile == 0)
            {
                // Empty cells have no pixels.
                return null;
            }
            if (tilePixels[tile] == null)
            {
                tilePixels[tile] = new Color[getCellWidth() * getCellHeight()];
                image.GetData<Color>(0, getTileRect(tile), tilePixels[tile], 0, tilePixels[tile].Length);
            }
            return tilePixels[tile];
        }
    }
}
