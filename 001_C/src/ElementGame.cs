/*
 * Hosts the game loop. The constructor asks for a full-screen 1280x720 back buffer. Initialize
 * sets up the static screen, sound, music and picture managers before queuing the first screen,
 * and LoadContent registers shared pictures, fonts, sounds and songs under short keys that screens
 * look up later. Each Update may toggle debug output, and while the system guide is hidden it
 * steps input, screens, music and Player in that order. Draw renders everything into an off-screen
 * 1280x720 target, then copies it to the back buffer shrunk by GameGlobals.Adjust so the picture
 * can be pulled in from the display's edges.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Managers;

namespace Element
{
    public class ElementGame : Microsoft.Xna.Framework.Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        InputManager inputManager;
        RenderTarget2D renderTarget;

        public ElementGame()
        {
            // The graphics manager is created in the constructor so that the preferred size and
            // full-screen flag set below apply when the device is created.
            graphics = new GraphicsDeviceManager(this);
            graphics.IsFullScreen = true;
            graphics.PreferredBackBufferHeight = 720;
            graphics.PreferredBackBufferWidth = 1280;
            Content.RootDirectory = "Content";
        }

        protected override void Initialize()
        {
            // Guide calls in Update and in the menus depend on the gamer services component being
            // registered with the game.
            Components.Add(new GamerServicesComponent(this));
            inputManager = new InputManager();
            // ScreenManager is given the same InputManager that Update steps each frame, which is
            // why screens read input through ScreenManager.inputManager.
            ScreenManager.Initialize(graphics.GraphicsDevice, inputManager, this);
            SoundManager.Initialize(this);
            MusicManager.Initialize(Content);
            PictureManager.Initialize(this);
            // base.Initialize runs before the logo screen is built because in XNA it calls
            // LoadContent, so the pictures and fonts registered there exist when
            // LogoScreen.Initialize runs.
            base.Initialize();
            LogoScreen sc = new LogoScreen();
            sc.Initialize();
            ScreenManager.AddScreen(sc);
            // The target has the fixed 1280x720 layout size that all screens draw in, whatever the
            // Adjust value.
            renderTarget = new RenderTarget2D(graphics.GraphicsDevice, 1280, 720);
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Each picture is stored under the key in the second argument, and screens fetch it
            // with PictureManager.GetPicture, for example "Start" on the title screen and "Adjust"
            // for the adjust screen.
            PictureManager.AddPicture(@"Controller/Start", "Start");
            PictureManager.AddPicture(@"Controller/A", "A");
            PictureManager.AddPicture(@"Controller/B", "B");
            PictureManager.AddPicture(@"Controller/X", "X");
            PictureManager.AddPicture(@"Controller/Y", "Y");
            PictureManager.AddPicture(@"Controller/LT", "LeftTrigger");
            PictureManager.AddPicture(@"Controller/RT", "RightTrigger");
            PictureManager.AddPicture(@"Controller/DPad", "D-Pad");
            PictureManager.AddPicture(@"Controller/SmallerController", "Controller");
            PictureManager.AddPicture(@"ScreenImages/Fade", "Fade");
            PictureManager.AddPicture(@"ScreenImages/ScreenAdjust", "Adjust");
            PictureManager.AddPicture(@"ScreenImages/Elements", "Elements");
            PictureManager.AddPicture(@"ScreenImages/PlayerBox", "PlayerBox");
            PictureManager.AddPicture(@"ScreenImages/Token", "Token");
            PictureManager.AddPicture(@"MsgBox/UpperLeft", "UpperLeft");
            PictureManager.AddPicture(@"MsgBox/UpperRight", "UpperRight");
            PictureManager.AddPicture(@"MsgBox/LowerLeft", "LowerLeft");
            PictureManager.AddPicture(@"MsgBox/LowerRight", "LowerRight");
            PictureManager.AddPicture(@"MsgBox/LeftSide", "LeftSide");
            PictureManager.AddPicture(@"MsgBox/TopSide", "TopSide");
            PictureManager.AddPicture(@"MsgBox/RightSide", "RightSide");
            PictureManager.AddPicture(@"MsgBox/BottomSide", "BottomSide");
            // The two fonts are kept in GameGlobals, where StartScreen, MainMenu and DebugOutput
            // read them.
            GameGlobals.fnt = Content.Load<SpriteFont>(@"Fonts/Font");
            GameGlobals.largerFnt = Content.Load<SpriteFont>(@"Fonts/LargerFont");
            // Sounds are registered by key; MainMenu plays "Select" whenever one of its items is
            // chosen.
            SoundManager.AddSound("Sounds/No", "No", 80);
            SoundManager.AddSound("Sounds/Select", "Select", 80f);
            SoundManager.AddSound("Sounds/Destroy", "Destroy", 75f);
            MusicManager.LoadContent();
            MusicManager.ForceFirstSong = false;
            MusicManager.ArtistColor = Color.DarkBlue;
            MusicManager.TitleColor = Color.LightGreen;
            // This notify position is a starting value only: StartScreen and MainMenu each move
            // NotifyPosition to fit their own layout.
            MusicManager.NotifyPosition = new Vector2(640, 50);
            MusicManager.ShowNotify = true;
            MusicManager.AddSong("Music/Angevin", "Angevin", "Kevin MacLeod");
            MusicManager.AddSong("Music/CM3", "Comfortable Mystery 3", "Kevin MacLeod");
            MusicManager.AddSong("Music/CM", "Comfortable Mystery", "Kevin MacLeod");
            MusicManager.AddSong("Music/EF", "Evening Fall - Harp", "Kevin MacLeod");
            MusicManager.AddSong("Music/IQCM", "Impromptu in Quarter", "Kevin MacLeod");
            MusicManager.AddSong("Music/Mirage", "Mirage", "Kevin MacLeod");
            MusicManager.AddSong("Music/WP", "Water Prelude", "Kevin MacLeod");
            // The tile list is cut from the "Elements" picture, so it must come after that
            // picture's AddPicture call.
            GameGlobals.Tiles = new ClassImageList(PictureManager.GetPicture("Elements"), 8, 3);
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // Debug mode flips only on the frame where player one holds both stick clicks and the
            // left shoulder while the three were not all held on the previous frame. Holding the
            // combination therefore toggles it once instead of every frame.
            if (inputManager.GPIsPressed(PlayerIndex.One, Buttons.LeftStick) &&
                inputManager.GPIsPressed(PlayerIndex.One, Buttons.RightStick) &&
                inputManager.GPIsPressed(PlayerIndex.One, Buttons.LeftShoulder) &&
                !(inputManager.GPWasPressed(PlayerIndex.One, Buttons.LeftStick) &&
                inputManager.GPWasPressed(PlayerIndex.One, Buttons.RightStick) &&
                inputManager.GPWasPressed(PlayerIndex.One, Buttons.LeftShoulder)))
                {
                    GameGlobals.DebugOn = !GameGlobals.DebugOn;
                }
            // While the system guide is shown, input, screens, music and Player are not stepped,
            // which pauses the game, and vibration is stopped on all four pads each frame instead.
            if (Guide.IsVisible == false)
            {
                inputManager.Update();
                ScreenManager.Update(gameTime);
                MusicManager.Update(gameTime);
                // Player.Update runs on every unpaused frame here; MainMenu also calls it from its
                // own Update.
                Player.Update(gameTime);

            }
            else
            {
                for (PlayerIndex PI = 0; PI <= PlayerIndex.Four; PI++)
                    GamePad.SetVibration(PI, 0, 0);
            }
            // Any exception from the base update, which drives registered components such as the
            // gamer services component, is swallowed and the frame simply ends.
            try
            {
                base.Update(gameTime);
            }
            catch
            {
                return;
            }
        }

        protected override void Draw(GameTime gameTime)
        {
            // All drawing for the frame goes into the fixed-size target first, with debug text
            // drawn on top when DebugOn is set.
            graphics.GraphicsDevice.SetRenderTarget(renderTarget);
            ScreenManager.Draw(gameTime);
            MusicManager.Draw();
            base.Draw(gameTime);
            if (GameGlobals.DebugOn)
                GameGlobals.DebugOutput(ScreenManager.spriteBatch);
            // After switching back to the back buffer and clearing it black, the target is drawn
            // into a rectangle inset by Adjust, which leaves a black border. With Adjust 10 the
            // image goes to (20, 10) at 1240x700, so the sides shrink twice as much as the top and
            // bottom.
            graphics.GraphicsDevice.SetRenderTarget(null);
            base.GraphicsDevice.Clear(Color.Black);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.Draw(renderTarget, new Rectangle(2 * GameGlobals.Adjust, GameGlobals.Adjust,
                1280 - 4 * GameGlobals.Adjust, 720 - 2 * GameGlobals.Adjust), Color.White);
            ScreenManager.spriteBatch.End();
        }
    }
}
