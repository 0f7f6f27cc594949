// Stand-in for XNA Game Studio 3.1: the content manager, reading PNG images and .spritefont descriptions, see README.
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Microsoft.Xna.Framework.Content
{
    public class ContentLoadException : Exception
    {
        public ContentLoadException(string message, Exception inner = null) : base(message, inner) { }
    }

    public class ContentManager : IDisposable
    {
        readonly Dictionary<string, object> loaded = new Dictionary<string, object>();
        static readonly GraphicsDevice spareDevice = new GraphicsDevice();
        internal Game game;

        public ContentManager() : this(null, "") { }
        public ContentManager(IServiceProvider serviceProvider) : this(serviceProvider, "") { }

        public ContentManager(IServiceProvider serviceProvider, string rootDirectory)
        {
            ServiceProvider = serviceProvider;
            RootDirectory = rootDirectory;
        }

        public IServiceProvider ServiceProvider { get; private set; }
        public string RootDirectory { get; set; }

        /// <summary>
        /// Reads .png and .spritefont source files where XNA reads compiled .xnb assets, and only
        /// Texture2D and SpriteFont can be loaded.
        /// </summary>
        public virtual T Load<T>(string assetName)
        {
            string key = assetName.Replace('\\', '/');
            lock (loaded)
            {
                if (loaded.TryGetValue(key, out object asset))
                    return (T)asset;
                string path = Path.Combine(AppContext.BaseDirectory, RootDirectory.Replace('\\', '/'), key);
                try
                {
                    if (typeof(T) == typeof(Texture2D))
                        asset = LoadTexture(path + ".png");
                    else if (typeof(T) == typeof(SpriteFont))
                    {
                        SpriteFont font = SpriteFont.FromDescription(path + ".spritefont");
                        font.Name = Path.GetFileName(assetName);
                        asset = font;
                    }
                    else
                        throw new ContentLoadException("Cannot load " + typeof(T).Name + " assets");
                }
                catch (Exception e) when (!(e is ContentLoadException))
                {
                    throw new ContentLoadException("Error loading \"" + assetName + "\": " + e.Message, e);
                }
                loaded[key] = asset;
                return (T)asset;
            }
        }

        Texture2D LoadTexture(string path)
        {
            using Stream stream = File.OpenRead(path);
            ImageResult image = ImageResult.FromStream(stream, ColorComponents.RedGreenBlueAlpha);
            Color[] pixels = new Color[image.Width * image.Height];
            for (int i = 0; i < pixels.Length; i++)
                pixels[i] = new Color(image.Data[4 * i], image.Data[4 * i + 1], image.Data[4 * i + 2], image.Data[4 * i + 3]);
            // With no game it falls back to a shared device; XNA's ContentManager takes the device
            // from its service provider and fails without one.
            Texture2D texture = new Texture2D(game?.GraphicsDevice ?? spareDevice, image.Width, image.Height);
            texture.SetData(pixels);
            texture.Name = Path.GetFileNameWithoutExtension(path);
            return texture;
        }

        public virtual void Unload()
        {
            lock (loaded)
            {
                foreach (object asset in loaded.Values)
                    (asset as IDisposable)?.Dispose();
                loaded.Clear();
            }
        }

        public void Dispose()
        {
            Unload();
        }
    }
}
