using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Sasquatch.helpers.Highscores2
{
    /// <summary>
    /// One score of one gamer in one game type. Higher scores rank first.
    /// </summary>
    public class Highscore
    {
        public string Gamertag { get; set; }
        public int Score { get; set; }
        public string Gametype { get; set; }
        public int Statistic { get; set; }

        public Highscore()
        {
        }

        /// <summary>
        /// The gamertag is the one of the gamer signed in on that pad, empty when none is.
        /// </summary>
        public Highscore(PlayerIndex playerIndex, int score)
        {
            SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
            Gamertag = gamer != null ? gamer.Gamertag : "";
            Score = score;
            Gametype = "";
        }

        internal bool sameAs(Highscore h)
        {
            return h.Gamertag == Gamertag && h.Score == Score && h.Gametype == Gametype;
        }
    }

    public class HighscoreEventArgs : EventArgs
    {
        public bool FromNetwork;
        public Highscore Score;
        public int RankInGametype;
        public int RankInGamertag;

        public HighscoreEventArgs(Highscore score, bool fromNetwork, int rankInGametype, int rankInGamertag)
        {
            Score = score;
            FromNetwork = fromNetwork;
            RankInGametype = rankInGametype;
            RankInGamertag = rankInGamertag;
        }
    }
}
