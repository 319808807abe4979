/*
 * Hosts the manager library in a bare 1280 x 720 game. Initialize hands ScreenManager the graphics
 * device and an InputManager, then starts the picture, sound and music managers. LoadContent
 * registers the message-box frame pieces, the four controller-button pictures and the fade picture
 * under short names. Each frame reads input before the screens update, then updates the music, and
 * draws the screens before the music.
 */
using Managers;
using Microsoft.Xna.Framework;

namespace Element.Tests
{
    /// <summary>Any game that calls the manager library, with the game's content for pictures and fonts.</summary>
    class LibraryGame : Game
    {
        public LibraryGame()
        {
            new GraphicsDeviceManager(this) { PreferredBackBufferWidth = 1280, PreferredBackBufferHeight = 720 };
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            ScreenManager.Initialize(GraphicsDevice, new InputManager(), this);
            PictureManager.Initialize(this);
            SoundManager.Initialize(this);
            MusicManager.Initialize(Content);
            // base.Initialize runs LoadContent, so the managers must be set up before it, as
            // LoadContent adds pictures to PictureManager.
            base.Initialize();
        }

        protected override void LoadContent()
        {
            foreach (string name in new[] { "UpperLeft", "UpperRight", "LowerLeft", "LowerRight", "LeftSide", "TopSide", "RightSide", "BottomSide" })
                PictureManager.AddPicture("MsgBox/" + name, name);
            foreach (string name in new[] { "A", "B", "X", "Y" })
                PictureManager.AddPicture("Controller/" + name, name);
            PictureManager.AddPicture("ScreenImages/Fade", "Fade");
        }

        protected override void Update(GameTime gameTime)
        {
            // Input is read first so that every screen's update in this frame sees the same new
            // pad state.
            ScreenManager.inputManager.Update();
            ScreenManager.Update(gameTime);
            MusicManager.Update(gameTime);
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            ScreenManager.Draw(gameTime);
            MusicManager.Draw();
            base.Draw(gameTime);
        }
    }
}
