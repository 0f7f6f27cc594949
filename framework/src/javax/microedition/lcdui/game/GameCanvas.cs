using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers;
using Sasquatch.helpers.input;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// The MIDP game canvas as an XNA component. It sets up the graphics device from
    /// GameConstants, gives subclasses a Graphics to paint on at any time, and turns the active
    /// pad's buttons into key events: each Update polls the pads, lets the first pad that presses
    /// a button join (P, Players.P), and calls keyPressed and keyReleased with the button as key
    /// code. Draw presents what was painted.
    /// </summary>
    public abstract class GameCanvas : DrawableGameComponent
    {
        /* MIDP game actions, and the game's own ones for B, X and Y */
        public const int UP = 1;
        public const int LEFT = 2;
        public const int RIGHT = 5;
        public const int DOWN = 6;
        public const int FIRE = 8;
        public const int KEY_B = 20;
        public const int KEY_X = 21;
        public const int KEY_Y = 22;
        /* the key-state bit of each action is 1 << action */
        public const int UP_PRESSED = 1 << UP;
        public const int LEFT_PRESSED = 1 << LEFT;
        public const int RIGHT_PRESSED = 1 << RIGHT;
        public const int DOWN_PRESSED = 1 << DOWN;
        public const int FIRE_PRESSED = 1 << FIRE;

        private static readonly Buttons[] KEYS = { Buttons.A, Buttons.B, Buttons.X, Buttons.Y,
                                                   Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        /// <summary>
        /// The pads of the joined players, in joining order.
        /// </summary>
        public static List<PlayerIndex> P = new List<PlayerIndex>();

        private static Game current;

        public Game mainGame;
        protected Graphics g;

        protected GameCanvas(Game game)
            : base(game)
        {
            mainGame = game;
            current = game;
            if (game.GraphicsDevice == null)
            {
                GraphicsDeviceManager graphics = new GraphicsDeviceManager(game);
                graphics.PreferredBackBufferWidth = GameConstants.BackBufferW;
                graphics.PreferredBackBufferHeight = GameConstants.BackBufferH;
                graphics.IsFullScreen = GameConstants.IsFullScreen;
            }
        }

        /// <summary>
        /// The device of the game whose canvas was made last, or null before any.
        /// </summary>
        internal static GraphicsDevice getDevice()
        {
            return current == null ? null : current.GraphicsDevice;
        }

        protected override void LoadContent()
        {
            g = new Graphics(new SpriteBatch(GraphicsDevice));
            base.LoadContent();
        }

        public int getWidth()
        {
            return GameConstants.BackBufferW;
        }

        public int getHeight()
        {
            return GameConstants.BackBufferH;
        }

        public override void Update(GameTime gameTime)
        {
            XInputHelper.update();
            if (P.Count == 0)
            {
                foreach (KeyValuePair<PlayerIndex, XInputHelper> pad in XInputHelper.GamePads)
                {
                    if (pad.Value.anyPressed())
                    {
                        P.Add(pad.Key);
                        Players.P.Add(new Players(pad.Key));
                        break;
                    }
                }
            }
            if (P.Count > 0)
            {
                XInputHelper pad = XInputHelper.GamePads[P[0]];
                foreach (Buttons b in KEYS)
                {
                    if (pad.isPressed(b))
                    {
                        keyPressed((int)b);
                    }
                    else if (pad.isReleased(b))
                    {
                        keyReleased((int)b);
                    }
                }
            }
            base.Update(gameTime);
        }

        public override void Draw(GameTime gameTime)
        {
            if (g != null)
            {
                g.flush();
            }
            base.Draw(gameTime);
        }

        protected virtual void keyPressed(int keyCode)
        {
        }

        protected virtual void keyReleased(int keyCode)
        {
        }

        /// <summary>
        /// The game action of a key code: A is FIRE, the D-pad and the left stick give the
        /// directions, B, X and Y give KEY_B, KEY_X and KEY_Y; anything else 0.
        /// </summary>
        public int getGameAction(int keyCode)
        {
            switch ((Buttons)keyCode)
            {
                case Buttons.A: return FIRE;
                case Buttons.B: return KEY_B;
                case Buttons.X: return KEY_X;
                case Buttons.Y: return KEY_Y;
                case Buttons.DPadUp: return UP;
                case Buttons.DPadDown: return DOWN;
                case Buttons.DPadLeft: return LEFT;
                case Buttons.DPadRight: return RIGHT;
            }
            return 0;
        }

        /// <summary>
        /// Opens a content file for reading, from its start.
        /// </summary>
        public static FileStream getResourceAsStream(string name)
        {
            return new FileStream(Path.Combine(AppContext.BaseDirectory, "Content", name), FileMode.Open, FileAccess.Read);
        }
    }
}
