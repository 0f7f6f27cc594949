/*
 * Runs as a small game of its own that shows an exception's text each frame. The constructor keeps
 * the exception and sets the back buffer size, LoadContent makes the sprite batch and font, Update
 * polls all four pads for Back, and Draw prints a heading, the type and message, and the stack
 * trace.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers;

namespace THISGAME
{
    /// <summary>
    /// Run by Program when the game throws: shows the exception that stopped it until Back is
    /// pressed on any pad, then exits.
    /// </summary>
    public class ExceptionGame : Game
    {
        private Exception exception;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        public ExceptionGame(Exception e)
        {
            exception = e;
            // The manager is made in the constructor so that a graphics device exists before
            // LoadContent builds the SpriteBatch on it.
            GraphicsDeviceManager graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = GameConstants.BackBufferW;
            graphics.PreferredBackBufferHeight = GameConstants.BackBufferH;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("awards/pericles");
        }

        protected override void Update(GameTime gameTime)
        {
            // Casting 0 to 3 gives PlayerIndex One to Four, so Back on any pad exits.
            for (int i = 0; i < 4; i++)
                if (GamePad.GetState((PlayerIndex)i).IsButtonDown(Buttons.Back))
                    Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);
            spriteBatch.Begin();
            spriteBatch.DrawString(font, "The game stopped on an error. Press BACK to exit.", new Vector2(60, 60), Color.White);
            // The message and the stack trace sit two and four line spacings below the heading,
            // which leaves a blank line between each block.
            spriteBatch.DrawString(font, exception.GetType().Name + ": " + exception.Message, new Vector2(60, 60 + font.LineSpacing * 2), Color.White);
            // Concatenating with an empty string turns a null StackTrace, as on an exception that
            // was never thrown, into empty text instead of passing null.
            spriteBatch.DrawString(font, "" + exception.StackTrace, new Vector2(60, 60 + font.LineSpacing * 4), Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
