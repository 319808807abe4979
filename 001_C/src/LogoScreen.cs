/*
 * Shows the logo stretched across the whole viewport and fades it out, then swaps itself for a
 * StartScreen. Initialize must run first, because it loads the texture that Draw uses and sets
 * ShowMilliseconds, whose setter also starts the fade. Each Update also places the music
 * notification 40 pixels above the bottom of the title-safe area.
 */
using Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Element
{
    class LogoScreen : Managers.Screen
    {
        public float ShowMilliseconds
        {
            get
            {
                return showmilliseconds;
            }
            set
            {
                showmilliseconds = value;
                Fading = true;
            }
        }
        private float OpacityPercent = 100.0f;
        /// <summary>
        /// Default fade length; Initialize replaces it with 5000 ms.
        /// </summary>
        private float showmilliseconds = 10.0f;
        private bool Fading = false;
        private Texture2D Logo;

        public void Initialize()
        {
            var content = ScreenManager.game.Content;
            Logo = content.Load<Texture2D>("ScreenImages/Logo");

            IsActive = true;
            DrawScreen = true;
            ShowMilliseconds = 5000;

        }

        public override void Update(GameTime gameTime)
        {
            if (IsActive == false)
            {
                return;
            }
            var safeArea = ScreenManager.graphManager.Viewport.TitleSafeArea;
            Managers.MusicManager.NotifyPosition = new Vector2(640, safeArea.Bottom - 40);

            if (Fading)
            {
                // Opacity drops in proportion to elapsed time, so the fade lasts ShowMilliseconds
                // at any frame rate. With 5000 ms, a 16 ms frame removes 0.32 percent.
                OpacityPercent -= 100.0f / ShowMilliseconds * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (OpacityPercent <= 0)
                {
                    ScreenManager.RemoveScreen(this);
                    var startScreen = new StartScreen();
                    startScreen.Initialize();
                    startScreen.DrawScreen = true;
                    startScreen.IsActive = true;
                    ScreenManager.AddScreen(startScreen);
                }
            }
        }

        public override void Draw(GameTime gameTime)
        {
            var game = ScreenManager.game;
            var spriteBatch = ScreenManager.spriteBatch;

            int width, height;
            width = game.GraphicsDevice.Viewport.Width;
            height = game.GraphicsDevice.Viewport.Height;

            spriteBatch.Begin();
            // The opacity percent becomes the alpha byte: 100 gives 255 and 50 gives 127.
            spriteBatch.Draw(Logo, new Rectangle(0, 0, width, height), Color.FromNonPremultiplied(255, 255, 255, (int)(255.0f * OpacityPercent / 100)));

            spriteBatch.End();

            base.Draw(gameTime);
        }
    }
}
