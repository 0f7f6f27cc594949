using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using javax.microedition.lcdui;

namespace Sasquatch.helpers
{
    /// <summary>
    /// A banner at height y that scrolls its strings right to left, one after the other, with the
    /// fonts_scorrevole font. It moves and shows only while enabled and paintAnnouncements is set.
    /// </summary>
    public class TextStripe : DrawableGameComponent
    {
        public static bool paintAnnouncements;

        /// <summary>
        /// Pixels scrolled per update.
        /// </summary>
        public const int SPEED = 3;

        private string[] strings;
        private int y;
        private int current;
        private float x;
        private SpriteBatch batch;

        public TextStripe(Game game, string[] strings, int y)
            : base(game)
        {
            this.strings = strings;
            this.y = y;
            x = GameConstants.ScreenW;
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        private SpriteFont getFont()
        {
            font f;
            return font.FONT != null && font.FONT.TryGetValue("fonts_scorrevole", out f) ? f.getSpriteFont() : null;
        }

        /// <summary>
        /// Once a string has left the screen on the left, the next one comes in from the right.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            SpriteFont f = getFont();
            if (paintAnnouncements && f != null)
            {
                x -= SPEED;
                if (x + f.MeasureString(strings[current]).X < 0)
                {
                    current = (current + 1) % strings.Length;
                    x = GameConstants.ScreenW;
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteFont f = getFont();
            if (!Enabled || !paintAnnouncements || f == null)
                return;
            batch.Begin(SpriteBlendMode.AlphaBlend);
            batch.DrawString(f, strings[current], new Vector2((int)x, y), Color.White);
            batch.End();
            base.Draw(gameTime);
        }
    }
}
