/*
 * Main menu screen built on the Menu base. SetUpItems lays out five centred entries with explicit
 * up and down neighbours, and ItemSelected dispatches on the entry name to start a game, toggle
 * the tutorial, open the adjust screen, show credits or quit. Play and Adjust deactivate this menu
 * and record it as the new screen's PreviousScreen. Update stops vibration, moves the music notice
 * and performs a pending exit, while the Back button leads through MenuCancel to a fresh
 * StartScreen. In trial mode the tutorial starts on, and Play and Exit go through message boxes
 * whose callbacks finish the action.
 */
using System;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;

namespace Element
{
    class MainMenu : Menu
    {
        /// <summary>
        /// The four arrays are parallel by index: entry i has name Names[i] and caption Texts[i],
        /// and it moves to Up[i] or Down[i]. Navigation wraps, so Up from Play reaches Exit and
        /// Down from Exit reaches Play.
        /// </summary>
        string[] Names = { "Play", "Tutorial", "Adjust", "Credits", "Exit" };
        string[] Texts = { "Play Element", "Tutorial: Off", "Adjust Screen", "Credits", "Exit" };
        string[] Up = { "Exit", "Play","Tutorial","Adjust","Credits" };
        string[] Down = { "Tutorial","Adjust","Credits","Exit","Play" };

        bool exiting = false;
        Vector2 LockPos;
        bool ExitWTrial = false;
        public override void SetUpItems()
        {
            // In trial mode the tutorial flag is forced on and its caption changed before the
            // items are created, so the first drawn caption matches the flag.
            if (Guide.IsTrialMode)
            {
                Texts[1] = "Tutorial: On";
                GameGlobals.Tutorial = true;
            }
            else
                GameGlobals.Tutorial = false;
            int x;
            int y = 300;
            for (int i = 0; i < Texts.Length; i++)
            {
                // Each entry is centred on x 640 by half its measured width and placed 50 pixels
                // below the previous one, so the entries run from y 300 down to y 500 for the
                // fifth.
                x = 640 - (int)(ItemFont.MeasureString(Texts[i]).X / 2);
                AddItem(Names[i], Texts[i], Up[i], Down[i],"","", x, y);
                if (i == 1)
                {
                    LockPos = new Vector2(x - 32, y);
                }
                y += 50;
            }
            SetSelected(Names[0]);
            SelectButton = Buttons.A;
            CancelButton = Buttons.B;
        }

