/*
 * Keeps one seat's state in a match: element counts, moves left, up to four board token positions,
 * the turn flag, the human-or-AI type and the piece colour. Score and the count helpers are worked
 * out from those fields when asked. SetTurn and LeaveTurn switch MyTurn, and SetTurn also points
 * the input manager at the pad that steers this turn. DrawInfo draws the seat's side panel and its
 * board tokens from that state and the game state it is passed.
 */
using Managers;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Element
{
	public class GamePlayer
    {
        public int Earth = 0, Water = 0, Fire = 0, Air = 0;

        public int Score
        {
            get
            {
                int MatchPieces, Remaining, E, W, F, A;

                E = Earth;
                W = Water;
                F = Fire;
                A = Air;

                // The nested GameGlobals.Min calls fold all four counts into MatchPieces, which is
                // then taken off each count. Each MatchPieces is worth 6 and each leftover is
                // worth 1. For example, counts 3,2,2,5 with a MatchPieces of 2 leave 1,0,0,3, so
                // the score is 12 + 4 = 16.
                MatchPieces = GameGlobals.Min(E, GameGlobals.Min(W, GameGlobals.Min(F, A)));

                E -= MatchPieces;
                W -= MatchPieces;
                F -= MatchPieces;
                A -= MatchPieces;
               
                Remaining = E + W + F + A;

                return (MatchPieces * 6) + Remaining;
            }
        }
        public int Moves = 4;
        public Vector2 InfoPos = new Vector2();
        /// <summary>
        /// Board cells of up to four tokens, in cell units. (-1,-1) marks an empty slot, and only X
        /// is checked for that.
        /// </summary>
        public Vector2[] PlayerPos = new Vector2[4];
        public string Name = "";
        public PlayerIndex playerIndex;
        public int Type = PLAYER_AI;
        public Vector2 SelectPos = new Vector2(0, 0);
        public bool MyTurn = false;
        public Color PieceColor = Color.White;
        public GamePlayer(PlayerIndex index)
        {
            playerIndex = index;
            if (Type == PLAYER_HUMAN)
            {
                Name = Player.PlayerName(index);
            }
            else
            {
                // Name based on the index: PlayerIndex.One becomes "Player 1".
                Name = "Player " + (((int)index) + 1).ToString();
            }
            for (int ctr = 0; ctr < 4; ctr++)
            {
                PlayerPos[ctr] = new Vector2(-1, -1);
            }
        }
        /// <summary>
        /// A human player gets its own pad as inputManager.CurrentPlayer; an AI turn hands it to
        /// GameGlobals.ControllingPlayer.
        /// </summary>
        public void SetTurn()
        {
            if (Type == PLAYER_HUMAN)
            {
                Managers.ScreenManager.inputManager.CurrentPlayer = playerIndex;
            }
            else
            {
                Managers.ScreenManager.inputManager.CurrentPlayer = GameGlobals.ControllingPlayer;
            }
            MyTurn = true;
        }
        public void LeaveTurn()
        {
            MyTurn = false;
        }
        /// <summary>
        /// Codes stored in Type: 0 means human and 1 means AI.
        /// </summary>
        public static int PLAYER_HUMAN = 0;
        public static int PLAYER_AI = 1;
        
        public void DrawInfo(SpriteBatch sb, int GameState)
        {
            string ATool = null, BTool = null;
            bool AShowTools = false, Joined = false;

            // Maps the game state to whether counts and moves are shown and to the labels beside
            // the A and B icons. At STATE_ENDGAME, AI seats offer Join and human seats offer
            // Leave; states not listed show neither label.
            switch (GameState)
            {
                case GameScreen.STATE_BEGINGAME:
                    AShowTools = true;
                    break;
                case GameScreen.STATE_PLAYERTURN:
                    AShowTools = true;
                    ATool = "Select";
                    BTool = "End Turn";
                    break;
                case GameScreen.STATE_ENDPLAYERTURN:
                case GameScreen.STATE_ENDTURN:
                    AShowTools = true;
                    break;
                case GameScreen.STATE_PLACEEARTH:
                case GameScreen.STATE_PLACEWATER:
                case GameScreen.STATE_PLACEFIRE:
                case GameScreen.STATE_PLACEAIR:
                    AShowTools = false;
                    ATool = "Place Token";
                    break;
                case GameScreen.STATE_PLAYERMOVE:
                    AShowTools = true; 
                    ATool = "Complete Move";
                    BTool = "Cancel Move";
                    break;
                case GameScreen.STATE_ENDGAME:
                    Joined = true;
                    if (Type == PLAYER_AI)
                    {
                        ATool = "Join";
                    }
                    else
                    {
                        BTool = "Leave";
                    }
                    break;
            }
            sb.Draw(PictureManager.GetPicture("PlayerBox"), InfoPos, MyTurn ? Color.Red : Color.RoyalBlue);
            // Centres the name in a 240-pixel-wide panel. YOffset, the font's line height, is used
            // to centre each count on a point 35 pixels below the top of its icon.
            var TempX = (int)(240 - GameGlobals.fnt.MeasureString(Name).X) / 2;
            var YOffset = (int)(GameGlobals.fnt.MeasureString("A").Y);

            sb.DrawString(GameGlobals.fnt, Name, InfoPos + new Vector2(TempX, 10), MyTurn ? Color.Red : Color.RoyalBlue);

            TempX = -10;
            var TempY = 30;

            if (AShowTools)
            {
				// The icons form a two-by-two grid 120 pixels wide and 40 high, with earth and
				// water on the left and fire and air on the right. TempY runs 30, 70, 30, 70, then
				// 130 for the moves line.
				GameGlobals.Tiles.DrawImage(sb, (int)GameTile.EarthElement, InfoPos + new Vector2(TempX, TempY));
				sb.DrawString(GameGlobals.fnt, Earth.ToString(), InfoPos + new Vector2(TempX + 60, TempY + 35 - (YOffset / 2)), Color.Yellow);

				TempY += 40;
				GameGlobals.Tiles.DrawImage(sb, (int)GameTile.WaterElement, InfoPos + new Vector2(TempX, TempY));
                sb.DrawString(GameGlobals.fnt, Water.ToString(), InfoPos + new Vector2(TempX + 60, TempY + 35 - (YOffset / 2)), Color.Yellow);

                TempY -= 40;
                TempX += 120;
				GameGlobals.Tiles.DrawImage(sb, (int)GameTile.FireElement, InfoPos + new Vector2(TempX, TempY));
                sb.DrawString(GameGlobals.fnt, Fire.ToString(), InfoPos + new Vector2(TempX + 60, TempY + 35 - (YOffset / 2)), Color.Yellow);

                TempY += 40;
				GameGlobals.Tiles.DrawImage(sb, (int)GameTile.WindElement, InfoPos + new Vector2(TempX, TempY));
                sb.DrawString(GameGlobals.fnt, Air.ToString(), InfoPos + new Vector2(TempX + 60, TempY + 35 - (YOffset / 2)), Color.Yellow);

                TempY += 60;
                string MovesLeft = string.Format("Moves Left: {0}", Moves);
                TempX = (int)(240 - GameGlobals.fnt.MeasureString(MovesLeft).X) / 2;
                sb.DrawString(GameGlobals.fnt, MovesLeft, InfoPos + new Vector2(TempX, TempY), MyTurn ? Color.Red : Color.RoyalBlue);

                TempX = -10;
                TempY = 280;

                sb.Draw(PictureManager.GetPicture("Token"), InfoPos + new Vector2(TempX, TempY), PieceColor);

                sb.DrawString(GameGlobals.fnt, CountTokens().ToString(), InfoPos + new Vector2(TempX + 60, TempY + 35 - (YOffset / 2)), Color.Yellow);
            }
            // While stats are shown, the controller icon sits at x 115 on the active player's
            // panel. Otherwise it sits centred at x 59 on human panels, as in the join lobby.
            if (AShowTools && !Joined)
            {
                if (MyTurn)
                {
                    sb.Draw(PictureManager.GetPicture("Controller"), InfoPos + new Vector2(115, 280), Color.White);
                }
            }
            else
            {
                if (Type == PLAYER_HUMAN)
                {
                    sb.Draw(PictureManager.GetPicture("Controller"), InfoPos + new Vector2(59, 280), Color.White);
                }
            }
            // Tool prompts appear only for humans or at STATE_ENDGAME, and only when it is this
            // player's turn or the panel is in join mode.
            if (Type == PLAYER_HUMAN || (GameState == GameScreen.STATE_ENDGAME))
            {
                if ((ATool != null && Joined == true) || (ATool != null && MyTurn))
                {
                    sb.Draw(PictureManager.GetPicture("A"), InfoPos + new Vector2(5, 180), Color.White);
                    sb.DrawString(GameGlobals.fnt, ATool, InfoPos + new Vector2(40, 180), Color.White);
                }
                if ((BTool != null && Joined == true) || (BTool != null && MyTurn))
                {
                    sb.Draw(PictureManager.GetPicture("B"), InfoPos + new Vector2(5, 220), Color.White);
                    sb.DrawString(GameGlobals.fnt, BTool, InfoPos + new Vector2(40, 220), Color.White);
                }
            }
            if (GameState != GameScreen.STATE_ENDGAME)
            {
                // Board tokens are skipped at STATE_ENDGAME. Each used slot is drawn on 70-pixel
                // cells starting at (290,10), so cell (1,2) lands at (360,150).
                for (var a = 0; a < 4; a++)
                {
                    if (PlayerPos[a].X != -1)
                    {
                        sb.Draw(PictureManager.GetPicture("Token"), new Vector2(290 + (PlayerPos[a].X * 70), 10 + (PlayerPos[a].Y * 70)), PieceColor);
                    }
                }
            }
        }

        /// <summary>
        /// Number of PlayerPos slots in use, shown beside the token icon.
        /// </summary>
        private int CountTokens()
        {
            int temp = 0;
            for (int i = 0; i < 4; i++)
            {
                if (PlayerPos[i].X != -1)
                {
                    temp++;
                }
            }
            return temp;
        }

        /// <summary>
        /// Total number of elements collected, without the set bonus that Score applies.
        /// </summary>
        public int CountCollects()
        {
            return Earth + Water + Fire + Air;
        }
    }
}
