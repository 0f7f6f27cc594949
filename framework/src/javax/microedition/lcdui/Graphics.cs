using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sasquatch.helpers;

namespace javax.microedition.lcdui
{
    /// <summary>
    /// MIDP drawing on an XNA SpriteBatch. Coordinates are translated by translate(); the clip
    /// is given in translated coordinates but stays put on screen when the translation changes,
    /// and everything drawn is cut to it. The batch begins with the first drawing, whenever that
    /// comes (games paint from Update), and ends at flush, once a frame.
    /// </summary>
    public class Graphics
    {
        /// <summary>
        /// Anchors. Images and text are always placed by their top-left corner (TOP | LEFT, 20).
        /// </summary>
        public const int LEFT = 4;
        public const int TOP = 16;

        private static Effect spriteFX;

        private readonly SpriteBatch batch;
        private readonly Texture2D pixel;
        private bool begun;
        private SpriteBlendMode blend = SpriteBlendMode.AlphaBlend, batchBlend;
        private SpriteSortMode batchSort;
        private int tx, ty;
        private Rectangle clip;
        private Color color = Color.Black;
        private byte alpha = 255;

        public Graphics(SpriteBatch batch)
        {
            this.batch = batch;
            pixel = new Texture2D(batch.GraphicsDevice, 1, 1);
            pixel.SetData(new Color[] { Color.White });
            clip = new Rectangle(0, 0, GameConstants.BackBufferW, GameConstants.BackBufferH);
        }

        /// <summary>
        /// The shader that sprites can be drawn with; drawing with it needs an immediate batch.
        /// </summary>
        public static Effect getSpriteFX()
        {
            if (spriteFX == null)
            {
                spriteFX = new Effect(game.GameCanvas.getDevice()) { Name = "spriteFX" };
            }
            return spriteFX;
        }

        /// <summary>
        /// The batch, begun in the current blend mode, for code that draws on it directly.
        /// </summary>
        public SpriteBatch getSpriteBatch()
        {
            return getBatch(SpriteSortMode.Deferred);
        }

        private SpriteBatch getBatch(SpriteSortMode sort)
        {
            if (begun && (batchBlend != blend || batchSort != sort))
            {
                flush();
            }
            if (!begun)
            {
                batch.Begin(blend, sort, SaveStateMode.None);
                batchBlend = blend;
                batchSort = sort;
                begun = true;
            }
            return batch;
        }

        /// <summary>
        /// Ends the batch, which hands what was drawn to the device.
        /// </summary>
        internal void flush()
        {
            if (begun)
            {
                batch.End();
                begun = false;
            }
        }

        /// <summary>
        /// 1 draws additively (light trails), 2 and anything else blends by alpha.
        /// </summary>
        public void setBlendMode(int mode)
        {
            blend = mode == 1 ? SpriteBlendMode.Additive : SpriteBlendMode.AlphaBlend;
        }

        public void translate(int dx, int dy)
        {
            tx += dx;
            ty += dy;
        }

        public int getTranslateX()
        {
            return tx;
        }

        public int getTranslateY()
        {
            return ty;
        }

        public void setClip(int x, int y, int width, int height)
        {
            clip = new Rectangle(x + tx, y + ty, Math.Max(0, width), Math.Max(0, height));
        }

        /// <summary>
        /// Narrows the clip to its overlap with the given rectangle. Sizes may be as large as
        /// int.MaxValue.
        /// </summary>
        public void clipRect(int x, int y, int width, int height)
        {
            long l = Math.Max(clip.X, (long)x + tx), t = Math.Max(clip.Y, (long)y + ty);
            long r = Math.Min(clip.Right, (long)x + tx + width), b = Math.Min(clip.Bottom, (long)y + ty + height);
            clip = new Rectangle((int)l, (int)t, (int)Math.Max(0, r - l), (int)Math.Max(0, b - t));
        }

        public int getClipX()
        {
            return clip.X - tx;
        }

