/*
 * Title screen that pulses a "Press Start" prompt and waits for any pad to press Start or A. That
 * pad becomes the current and controlling player, Player is initialized, and a fade to black
 * begins. Once the fade is complete and Player reports ready, it builds and styles the main menu,
 * opens the adjust screen on top if no saved adjust file exists or else loads the saved value,
 * stops all sounds and deactivates itself. Draw reads the pulse and fade state that Update
 * advances.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Managers;
using Microsoft.Xna.Framework.GamerServices;

namespace Element
{
    class StartScreen : Screen
    {
        /// <summary>
        /// OpacityPercent counts down from 100 to 0 during the fade. TextColor swings between 0 and
        /// 255, with TextDirection 0 meaning falling and 1 rising, and each swing takes TextTiming
        /// milliseconds.
        /// </summary>
        private float OpacityPercent = 100;
        private float TextColor = 255;
        private int TextDirection = 0;
        private float TextTiming = 1000;
        private float showmilliseconds = 3000;
        private Texture2D Start;
        private SpriteFont titleFnt;
        private SpriteFont fnt;
        private bool Fading = false;

        private int TimePassed = 0;
        /// <summary>
        /// Reset returns the fade to its start, so pad input is accepted again; the text pulse
        /// keeps its current phase.
        /// </summary>
        public void Reset()
        {
            OpacityPercent = 100;
            Fading = false;
            TimePassed = 0;
        }
        /// <summary>
        /// Setting ShowMilliseconds also starts the fade, as a button press would, but without
        /// choosing a controlling player.
        /// </summary>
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
        public void Initialize()
        {
            ContentManager cm = ScreenManager.game.Content;
            Start = cm.Load<Texture2D>(@"ScreenImages/PressStart");
            fnt = GameGlobals.fnt;
            titleFnt = GameGlobals.largerFnt;
            // The music notice sits 40 pixels below the top of the title-safe area while this
            // screen is shown.
            Rectangle Safe = ScreenManager.graphManager.Viewport.TitleSafeArea;
            MusicManager.NotifyPosition = new Vector2(640, Safe.Top + 40);
        }
        public override void Update(GameTime gameTime)
        {
            // An inactive screen does nothing, which stops this screen once it has handed over to
            // the menu.
            if (!IsActive)
                return;
            TimePassed += gameTime.ElapsedGameTime.Milliseconds;
            if (TextDirection == 0)
            {
                // The value changes by 255/TextTiming per millisecond, so with TextTiming 1000 it
                // moves 0.255 per millisecond and takes one second to go from 255 to 0. The clamps
                // hold it within 0 to 255 before the direction flips.
                TextColor -= 255 / TextTiming * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (TextColor <= 0)
                {
                    TextColor = 0;
                    TextDirection = 1;
                }
            }
            else
            {
                TextColor += 255 / TextTiming * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
                if (TextColor >= 255)
                {
                    TextColor = 255;
                    TextDirection = 0;
                }
            }
            // Until a button is pressed only the pulse runs. If several pads press on the same
            // frame, the highest index wins, because the loop keeps overwriting the current
            // player.
            if (!Fading)
            {
                for (PlayerIndex PI = 0; PI <= PlayerIndex.Four; PI++)
                {
                    if (ScreenManager.inputManager.GPPressed(PI, Buttons.Start) || ScreenManager.inputManager.GPPressed(PI, Buttons.A))
                    {
                        ScreenManager.inputManager.CurrentPlayer = PI;
                        GameGlobals.ControllingPlayer = PI;
                        Player.Initialize();
                        Fading = true;
                    }
                }
                return;
            }
            // The fade runs from 100 to 0 over ShowMilliseconds; with the default 3000, each 16 ms
            // frame removes about 0.53 percent.
            OpacityPercent -= 100 / ShowMilliseconds * (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            if (OpacityPercent < 0)
                OpacityPercent = 0;
            // The switch waits for both a finished fade and Player.IsReady, so the screen may hold
            // at full black for extra frames.
            if (OpacityPercent <= 0 && Player.IsReady)
            {
                MainMenu menu = new MainMenu();
                menu.IsActive = true;
                menu.DrawScreen = true;
                base.IsActive = false;
                base.DrawScreen = false;
                menu.PreviousScreen = this;
                menu.Name = "MainMenu";
                menu.BGColor = Color.Black;
                menu.TitleFont = GameGlobals.largerFnt;
                menu.ItemFont = GameGlobals.fnt;
                menu.Title = "Element";
                menu.TitleColor = Color.AntiqueWhite;
                menu.NonSelectColor = Color.Beige;
                menu.SelectColor1 = Color.Firebrick;
                menu.SelectColor2 = Color.Chartreuse;
                // The fonts are assigned before SetUpItems, since it measures the captions with
                // ItemFont to centre them.
                menu.CenterTitle(5);
                menu.SetUpItems();
                ScreenManager.AddScreen(menu);
                // With no saved adjust file, the adjust screen opens over the menu, which stays
                // drawn but inactive behind it; otherwise the saved value is read.
                if (!Player.IsolatedFileExists("Adjust"))
                {
                    AdjustScreen sc = new AdjustScreen(PictureManager.GetPicture("Adjust"), Player.WriteAdjust);
                    sc.DrawScreen = true;
                    sc.IsActive = true;
                    menu.IsActive = false;
                    sc.PreviousScreen = menu;
                    ScreenManager.AddScreen(sc);
                }
                else
                    Player.ReadAdjust();
                SoundManager.StopAll();

                IsActive = false;
                DrawScreen=false;

            }
        }
        public override void Draw(GameTime gameTime)
        {
            ElementGame game = (ElementGame)ScreenManager.game;
            SpriteBatch sb = ScreenManager.spriteBatch;
            int scrwidth = 0;
            int scrheight = 0;
            game.GraphicsDevice.Clear(Color.Black);
            sb.Begin();
            Vector2 pos, size;
            scrwidth = game.GraphicsDevice.Viewport.Width;
            scrheight = game.GraphicsDevice.Viewport.Height;
            size = titleFnt.MeasureString("Element");
            pos = new Vector2((scrwidth - size.X) / 2, 100);
            sb.DrawString(titleFnt, "Element", pos, Color.Yellow);

            size = fnt.MeasureString("Press Start");
            // The prompt is centred horizontally around y 600 by subtracting half its measured
            // size. The Start picture is then placed 3 pixels to its left, with its vertical
            // centre on the text's centre.
            pos = new Vector2(game.GraphicsDevice.Viewport.Width / 2, 600);
            size = size / 2;
            pos = pos - size;
            // Only the green channel follows TextColor, so the prompt pulses between red at 0 and
            // yellow at 255.
            sb.DrawString(fnt, "Press Start", pos, Color.FromNonPremultiplied(255, (int)TextColor, 0, 255));
            pos.X = pos.X - (PictureManager.GetPicture("Start").Width + 3);
            pos.Y = pos.Y + (size.Y - PictureManager.GetPicture("Start").Height / 2);
            sb.Draw(PictureManager.GetPicture("Start"), pos, Color.White);

            if (Fading)
            {
                Color fade = Color.Black;
                float alpha;
                // Alpha is the inverse of OpacityPercent scaled to 0-255; for example,
                // OpacityPercent 40 gives 60 * 255 / 100 = 153. The clamps keep the byte cast in
                // range.
                alpha = (100 - OpacityPercent) * 255 / 100;
                if (alpha < 0) alpha = 0;
                if (alpha > 255) alpha = 255;
                fade.A = (byte)alpha;
                scrwidth = ScreenManager.graphManager.Viewport.Width;
                scrheight = ScreenManager.graphManager.Viewport.Height;
                sb.Draw(PictureManager.GetPicture("Fade"), new Rectangle(0, 0, scrwidth, scrheight), fade);
            }
            sb.End();
            base.Draw(gameTime);
        }
    }
}
