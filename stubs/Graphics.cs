// Stand-in for XNA Game Studio 3.1: Color, textures, sprite batch, fonts (nothing is drawn; frame text is printed), see README.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Xna.Framework.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }
        public byte A { get; set; }

        // One int constructor (clamped) serves the XNA 3.1 byte calls too: a byte overload beside it would make mixed calls ambiguous.
        public Color(int r, int g, int b, int a)
        {
            R = Clamp(r);
            G = Clamp(g);
            B = Clamp(b);
            A = Clamp(a);
        }

        public Color(int r, int g, int b) : this(r, g, b, 255) { }
        public Color(float r, float g, float b, float a) : this(Clamp(r), Clamp(g), Clamp(b), Clamp(a)) { }
        public Color(float r, float g, float b) : this(r, g, b, 1f) { }
        public Color(Color rgb, int a) : this(rgb.R, rgb.G, rgb.B, a) { }

        static byte Clamp(int v) => (byte)(v < 0 ? 0 : v > 255 ? 255 : v);
        static int Clamp(float v) => (int)Math.Round(255 * (v < 0 || float.IsNaN(v) ? 0 : v > 1 ? 1 : v));

        public static Color TransparentBlack => new Color(0, 0, 0, 0);
        public static Color TransparentWhite => new Color(255, 255, 255, 0);
        public static Color White => new Color(255, 255, 255, 255);
        public static Color Black => new Color(0, 0, 0, 255);
        public static Color Red => new Color(255, 0, 0, 255);
        public static Color Green => new Color(0, 128, 0, 255);
        public static Color Blue => new Color(0, 0, 255, 255);
        public static Color Yellow => new Color(255, 255, 0, 255);
        public static Color Gray => new Color(128, 128, 128, 255);
        public static Color CornflowerBlue => new Color(100, 149, 237, 255);

        public static bool operator ==(Color a, Color b) => a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
        public static bool operator !=(Color a, Color b) => !(a == b);

        public bool Equals(Color other) => this == other;
        public override bool Equals(object obj) => obj is Color c && this == c;
        public override int GetHashCode() => HashCode.Combine(R, G, B, A);
        public override string ToString() => "{R:" + R + " G:" + G + " B:" + B + " A:" + A + "}";
    }

    public enum TextureUsage { None = 0, AutoGenerateMipMap = 1024, Linear = 0x40000000, Tiled = int.MinValue }
    public enum SurfaceFormat { Unknown = -1, Color = 1, Bgr32 = 2, Alpha8 = 15 }
    public enum SpriteBlendMode { None, AlphaBlend, Additive }
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    public enum SaveStateMode { None, SaveState }

    [Flags]
    public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 256 }

    public class GraphicsDevice : IDisposable
    {
        // Headless: clearing the screen draws nothing.
        public void Clear(Color color) { }

        public void Dispose() { }
    }

    public class Effect : IDisposable
    {
        public Effect(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public string Name { get; set; }

        public void Dispose() { }
    }

    public class Texture2D : IDisposable
    {
        Color[] pixels;

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
            : this(graphicsDevice, width, height, 1, TextureUsage.None, SurfaceFormat.Color) { }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, TextureUsage usage, SurfaceFormat format)
        {
            if (width <= 0 || height <= 0)
                throw new ArgumentOutOfRangeException(width <= 0 ? "width" : "height");
            GraphicsDevice = graphicsDevice;
            Width = width;
            Height = height;
            LevelCount = Math.Max(1, numberLevels);
            TextureUsage = usage;
            Format = format;
            pixels = new Color[width * height];
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int LevelCount { get; private set; }
        public TextureUsage TextureUsage { get; private set; }
        public SurfaceFormat Format { get; private set; }
        public string Name { get; set; }
        public bool IsDisposed { get; private set; }

        static Color[] AsColors<T>(T[] data)
        {
            if (data is Color[] c)
                return c;
            throw new NotSupportedException("Only Color texture data is supported");
        }

        Rectangle Area(int level, Rectangle? rect, int startIndex, int elementCount, int length)
        {
            if (level != 0)
                throw new NotSupportedException("Only level 0 is kept");
            Rectangle r = rect ?? new Rectangle(0, 0, Width, Height);
            if (r.X < 0 || r.Y < 0 || r.Width <= 0 || r.Height <= 0 || r.Right > Width || r.Bottom > Height)
                throw new ArgumentException("The rectangle is outside the texture");
            if (startIndex < 0 || elementCount != r.Width * r.Height || startIndex + elementCount > length)
                throw new ArgumentException("The element count does not match the area, or the array is too small");
            return r;
        }

        public void SetData<T>(T[] data) where T : struct => SetData(0, null, data, 0, data.Length);
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct => SetData(0, null, data, startIndex, elementCount);

        public void SetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            Color[] src = AsColors(data);
            Rectangle r = Area(level, rect, startIndex, elementCount, src.Length);
            for (int y = 0; y < r.Height; y++)
                Array.Copy(src, startIndex + y * r.Width, pixels, (r.Y + y) * Width + r.X, r.Width);
        }

        public void GetData<T>(T[] data) where T : struct => GetData(0, null, data, 0, data.Length);
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct => GetData(0, null, data, startIndex, elementCount);

        public void GetData<T>(int level, Rectangle? rect, T[] data, int startIndex, int elementCount) where T : struct
        {
            Color[] dst = AsColors(data);
            Rectangle r = Area(level, rect, startIndex, elementCount, dst.Length);
            for (int y = 0; y < r.Height; y++)
                Array.Copy(pixels, (r.Y + y) * Width + r.X, dst, startIndex + y * r.Width, r.Width);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }

    public class SpriteFont
    {
        readonly float advance, spaceAdvance;

        // Metrics from an XNA .spritefont description: Size (points at 96 dpi) and Spacing.
        internal SpriteFont(float size, float spacing)
        {
            float em = size * 96f / 72f;
            advance = (float)Math.Round(em * 0.55f);
            spaceAdvance = (float)Math.Round(em * 0.3f);
            LineSpacing = (int)Math.Ceiling(em * 1.15f);
            Spacing = spacing;
        }

        internal static SpriteFont FromDescription(string path)
        {
            XElement asset = XDocument.Load(path).Descendants("Asset").First();
            float size = float.Parse(asset.Element("Size").Value, System.Globalization.CultureInfo.InvariantCulture);
            XElement spacing = asset.Element("Spacing");
            return new SpriteFont(size, spacing == null ? 0 : float.Parse(spacing.Value, System.Globalization.CultureInfo.InvariantCulture));
        }

        public int LineSpacing { get; set; }
        public float Spacing { get; set; }
        internal string Name;

        public Vector2 MeasureString(string text)
        {
            float width = 0, line = 0;
            int lines = 1;
            foreach (char c in text)
            {
                if (c == '\r')
                    continue;
                if (c == '\n')
                {
                    line = 0;
                    lines++;
                    continue;
                }
                line += (c == ' ' ? spaceAdvance : advance) + Spacing;
                width = Math.Max(width, line);
            }
            return new Vector2(width, lines * LineSpacing);
        }
    }

    public class SpriteBatch : IDisposable
    {
        static readonly object frameLock = new object();
        static readonly List<string> frameTexts = new List<string>();
        static SpriteFont lastFont;
        static DateTime lastPrint = DateTime.MinValue;

        // Text drawn in the last finished frame, joined by " | ", and the number of finished frames.
        internal static string LastFrameText = "";
        internal static long FrameCount;

        bool inBegin;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            GraphicsDevice = graphicsDevice ?? throw new ArgumentNullException(nameof(graphicsDevice));
        }

        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsDisposed { get; private set; }

        // Ends the frame (Game.EndDraw): its text becomes LastFrameText and is printed at most once a second.
        internal static void EndFrame()
        {
            lock (frameLock)
            {
                LastFrameText = string.Join(" | ", frameTexts);
                frameTexts.Clear();
                lastFont = null;
                FrameCount++;
                if (LastFrameText.Length > 0 && DateTime.UtcNow - lastPrint >= TimeSpan.FromSeconds(1))
                {
                    lastPrint = DateTime.UtcNow;
                    Console.Out.WriteLine(LastFrameText);
                    Console.Out.Flush();
                }
            }
        }

        public void Begin() => Begin(SpriteBlendMode.AlphaBlend, SpriteSortMode.Deferred, SaveStateMode.None);
        public void Begin(SpriteBlendMode blendMode) => Begin(blendMode, SpriteSortMode.Deferred, SaveStateMode.None);

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode)
        {
            if (inBegin)
                throw new InvalidOperationException("End must be called before Begin can be called again");
            inBegin = true;
        }

        public void End()
        {
            if (!inBegin)
                throw new InvalidOperationException("Begin must be called before End");
            inBegin = false;
        }

        void Check(object texture)
        {
            if (texture == null)
                throw new ArgumentNullException("texture");
            if (!inBegin)
                throw new InvalidOperationException("Begin must be called before Draw");
        }

        public void Draw(Texture2D texture, Vector2 position, Color color) => Check(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) => Check(texture);
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) => Check(texture);
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) => Check(texture);
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) => Check(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) => Check(texture);
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) => Check(texture);

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            Check(spriteFont);
            if (text == null)
                throw new ArgumentNullException(nameof(text));
            if (text.Length > 0)
                lock (frameLock)
                {
                    // A change of font is shown as <font>, so a highlighted menu entry can be told.
                    frameTexts.Add((spriteFont != lastFont ? "<" + spriteFont.Name + "> " : "") + text.Replace("\r", "").Replace('\n', ' '));
                    lastFont = spriteFont;
                }
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color);
        }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
