using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;

namespace Sasquatch.helpers
{
    /// <summary>
    /// The panel shown on exit: once enabled it picks one of its proposals, at random by their
    /// weights, shows it centred and ends the game after SHOWMS or when A or B is pressed. BuyMe
    /// shares the panel and changes what the buttons do.
    /// </summary>
    public class CrossSell : DrawableGameComponent
    {
        public const int SHOWMS = 10000;

        private static Random random = new Random();

        protected List<Texture2D> proposals = new List<Texture2D>();
        /// <summary>
        /// How often each proposal is picked against the others; 0 = only when asked for.
        /// </summary>
        protected List<int> weights = new List<int>();
        /// <summary>
        /// The proposal on screen, -1 while none is.
        /// </summary>
        protected int shown = -1;
        /// <summary>
        /// After this long the panel times out; 0 = never.
        /// </summary>
        protected int showMs = SHOWMS;

        private long since;
        private GamePadState old;
        private Buttons pressed;
        private SpriteBatch batch;

        public CrossSell(Game game)
            : base(game)
        {
        }

        public void addProposal(Texture2D image, int weight)
        {
            proposals.Add(image);
            weights.Add(weight);
        }

        protected override void LoadContent()
        {
            batch = new SpriteBatch(GraphicsDevice);
            base.LoadContent();
        }

        protected static PlayerIndex pad()
        {
            return GameCanvas.P.Count > 0 ? GameCanvas.P[0] : PlayerIndex.One;
        }

        protected virtual int choose()
        {
            int total = 0;
            foreach (int w in weights)
                total += w;
            int r = total > 0 ? random.Next(total) : 0;
            for (int i = 0; i < weights.Count; i++)
            {
                if (r < weights[i])
                    return i;
                r -= weights[i];
            }
            return 0;
        }

        /// <summary>
        /// A or B counts when it is released after going down while the proposal is on screen:
        /// the press that opened the panel does not close it, and the one that closes it has
        /// already been refused by whatever waits under the panel.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            GamePadState state = GamePad.GetState(pad());
            if (shown < 0)
            {
                shown = choose();
                since = java.lang.system.currentTimeMillis();
                pressed = 0;
            }
            else if (pressed == 0)
            {
                if (state.IsButtonDown(Buttons.A) && old.IsButtonUp(Buttons.A))
                    pressed = Buttons.A;
                else if (state.IsButtonDown(Buttons.B) && old.IsButtonUp(Buttons.B))
                    pressed = Buttons.B;
                else if (showMs > 0 && java.lang.system.currentTimeMillis() - since > showMs)
                    back();
            }
            else if (state.IsButtonUp(pressed))
            {
                if (pressed == Buttons.A)
                    accept();
                else
                    back();
                pressed = 0;
            }
            old = state;
            base.Update(gameTime);
        }

        protected virtual void accept()
        {
            Game.Exit();
        }

        protected virtual void back()
        {
            Game.Exit();
        }

        protected virtual string hint()
        {
            return "PRESS A TO EXIT";
        }

        protected void close()
        {
            Enabled = false;
            shown = -1;
        }

        public override void Draw(GameTime gameTime)
        {
            if (!Enabled || shown < 0)
                return;
            Texture2D image = proposals[shown];
            SpriteFont f = font.getFont("fonts_txt").getSpriteFont();
            int y = (GameConstants.ScreenH - image.Height) / 2;
            batch.Begin(SpriteBlendMode.AlphaBlend);
            batch.Draw(image, new Vector2((GameConstants.ScreenW - image.Width) / 2, y), Color.White);
            batch.DrawString(f, hint(), new Vector2((int)(GameConstants.ScreenW - f.MeasureString(hint()).X) / 2, y + image.Height + 10), Color.White);
            batch.End();
            base.Draw(gameTime);
        }
    }
}
