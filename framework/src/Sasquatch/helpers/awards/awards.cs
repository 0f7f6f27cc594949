using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sasquatch.helpers.Highscores2;

namespace Sasquatch.helpers.awards
{
    /// <summary>
    /// Records the awards each gamer achieves and shows a notification (dock, icon, title, text)
    /// for SHOWMS when one is achieved for the first time. The static calls work before any
    /// instance exists: the records live in Storage per gamertag, together with the gamer's
    /// continue data, and are saved with it. Names, icons and texts line up by index.
    /// </summary>
    public class awards : DrawableGameComponent
    {
        public const int SHOWMS = 4000;

        private static awards instance;
        private static string[] names;
        private static string[] icons;
        private static string[][] texts;
        private static string gamerTag;
        private static List<int> pending = new List<int>();
        private static long shownSince;

        private string dockName;
        private Texture2D dock;
        private Texture2D[] iconImages;
        private SpriteFont font;
        private SpriteBatch batch;

        public awards(Game game, string dock, string[] names, string[] icons, string[][] texts)
            : base(game)
        {
            dockName = dock;
            awards.names = names;
            awards.icons = icons;
            awards.texts = texts;
            // Only the latest instance shows notifications.
            instance = this;
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            dock = Game.Content.Load<Texture2D>(dockName);
            font = Game.Content.Load<SpriteFont>("awards/pericles");
            iconImages = new Texture2D[icons.Length];
            for (int i = 0; i < icons.Length; i++)
                iconImages[i] = Game.Content.Load<Texture2D>(icons[i]);
            base.LoadContent();
        }

        /// <summary>
        /// Records award i for the current gamer; only the first time is it shown.
        /// </summary>
        public static void notifyAwardAchieved(int i)
        {
            GamerData d = current(true);
            if (d == null || d.Awards.Contains(i))
                return;
            d.Awards.Add(i);
            if (instance != null)
                pending.Add(i);
        }

        /// <summary>
        /// The names of the current gamer's awards separated by commas, or null when there are
        /// none or the names are not known yet.
        /// </summary>
        public static string getAwardsAchieved()
        {
            GamerData d = current(false);
            if (d == null || names == null || d.Awards.Count == 0)
                return null;
            List<string> achieved = new List<string>();
            foreach (int i in d.Awards)
                achieved.Add(names[i]);
            return string.Join(",", achieved.ToArray());
        }

        public static void setData(string data)
        {
            GamerData d = current(true);
            if (d != null)
                d.Data = data;
        }

        public static string getData()
        {
            GamerData d = current(false);
            return d == null ? null : d.Data;
        }

        public static void setGamerTag(string tag)
        {
            gamerTag = tag;
        }

        /// <summary>
        /// Forgets the current gamer and drops the notifications not shown yet. The records stay.
        /// </summary>
        public static void reset()
        {
            gamerTag = null;
            pending.Clear();
            shownSince = 0;
        }

        internal static int count()
        {
            return names == null ? 0 : names.Length;
        }

        internal static bool isAchieved(int i)
        {
            GamerData d = current(false);
            return d != null && d.Awards.Contains(i);
        }

        internal static string getIcon(int i)
        {
            return icons[i];
        }

        internal static string[] getTexts(int i)
        {
            return texts[i];
        }

        private static GamerData current(bool create)
        {
            if (Storage.Instance == null)
                return null;
            return Storage.Instance.getGamer(gamerTag == null ? "" : gamerTag, create);
        }

        public override void Update(GameTime gameTime)
        {
            if (this == instance && pending.Count > 0)
            {
                long now = java.lang.system.currentTimeMillis();
                if (shownSince == 0)
                    shownSince = now;
                else if (now - shownSince > SHOWMS)
                {
                    pending.RemoveAt(0);
                    shownSince = 0;
                }
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// The dock sits centred near the bottom; the icon on its left, title and text beside it.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            if (this != instance || pending.Count == 0 || shownSince == 0)
                return;
            int i = pending[0];
            int x = (GameConstants.ScreenW - dock.Width) / 2;
            int y = GameConstants.ScreenH - dock.Height - 60;
            Texture2D icon = iconImages[i];
            batch.Begin(SpriteBlendMode.AlphaBlend);
            batch.Draw(dock, new Vector2(x, y), Color.White);
            batch.Draw(icon, new Vector2(x + 10, y + (dock.Height - icon.Height) / 2), Color.White);
            batch.DrawString(font, texts[i][0], new Vector2(x + icon.Width + 20, y + 10), Color.White);
            batch.DrawString(font, texts[i][1], new Vector2(x + icon.Width + 20, y + 10 + font.LineSpacing), Color.White);
            batch.End();
            base.Draw(gameTime);
        }
    }
}
