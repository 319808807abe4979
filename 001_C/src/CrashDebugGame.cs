/*
 * Runs as a standalone XNA game that shows a given exception's message and stack trace in white on
 * black. LoadContent loads the font and builds the SpriteBatch that Draw uses, and the framework
 * calls it before the first Draw. Update reads all four gamepads every frame, exiting on Back and
 * shifting the text anchor Pos with the D-pad. Draw lays out every line relative to Pos.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using System;

namespace Element
{
    /// <summary>
    /// This is a special class we show if the game crashes due to an unhandled exception.
    /// It uses its own Game class so there can't be any previously-crashed content.
    /// </summary>
    internal class CrashDebugGame : Game
    // *******************************************************
    {
        private SpriteBatch spriteBatch;
        private SpriteFont font;
        private readonly Exception exception;
        private GraphicsDeviceManager graphics;
        /// <summary>
        /// Top-left corner of the text block. It starts at (100,100) and moves one pixel per frame
        /// for each pad that holds a D-pad direction.
        /// </summary>
        private Vector2 Pos = new Vector2(100, 100);
        // *******************************************************
        public CrashDebugGame(Exception exception)
        {
            this.exception = exception;

            // The GraphicsDeviceManager has to be created in the constructor so that the graphics
            // device exists by the time LoadContent runs.
            graphics = new GraphicsDeviceManager(this);

            Content.RootDirectory = "Content";
        }
        // *******************************************************
        protected override void LoadContent()
        {
            font = Content.Load<SpriteFont>("Fonts/CrashFont");

            spriteBatch = new SpriteBatch(GraphicsDevice);
        }
        // *******************************************************
        protected override void Update(GameTime gameTime)
        {
            for (PlayerIndex index = PlayerIndex.One; index <= PlayerIndex.Four; index++)
            {
                if (GamePad.GetState(index).Buttons.Back == ButtonState.Pressed)
                {
                    Exit();
                }
                // The else-if chain applies at most one direction per pad per frame, checked in
                // the order Left, Right, Up, Down. When two pads hold directions, their shifts add
                // up.
                if (GamePad.GetState(index).DPad.Left == ButtonState.Pressed)
                {
                    Pos.X += 1;
                }
                else if (GamePad.GetState(index).DPad.Right == ButtonState.Pressed)
                {
                    Pos.X -= 1;
                }
                else if (GamePad.GetState(index).DPad.Up == ButtonState.Pressed)
                {
                    Pos.Y += 1;
                }
                else if (GamePad.GetState(index).DPad.Down == ButtonState.Pressed)
                {
                    Pos.Y -= 1;
                }
            }
            base.Update(gameTime);
        }
        // *******************************************************
        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin();

            // Lines sit 20 pixels apart, and the stack trace comes last because its newlines let
            // it run on downward.
            spriteBatch.DrawString(font, "**** CRASH LOG ****", Pos, Color.White);
            spriteBatch.DrawString(font, "Press Back to Exit, D-Pad to move the text", Pos + new Vector2(0, 20), Color.White);
            spriteBatch.DrawString(font, string.Format("Exception: {0}", exception.Message), Pos + new Vector2(0, 40), Color.White);
            spriteBatch.DrawString(font, string.Format("Stack Trace:\n{0}", exception.StackTrace), Pos + new Vector2(0, 60), Color.White);

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