        public override void Update(GameTime gameTime)
        {
            // Vibration is cleared on all four pads on every menu update, so no pad keeps rumbling
            // while the menu is up.
            for (PlayerIndex P = 0; P <= PlayerIndex.Four; P++)
            {
                GamePad.SetVibration(P, 0, 0);
            }
            Rectangle Safe = ScreenManager.graphManager.Viewport.TitleSafeArea;
            // The music notice moves to 25 pixels above the bottom of the viewport's title-safe
            // area; StartScreen had placed it near the top.
            MusicManager.NotifyPosition = new Vector2(640, Safe.Bottom - 25);
            // Once trial mode has ended, a pending exit tied to the trial is cancelled before the
            // exit check below.
            if (ExitWTrial && !Guide.IsTrialMode)
            {
                ExitWTrial = false;
                exiting = false;
            }
            Player.Update(gameTime);
            bool Changed = Player.Changed;
            // Sound is shut down before the exit, any exception from game.Exit is ignored, and the
            // frame returns without updating the menu.
            if (exiting)
            {
                SoundManager.Shutdown();
                                
                try
                {
                    game.Exit();
                }
                catch { }
                return;
            }
            // Back undoes Player's setup and returns to the start screen through MenuCancel, which
            // also calls Player.Uninitialize.
            if (ScreenManager.inputManager.GPPressed(Buttons.Back))
            {
                Player.Uninitialize();
                MenuCancel();
            }
            base.Update(gameTime);
        }
        public override void ItemSelected(MenuItem Selected)
        {
            SoundManager.PlaySound("Select");
            switch (Selected.Name)
            {
                case "Play":
                    // In trial mode Play does not go to JoinScreen; the message box is given
                    // TrialModeCallback, which starts a game directly.
                    if (Guide.IsTrialMode)
                    {
                        ClassMessageBox TrialMBox = new ClassMessageBox(new Rectangle(240,85,800,550),"You are currently playing the game in trial mode.\n\n"+
                            "In trial mode, you can only play single player and are limited to eight turns.\n\n"+
                            "If you enjoy the game, please purchase the game from the marketplace.\n\n"+
                            "You might also enjoy these other games from Bluefield Interactive:\n\n"+
                            "     Euchre 360\n"+
                            "     CyberDeck\n"+
                            "     Assembly Line\n\n"+
                            "They are all available on the XBox LIVE Marketplace.",Color.Black,Color.LightBlue,1,
                            this,TrialModeCallback,null);
                    }
                    else
                    {
                        // Players are set up before JoinScreen is added. This menu is then hidden
                        // and deactivated, and JoinScreen keeps a link back to it through
                        // PreviousScreen.
                        GameGlobals.SetupPlayers();

                        ScreenManager.AddScreen(new JoinScreen() { DrawScreen = true, IsActive = true, PreviousScreen = this });
                        this.DrawScreen = false;
                        this.IsActive = false;
                    }
                    break;
                case "Tutorial":
                        // Items[1] is the Tutorial entry because the items were added in the order
                        // of Texts.
                        GameGlobals.Tutorial = !GameGlobals.Tutorial;
                        if (GameGlobals.Tutorial)
                            Items[1].Text = "Tutorial: On";
                        else
                            Items[1].Text = "Tutorial: Off";
                    break;
                case "Adjust":
                    // AdjustScreen receives Player.WriteAdjust as a callback. This menu is
                    // deactivated but still drawn behind it, since DrawScreen is left unchanged.
                    AdjustScreen sc = new AdjustScreen(PictureManager.GetPicture("Adjust"),Player.WriteAdjust);
                    sc.DrawScreen = true;
                    sc.IsActive = true;
                    this.IsActive = false;
                    sc.PreviousScreen = this;
                    ScreenManager.AddScreen(sc);
                    break;
                case "Credits":
                    // Credits lines are placed top-down, each y taken from GetNextY, and the
                    // second to fourth lines start 20 pixels lower than that. The heading is
                    // centred on x 400, the middle of the 800-wide box.
                    ClassMessageBox Credits = new ClassMessageBox(new Rectangle(240, 110, 800, 500), "", Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this,null,null);
                    Credits.AddMessage("Credits", new Vector2(400 - (int)GameGlobals.fnt.MeasureString("Credits").X / 2, 0), Color.Yellow);
                    Credits.AddMessage("Programming by Sam Porter", new Vector2(0, Credits.GetNextY() + 20), Color.Yellow);
                    Credits.AddMessage("Twitter: @BluefieldPlay", new Vector2(0, Credits.GetNextY() + 20), Color.Yellow);
                    Credits.AddMessage("Homepage: http://www.bluefield.example", new Vector2(0, Credits.GetNextY() + 20), Color.Yellow);
                    Credits.AddMessage("Graphics are from the Reiner and AngbandTk Tilesets", new Vector2(0, Credits.GetNextY()), Color.Yellow);
                    Credits.AddMessage("Some Graphics and Sound were edited by Sam Porter", new Vector2(0, Credits.GetNextY()), Color.Yellow);
                    Credits.AddMessage("Music by Kevin MacLeod (http://www.incompetech.com)", new Vector2(0,Credits.GetNextY()), Color.Yellow);
                    break;
                case "Exit":
                    // A purchase prompt appears only in trial mode when Player.CanPurchase is
                    // true, and the box gets Purchase and game.Exit as its two callbacks;
                    // otherwise sound is shut down and the game exits at once.
                    if(Guide.IsTrialMode && Player.CanPurchase)
                    {
                        string msg = "Thank you for trying Element.  If you would like to purchase this game, please choose OK.\n\n"
                            + "Regardless of your choice, thanks for playing.";
                        new ClassMessageBox(new Rectangle(340, 185, 600, 250), msg,
                           Color.White, Color.DarkGoldenrod, 3, this, Purchase, game.Exit);
                    }

                    else
                    {
                        SoundManager.Shutdown();
                        game.Exit();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Re-checks CanPurchase, loops until the guide is no longer visible, then opens the
        /// marketplace for the current pad; any exception from the guide is ignored.
        /// </summary>
        public void Purchase()
        {
            if (Player.CanPurchase)
            {
                try
                {
                    do { } while (Guide.IsVisible) ;
                    Guide.ShowMarketplace(ScreenManager.inputManager.CurrentPlayer);
                }
                catch { }
            }
        }
        /// <summary>
        /// Starts a game for the trial-mode Play path. The controlling player is made human,
        /// overriding SetupPlayers, which marks the current pad's player as AI. The GameScreen is
        /// linked back and initialized after AddScreen, while this menu stops updating and drawing.
        /// </summary>
        public void TrialModeCallback()
        {
            GameGlobals.SetupPlayers();
            GameGlobals.Players[(int)GameGlobals.ControllingPlayer].Type = GamePlayer.PLAYER_HUMAN;
            GameScreen g = new GameScreen();
            ScreenManager.AddScreen(g);
            g.PreviousScreen = this;
            g.IsActive = true;
            g.DrawScreen = true;
            g.Initialize();
            IsActive = false;
            DrawScreen = false;
        }
        public override void MenuCancel()
        {
            // Nothing happens while ScreenManager disallows removals; otherwise a new initialized
            // StartScreen replaces this menu and Player is uninitialized.
            if (!ScreenManager.AllowRemovals)
                return;
            StartScreen sc = new StartScreen();
            sc.Initialize();
            sc.IsActive = true;
            sc.DrawScreen = true;
            ScreenManager.RemoveScreen(this);
            ScreenManager.AddScreen(sc);
            Player.Uninitialize();
        }
        public override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
            Vector2 pos;
            Viewport View = ScreenManager.graphManager.Viewport;
            Rectangle Safe = View.TitleSafeArea;
            // The player name is aligned to the right and bottom of the title-safe area by
            // subtracting its measured size from the safe area's bottom-right corner.
            pos = new Vector2(Safe.Right, ScreenManager.graphManager.Viewport.TitleSafeArea.Bottom);
            pos -= ItemFont.MeasureString(Player.Name);
            ScreenManager.spriteBatch.Begin();
            ScreenManager.spriteBatch.DrawString(ItemFont, Player.Name,
                pos, Color.Yellow);
            ScreenManager.spriteBatch.End();
        }
    }
}