        public int getClipY()
        {
            return clip.Y - ty;
        }

        public int getClipWidth()
        {
            return clip.Width;
        }

        public int getClipHeight()
        {
            return clip.Height;
        }

        /// <summary>
        /// Sets the colour as 0xAARRGGBB, alpha included. A colour with no alpha byte, written
        /// the MIDP way as 0xRRGGBB, is opaque.
        /// </summary>
        public void setColor(uint argb)
        {
            color = new Color((byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            alpha = (byte)(argb >> 24);
            if (alpha == 0)
            {
                alpha = 255;
            }
        }

        /// <summary>
        /// The alpha (0-255) of rectangles and text, until the next setColor.
        /// </summary>
        public void setAlpha(int alpha)
        {
            this.alpha = (byte)Math.Clamp(alpha, 0, 255);
        }

        private Color paintColor()
        {
            return new Color(color.R, color.G, color.B, alpha);
        }

        public void drawImage(Texture2D img, int x, int y, int anchor)
        {
            draw(img, x, y, new Rectangle(0, 0, img.Width, img.Height), 0, 0, Vector2.Zero, 1, Color.White, SpriteSortMode.Deferred);
        }

        public void drawImage(Texture2D img, int x, int y, int anchor, int transform, float rotation, Vector2 origin, float scale, byte alpha)
        {
            drawImage(img, x, y, anchor, transform, rotation, origin, scale, alpha, null);
        }

        /// <summary>
        /// Draws img with its top-left corner at (x, y), turned by rotation degrees and scaled
        /// about origin (an offset from that corner). transform takes the Sprite TRANS_* values
        /// that flip: TRANS_MIRROR, TRANS_MIRROR_ROT180 and TRANS_ROT180. alpha fades the whole
        /// image. With an effect the image is drawn in an immediate batch.
        /// </summary>
        public void drawImage(Texture2D img, int x, int y, int anchor, int transform, float rotation, Vector2 origin, float scale, byte alpha, Effect effect)
        {
            draw(img, x, y, new Rectangle(0, 0, img.Width, img.Height), transform, rotation, origin, scale,
                 new Color(255, 255, 255, alpha), effect == null ? SpriteSortMode.Deferred : SpriteSortMode.Immediate);
        }

        /// <summary>
        /// Draws the part src of img with its top-left corner at (x, y).
        /// </summary>
        internal void drawRegion(Texture2D img, Rectangle src, int x, int y)
        {
            draw(img, x, y, src, 0, 0, Vector2.Zero, 1, Color.White, SpriteSortMode.Deferred);
        }

        private void draw(Texture2D img, int x, int y, Rectangle src, int transform, float rotation, Vector2 origin, float scale, Color tint, SpriteSortMode sort)
        {
            // TRANS_MIRROR (2) flips left to right, TRANS_MIRROR_ROT180 (1) top to bottom, and
            // TRANS_ROT180 (3) both.
            SpriteEffects fx = ((transform & 2) != 0 ? SpriteEffects.FlipHorizontally : SpriteEffects.None)
                             | ((transform & 1) != 0 ? SpriteEffects.FlipVertically : SpriteEffects.None);
            float left = x + tx + origin.X * (1 - scale), top = y + ty + origin.Y * (1 - scale);
            Rectangle dest = new Rectangle((int)left, (int)top, (int)Math.Ceiling(src.Width * scale), (int)Math.Ceiling(src.Height * scale));
            Rectangle vis = Rectangle.Intersect(dest, clip);
            if (vis.Width <= 0 || vis.Height <= 0)
            {
                return;
            }
            if (rotation != 0)
            {
                // A turned image is only culled by its unturned box, not cut to the clip.
                getBatch(sort).Draw(img, new Vector2(x + tx + origin.X, y + ty + origin.Y), src, tint,
                                    MathHelper.ToRadians(rotation), origin, scale, fx, 0);
                return;
            }
            // Only the source part that lands inside the clip is drawn; a flipped image takes
            // that part from the opposite side.
            int sx = (fx & SpriteEffects.FlipHorizontally) != 0 ? dest.Right - vis.Right : vis.X - dest.X;
            int sy = (fx & SpriteEffects.FlipVertically) != 0 ? dest.Bottom - vis.Bottom : vis.Y - dest.Y;
            Rectangle part = new Rectangle(src.X + (int)(sx / scale), src.Y + (int)(sy / scale), 0, 0);
            part.Width = Math.Min(src.Right - part.X, (int)Math.Ceiling(vis.Width / scale));
            part.Height = Math.Min(src.Bottom - part.Y, (int)Math.Ceiling(vis.Height / scale));
            getBatch(sort).Draw(img, new Vector2(vis.X, vis.Y), part, tint, 0, Vector2.Zero, scale, fx, 0);
        }

        /// <summary>
        /// Fills the rectangle in the current colour and alpha.
        /// </summary>
        public void fillRect(int x, int y, int width, int height)
        {
            Rectangle vis = Rectangle.Intersect(new Rectangle(x + tx, y + ty, width, height), clip);
            if (vis.Width > 0 && vis.Height > 0)
            {
                getBatch(SpriteSortMode.Deferred).Draw(pixel, vis, paintColor());
            }
        }

        /// <summary>
        /// As in MIDP, the outline covers width + 1 by height + 1 pixels.
        /// </summary>
        public void drawRect(int x, int y, int width, int height)
        {
            fillRect(x, y, width + 1, 1);
            fillRect(x, y + height, width + 1, 1);
            fillRect(x, y + 1, 1, height - 1);
            fillRect(x + width, y + 1, 1, height - 1);
        }

        public void fillRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
        {
            roundRect(x, y, width, height, arcWidth, arcHeight, false);
        }

        public void drawRoundRect(int x, int y, int width, int height, int arcWidth, int arcHeight)
        {
            roundRect(x, y, width + 1, height + 1, arcWidth, arcHeight, true);
        }

        /// <summary>
        /// Draws row by row: each of the top and bottom arcHeight/2 rows is inset by the
        /// quarter ellipse of the corner. An outline joins each corner row to the row before it,
        /// so the curve has no gaps; the first row spans the whole top edge.
        /// </summary>
        private void roundRect(int x, int y, int w, int h, int arcW, int arcH, bool outline)
        {
            int rx = Math.Min(arcW, w) / 2, ry = Math.Min(arcH, h) / 2;
            int last = w / 2;
            for (int r = 0; r < ry; r++)
            {
                double d = 1 - (r + 0.5) / ry;
                int inset = rx - (int)Math.Round(rx * Math.Sqrt(1 - d * d));
                int span = outline ? Math.Max(1, last - inset) : w - 2 * inset;
                foreach (int row in new int[] { y + r, y + h - 1 - r })
                {
                    fillRect(x + inset, row, span, 1);
                    if (outline)
                    {
                        fillRect(x + w - inset - span, row, span, 1);
                    }
                }
                last = inset;
            }
            if (outline)
            {
                fillRect(x, y + ry, 1, h - 2 * ry);
                fillRect(x + w - 1, y + ry, 1, h - 2 * ry);
            }
            else
            {
                fillRect(x, y + ry, w, h - 2 * ry);
            }
        }

        /// <summary>
        /// Draws s with its top-left corner at (x, y) in the current colour and alpha. Text
        /// wholly outside the clip is not drawn.
        /// </summary>
        internal void drawString(SpriteFont f, string s, int x, int y)
        {
            Vector2 size = f.MeasureString(s);
            if (new Rectangle(x + tx, y + ty, (int)size.X + 1, (int)size.Y).Intersects(clip))
            {
                getBatch(SpriteSortMode.Deferred).DrawString(f, s, new Vector2(x + tx, y + ty), paintColor());
            }
        }
    }
}
