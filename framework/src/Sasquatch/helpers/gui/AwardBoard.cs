/*
 * Draws the award board inside the panel that Board slides in, reading every award through the
 * static calls of awards. With no award names known, count is 0, so it shows "AWARDS 0/0" and no
 * rows.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using javax.microedition.lcdui;

namespace Sasquatch.helpers.gui
{
    /// <summary>
    /// Every award with its icon, title and text, in columns of rows lines; the ones the current
    /// gamer has not achieved yet are greyed.
    /// </summary>
    public class AwardBoard : Board
    {
        private int rows;

        public AwardBoard(Game game, int rows)
            : base(game)
        {
            this.rows = rows;
        }

        protected override void paintBoard(Graphics g, int x, int y, int w, int h)
        {
            font title = font.getFont("fonts_on");
            font txt = font.getFont("fonts_txt");
            int n = awards.awards.count();
            int achieved = 0;
            for (int i = 0; i < n; i++)
                if (awards.awards.isAchieved(i))
                    achieved++;
            g.setColor(0xffffffff);
            title.drawstring(g, "AWARDS " + achieved + "/" + n, x, y);
            y += title.getHeight() + 10;
            // Columns are n / rows rounded up, so n = 7 with rows = 3 gives 3 columns of w / 3.
            // Math.Max keeps n = 0 from dividing by zero.
            int columnW = w / Math.Max(1, (n + rows - 1) / rows);
            int rowH = (h - title.getHeight() - 10) / rows;
            for (int i = 0; i < n; i++)
            {
                // Award i goes in column i / rows, row i % rows, so each column fills top to
                // bottom before the next.
                int ax = x + (i / rows) * columnW;
                int ay = y + (i % rows) * rowH;
                Texture2D icon = game.Content.Load<Texture2D>(awards.awards.getIcon(i));
                g.drawImage(icon, ax, ay, Graphics.TOP | Graphics.LEFT);
                g.setColor(awards.awards.isAchieved(i) ? 0xffffffff : 0xff707070);
                txt.drawstring(g, awards.awards.getTexts(i)[0], ax + icon.Width + 10, ay);
                txt.drawstring(g, awards.awards.getTexts(i)[1], ax + icon.Width + 10, ay + txt.getHeight());
            }
        }
    }
}
