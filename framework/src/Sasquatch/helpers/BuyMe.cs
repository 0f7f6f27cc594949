using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;

namespace Sasquatch.helpers
{
    /// <summary>
    /// The trial's buy panel. It shows the proposal picked with select, or else one picked by
    /// weight: the proposals added with weight 0 show only when selected and just tell something,
    /// the others are offers to buy. A on an offer opens the marketplace for a gamer who may buy;
    /// A on the rest, or B, closes the panel and play goes on.
    /// </summary>
    public class BuyMe : CrossSell
    {
        private static int selected = -1;

        public BuyMe(Game game)
            : base(game)
        {
            showMs = 0;
        }

        /// <summary>
        /// The next time the panel opens it shows proposal i.
        /// </summary>
        public static void select(int i)
        {
            selected = i;
        }

        protected override int choose()
        {
            int i = selected >= 0 ? selected : base.choose();
            selected = -1;
            return i;
        }

        protected override void accept()
        {
            SignedInGamer gamer = Gamer.SignedInGamers[pad()];
            if (weights[shown] > 0 && gamer != null && gamer.IsSignedInToLive && !gamer.IsGuest && gamer.Privileges.AllowPurchaseContent)
                Guide.ShowMarketplace(pad());
            close();
        }

        protected override void back()
        {
            close();
        }

        protected override string hint()
        {
            return weights[shown] > 0 ? "A: BUY NOW   B: BACK" : "B: BACK";
        }
    }
}
