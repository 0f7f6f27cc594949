using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace javax.microedition.lcdui
{
    /// <summary>
    /// A bitmap font on a SpriteFont. The game registers its fonts by name in FONT.
    /// </summary>
    public class font
    {
        public static Dictionary<string, font> FONT = new Dictionary<string, font>();

        private readonly SpriteFont spriteFont;

        public font(SpriteFont spriteFont)
        {
            this.spriteFont = spriteFont;
        }

        public static font getFont(string name)
        {
            return FONT[name];
        }

        public SpriteFont getSpriteFont()
        {
            return spriteFont;
        }

        /// <summary>
        /// Draws s with its top-left corner at (x, y) in g's colour and alpha.
        /// </summary>
        public void drawstring(Graphics g, string s, int x, int y)
        {
            g.drawString(spriteFont, s, x, y);
        }

        public int stringWidth(string s)
        {
            return (int)System.Math.Ceiling(spriteFont.MeasureString(s).X);
        }

        public int charWidth(char c)
        {
            return stringWidth(c.ToString());
        }

        public int getHeight()
        {
            return spriteFont.LineSpacing;
        }

        /// <summary>
        /// Extra pixels between characters; it changes the font for every user of it.
        /// </summary>
        public void setSpacing(int spacing)
        {
            spriteFont.Spacing = spacing;
        }
    }
}
