/*
 * Runs the pre-game lobby, where each gamepad chooses whether its seat is human or AI, and then
 * launches the match. Update edits the shared GameGlobals.Players entries directly, so the choices
 * carry into the GameScreen it creates. Start needs at least one human; otherwise it plays the
 * "No" sound and stays. On a valid start, this screen deactivates, removes itself and adds an
 * initialized GameScreen that takes over its PreviousScreen.
 */
using System;

using Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Element
{
    class JoinScreen : Screen
    {
        public override void Update(GameTime gameTime)
        {
            if (IsActive == false)
            {
                return;
            }

            var InputState = ScreenManager.inputManager;

            for (var CurrPlayer = PlayerIndex.One; CurrPlayer <= PlayerIndex.Four; CurrPlayer++)
            {
                // Pressing A on a pad makes that seat human under the pad's profile name; pressing
                // B turns it back into an AI named by its index.
                if (InputState.GPPressed(CurrPlayer, Buttons.A))
                {
                    GameGlobals.Players[(int)CurrPlayer].Type = GamePlayer.PLAYER_HUMAN;
                    GameGlobals.Players[(int)CurrPlayer].Name = Player.PlayerName(CurrPlayer);
                }
                else if (InputState.GPPressed(CurrPlayer, Buttons.B))
                {
                    GameGlobals.Players[(int)CurrPlayer].Type = GamePlayer.PLAYER_AI;
                    GameGlobals.Players[(int)CurrPlayer].Name = string.Format("Player {0}", ((int)CurrPlayer) + 1);
                }
            }

            if (InputState.GPPressed(Buttons.Back))
            {
                GoPrevious();
            }
            else if (InputState.GPPressed(Buttons.Start))
            {
                var NumPlayers = 0;
                for (var ctr = 0; ctr < 4; ctr++)
                {
                    if (GameGlobals.Players[ctr].Type == GamePlayer.PLAYER_HUMAN)
                    {
                        NumPlayers++;
                    }
                }
                if (NumPlayers == 0)
                {
                    SoundManager.PlaySound("No");
                    return;
                }
                var gameScreen = new GameScreen();
                gameScreen.Initialize();
                // The new screen inherits this screen's PreviousScreen because this screen is
                // removed from the manager below.
                gameScreen.PreviousScreen = PreviousScreen;
                gameScreen.IsActive = true;
                gameScreen.DrawScreen = true;

                IsActive = false;
                DrawScreen = false;
                
                ScreenManager.RemoveScreen(this);
                ScreenManager.AddScreen(gameScreen);
            }
        }

        public override void Draw(GameTime gameTime)
        {
            if (DrawScreen == false)
            {
                return;
            }
            base.Draw(gameTime);

            var spriteBatch = ScreenManager.spriteBatch;

            spriteBatch.Begin();


            for (var ctr = 0; ctr < 4; ctr++)
            {
                // STATE_ENDGAME puts each panel in join mode: Join on AI seats and Leave on human
                // seats, with board tokens hidden.
                GameGlobals.Players[ctr].DrawInfo(spriteBatch, GameScreen.STATE_ENDGAME);
            }

            spriteBatch.End();
        }
    }
}
