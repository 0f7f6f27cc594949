using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace javax.microedition.lcdui
{
    /// <summary>
    /// A texture that keeps its pixels as Color, so they can be read back for pixel collisions.
    /// </summary>
    public class Image : Texture2D
    {
        private static ContentManager content;

        public Image(GraphicsDevice device, int width, int height, int levels, TextureUsage usage, SurfaceFormat format)
            : base(device, width, height, levels, usage, format)
        {
        }

        /// <summary>
        /// Loads the content texture name (no extension, relative to the Content folder) and
        /// copies its pixels into a new Image on the running game's device.
        /// </summary>
        public static Image createImage(string name)
        {
            if (content == null)
            {
                content = new ContentManager(null, "Content");
            }
            Texture2D t = content.Load<Texture2D>(name);
            Color[] pixels = new Color[t.Width * t.Height];
            t.GetData<Color>(pixels);
            Image img = new Image(game.GameCanvas.getDevice() ?? t.GraphicsDevice, t.Width, t.Height, 1, TextureUsage.None, SurfaceFormat.Color);
            img.SetData<Color>(pixels);
            img.Name = name;
            return img;
        }

        public int getWidth()
        {
            return Width;
        }

        public int getHeight()
        {
            return Height;
        }
    }
}
