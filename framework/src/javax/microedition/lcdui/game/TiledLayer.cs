using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// A grid of cells over a tile image. Tiles are numbered from 1, left to right and top to
    /// bottom in the image; a cell holding 0 is empty. The layer's size is the grid's size.
    /// </summary>
    public abstract class TiledLayer : Layer
    {
        protected Image image;
        private readonly int[,] cells;
        private readonly int cellW, cellH;

        protected TiledLayer(int columns, int rows, Image image, int tileWidth, int tileHeight)
        {
            this.image = image;
            cells = new int[columns, rows];
            cellW = tileWidth;
            cellH = tileHeight;
            setWidth(columns * tileWidth);
            setHeight(rows * tileHeight);
        }

        public int getColumns()
        {
            return cells.GetLength(0);
        }

        public int getRows()
        {
            return cells.GetLength(1);
        }

        public int getCellWidth()
        {
            return cellW;
        }

        public int getCellHeight()
        {
            return cellH;
        }

        public int getCell(int col, int row)
        {
            return cells[col, row];
        }

        public void setCell(int col, int row, int tile)
        {
            if (tile < 0 || tile > (image.getWidth() / cellW) * (image.getHeight() / cellH))
            {
                throw new System.ArgumentOutOfRangeException("tile", "no tile " + tile + " in the tile image");
            }
            cells[col, row] = tile;
        }

        /// <summary>
        /// Where tile t (from 1) lies in the tile image.
        /// </summary>
        protected Rectangle getTileRect(int tile)
        {
            int perRow = image.getWidth() / cellW;
            return new Rectangle(((tile - 1) % perRow) * cellW, ((tile - 1) / perRow) * cellH, cellW, cellH);
        }

        /// <summary>
        /// The pixels of the tile in cell (col, row), cellWidth x cellHeight, row by row.
        /// </summary>
        public abstract Color[] getPixelData(int col, int row);

        /// <summary>
        /// Draws only the cells that overlap the clip; a hidden layer draws nothing.
        /// </summary>
        public override void paint(Graphics g)
        {
            if (!isVisible())
            {
                return;
            }
            int left = (int)(g.getClipX() - X), top = (int)(g.getClipY() - Y);
            int c0 = System.Math.Max(0, left / cellW), r0 = System.Math.Max(0, top / cellH);
            int c1 = System.Math.Min(getColumns() - 1, (left + g.getClipWidth()) / cellW);
            int r1 = System.Math.Min(getRows() - 1, (top + g.getClipHeight()) / cellH);
            for (int c = c0; c <= c1; c++)
            {
                for (int r = r0; r <= r1; r++)
                {
                    if (cells[c, r] != 0)
                    {
                        g.drawRegion(image, getTileRect(cells[c, r]), (int)X + c * cellW, (int)Y + r * cellH);
                    }
                }
            }
        }
    }
}
