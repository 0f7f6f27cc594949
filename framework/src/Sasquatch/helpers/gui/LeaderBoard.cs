using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using Sasquatch.helpers.Highscores2;

namespace Sasquatch.helpers.gui
{
    /// <summary>
    /// A dimmed panel that slides up from the bottom on doIn and back down on doOut; paint
    /// returns false once it is closed.
    /// </summary>
    public abstract class Board
    {
        /// <summary>
        /// Pixels slid per paint.
        /// </summary>
        public const int STEP = 60;
        public const int MARGIN = 80;

        protected Game game;
        private bool open;
        private int offset, direction;

        protected Board(Game game)
        {
            this.game = game;
        }

        public void doIn()
        {
            if (!open)
                offset = GameConstants.ScreenH;
            open = true;
            direction = -1;
        }

        public void doOut()
        {
            direction = 1;
        }

        public bool paint(Graphics g)
        {
            if (!open)
                return false;
            offset = Math.Max(0, Math.Min(GameConstants.ScreenH, offset + direction * STEP));
            if (direction > 0 && offset == GameConstants.ScreenH)
            {
                open = false;
                return false;
            }
            g.translate(0, offset);
            g.setColor(0xDD000000);
            g.fillRect(MARGIN, MARGIN, GameConstants.ScreenW - 2 * MARGIN, GameConstants.ScreenH - 2 * MARGIN);
            paintBoard(g, MARGIN + 30, MARGIN + 20, GameConstants.ScreenW - 2 * MARGIN - 60, GameConstants.ScreenH - 2 * MARGIN - 40);
            g.translate(0, -offset);
            return true;
        }

        protected abstract void paintBoard(Graphics g, int x, int y, int w, int h);

        /// <summary>
        /// The gamer signed in on the first player's pad, or null.
        /// </summary>
        protected static SignedInGamer me()
        {
            return GameCanvas.P.Count > 0 ? Gamer.SignedInGamers[GameCanvas.P[0]] : null;
        }
    }

    /// <summary>
    /// Storage's highscores of one game type at a time, rows lines from the scroll position, best
    /// first. The last score shown with showLast is highlighted. Bonus game scores are negative
    /// times in ms and are shown as times.
    /// </summary>
    public class LeaderBoard : Board
    {
        public static readonly string[] VIEWS = { "ONE BUTTON", "N0 BUTTON", "BONUS GAME" };

        private int rows;
        private int view;
        private int top;
        private bool friendsOnly;
        private int lastScore;
        private string lastGamertag, lastMode;

        public LeaderBoard(Game game, int rows)
            : base(game)
        {
            this.rows = rows;
        }

        public void moveUP()
        {
            top = Math.Max(0, top - 1);
        }

        public void moveDown()
        {
            top = Math.Max(0, Math.Min(top + 1, entries().Count - rows));
        }

        public void toggleView()
        {
            view = (view + 1) % VIEWS.Length;
            top = 0;
        }

        public void toggleFilterByFriends()
        {
            friendsOnly = !friendsOnly;
            top = 0;
        }

        /// <summary>
        /// Switches to that game type, when it is one of the views, and scrolls the score into
        /// the middle.
        /// </summary>
        public void showLast(int score, string gamertag, string mode)
        {
            lastScore = score;
            lastGamertag = gamertag;
            lastMode = mode;
            if (Array.IndexOf(VIEWS, mode) >= 0)
                view = Array.IndexOf(VIEWS, mode);
            List<Highscore> list = entries();
            int i = list.FindIndex(delegate(Highscore h) { return h.Score == score && h.Gamertag == gamertag; });
            top = Math.Max(0, Math.Min(i - rows / 2, list.Count - rows));
        }

        /// <summary>
        /// Friends of the first player's gamer who have a score of any type.
        /// </summary>
        public int getTotalFriendsCount()
        {
            List<string> friends = friendTags();
            List<string> found = new List<string>();
            if (Storage.Instance != null)
                foreach (Highscore h in Storage.Instance.allHighscores())
                    if (friends.Contains(h.Gamertag) && !found.Contains(h.Gamertag))
                        found.Add(h.Gamertag);
            return found.Count;
        }

        private List<string> friendTags()
        {
            List<string> tags = new List<string>();
            SignedInGamer gamer = me();
            if (gamer != null)
                foreach (FriendGamer f in gamer.GetFriends())
                    tags.Add(f.Gamertag);
            return tags;
        }

        /// <summary>
        /// The current view's scores; filtered by friends, the gamer's own stay.
        /// </summary>
        private List<Highscore> entries()
        {
            if (Storage.Instance == null)
                return new List<Highscore>();
            List<Highscore> list = Storage.Instance.GetHighscores(VIEWS[view]);
            if (friendsOnly)
            {
                List<string> tags = friendTags();
                SignedInGamer gamer = me();
                if (gamer != null)
                    tags.Add(gamer.Gamertag);
                list = list.FindAll(delegate(Highscore h) { return tags.Contains(h.Gamertag); });
            }
            return list;
        }

        protected override void paintBoard(Graphics g, int x, int y, int w, int h)
        {
            font title = font.getFont("fonts_on");
            font txt = font.getFont("fonts_txt");
            int bottom = y + h - txt.getHeight();
            g.setColor(0xffffffff);
            title.drawstring(g, "SCOREBOARD: " + VIEWS[view] + (friendsOnly ? " - FRIENDS" : ""), x, y);
            y += title.getHeight() + 10;
            List<Highscore> list = entries();
            if (list.Count == 0)
                txt.drawstring(g, "NO SCORES YET", x, y);
            for (int r = 0; r < rows && top + r < list.Count; r++)
            {
                Highscore s = list[top + r];
                g.setColor(s.Score == lastScore && s.Gamertag == lastGamertag && s.Gametype == lastMode ? 0xffffff00 : 0xffffffff);
                string score = s.Score >= 0 ? s.Score.ToString() : TimeSpan.FromMilliseconds(-s.Score).ToString(@"m\:ss\.fff");
                int ry = y + r * (txt.getHeight() + 4);
                txt.drawstring(g, (top + r + 1) + ".", x, ry);
                txt.drawstring(g, s.Gamertag, x + 80, ry);
                txt.drawstring(g, score, x + w - txt.stringWidth(score), ry);
            }
            g.setColor(0xffffffff);
            txt.drawstring(g, "UP/DOWN: SCROLL   Y: GAME TYPE   X: FRIENDS/ALL   B: BACK", x, bottom);
        }
    }
}
