using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Sasquatch.helpers.input
{
    /// <summary>
    /// The players who joined, in joining order; GameCanvas adds the pad that presses first.
    /// </summary>
    public class Players
    {
        public static List<Players> P = new List<Players>();

        public Status playerStatus;

        public Players(PlayerIndex playerIndex)
        {
            playerStatus = new Status { playerIndex = playerIndex };
        }

        public class Status
        {
            public PlayerIndex playerIndex;

            /// <summary>
            /// The tag of the gamer signed in on this pad now, or null.
            /// </summary>
            public string gamerTag
            {
                get
                {
                    SignedInGamer gamer = Gamer.SignedInGamers[playerIndex];
                    return gamer == null ? null : gamer.Gamertag;
                }
            }
        }
    }
}
