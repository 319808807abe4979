/*
 * Runs one four-player game on a 10 by 10 board split into four 5 by 5 quadrants: players place
 * tokens, collect elements and avoid hazards, and the screen is drawn and driven by gamepad input
 * or AI every frame. Update dispatches on State: SetupGame and Place take the players through
 * placing one token per quadrant, then PrepareTurn marks four random hazard zones and
 * EndPlayerTurn rotates through the players until EndTurn settles each round. GameTiles holds the
 * terrain codes and PickupTokens the element left on each square. Player positions, moves and
 * scores live in GameGlobals.Players, which nearly every method reads or writes. AI play goes
 * through AIPlacePiece or AIMovePiece, which searches with FindComplexSafeMoves, and DoEndGame
 * ends the game when no elements or no tokens remain, after 20 rounds without a pickup, on
 * request, or at the trial limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Managers;
using Microsoft.Xna.Framework.Input.Touch;

namespace Element
{
    /// <summary>
    /// Screen subclass run by the screen manager through Update and Draw. Its methods such as
    /// EndPlayerTurn, DoEndGame and the tutorial steps are also passed to ClassMessageBox as
    /// callbacks, so they can run from a message box rather than from Update.
    /// </summary>
    class GameScreen : Screen
    {
        /// <summary>
        /// State codes read by the switch in Update. The four placement states follow the order
        /// Earth, Water, Fire, Air, and Place steps through them one quadrant at a time.
        /// STATE_PLAYERTURN and STATE_PLAYERMOVE form the main play loop.
        /// </summary>
        public const int STATE_BEGINTURN = 0;
        public const int STATE_PLAYERTURN = 1;
        public const int STATE_ENDPLAYERTURN = 2;
        public const int STATE_ENDTURN = 3;
        public const int STATE_PLACEEARTH = 4;
        public const int STATE_PLACEWATER = 5;
        public const int STATE_PLACEFIRE = 6;
        public const int STATE_PLACEAIR = 7;
        public const int STATE_PLAYERMOVE = 8;
        public const int STATE_ENDGAME = 9;
        public const int STATE_BEGINGAME = 100;
        public const int STATE_SKIPFRAME = 101;
        public const int STATE_SELECTPLAYERS = 200;

        /// <summary>
        /// Per-square placement weights for one 5 by 5 quadrant, read as Weights[i + j * 5] for
        /// column i and row j. Initialize adds each square to AIPlace that many times in all four
        /// quadrants. The zeros at indices 6, 8, 16 and 18 are squares (1,1), (3,1), (1,3) and
        /// (3,3), the quadrant's centre tiles, so the AI never draws them. The weights sum to 57,
        /// which gives 228 AIPlace entries.
        /// </summary>
        int[] Weights = {
                            3, 3, 3, 3, 3, 3,
                            0, 2, 0, 3, 3, 2,
                            1, 2, 3, 3, 0, 2,
                            0, 3, 3, 3, 3, 3,
                            3
                        };

        /// <summary>
        /// Terrain code per square, indexed [x, y]. Even values 0, 2, 4 and 6 are the plain ground
        /// of each quadrant, and adding one turns a square into a hazard. Any odd code counts as a
        /// hazard in EndTurn and in the AI. The movement code treats codes above
        /// GameTile.EmptyElement as squares no cursor or token may stop on.
        /// </summary>
        int[,] GameTiles = new int[10, 10];
        /// <summary>
        /// Element still lying on each square, as a GameTile code. The value is 0 once the element
        /// is collected and 0 on the centre tiles from the start, and PiecesLeft counts the
        /// non-zero entries to decide when the game ends.
        /// </summary>
        int[,] PickupTokens = new int[10, 10];
        /// <summary>
        /// The 16 centre squares that can become hazard zones, built in Initialize.
        /// </summary>
        List<Vector2> Activations = new List<Vector2>();
        /// <summary>
        /// Shuffled copy of Activations made each round by PrepareTurn; only its first four entries
        /// are activated.
        /// </summary>
        List<Vector2> CurrentActivated = new List<Vector2>();
        /// <summary>
        /// Starts at STATE_BEGINGAME, so the first active Update calls SetupGame.
        /// </summary>
        int State = STATE_BEGINGAME;
        /// <summary>
        /// Inclusive upper bounds of the area the placement cursor wraps within, paired with MinX
        /// and MinY. Placement sets all four to the current quadrant. After placement they stay at
        /// 0 and 9, so the whole board is in range.
        /// </summary>
        int MaxX = 9;
        int MaxY = 9;
        
        /// <summary>
        /// Counts rounds settled by EndTurn. It starts at -1 because the EndTurn call that closes
        /// placement raises it to 0, so the trial limit of 8 is reached after eight rounds of
        /// actual play.
        /// </summary>
        int TurnsTaken = -1;
        const int InputDelay = 250; // Less than half a second.

        /// <summary>
        /// Game time in milliseconds of the last accepted input. All directions and buttons share
        /// it, so any accepted press blocks every other input for InputDelay.
        /// </summary>
        double LastInput;

        /// <summary>
        /// Marks tutorial messages already shown: index 0 is the opening tutorial started in
        /// Update, index 1 the hazard explanation shown by EndTurn.
        /// </summary>
        bool[] Tutorials = new bool[2];

        /// <summary>
        /// Seat that started the current round or placement pass. A round ends when play wraps back
        /// to this seat, and PrepareTurn then sets it to the seat opening the next round.
        /// </summary>
        int TurnFirstPlayer;
        /// <summary>
        /// Index 0 to 3 into GameGlobals.Players of the seat whose input or AI is being handled. It
        /// always advances by increment and modulo 4.
        /// </summary>
        int CurrentPlayer;
        /// <summary>
        /// Lower bounds that go with MaxX and MaxY. PieceLeft and PieceUp also test against them,
        /// and they are 0 during play.
        /// </summary>
        int MinX;
        int MinY;

        /// <summary>
        /// Time after VibrateStart at which Update stops the current player's vibration.
        /// </summary>
        const double VibrateLength = 2000; // 2000 Milliseconds

        /// <summary>
        /// Index 0 to 3 of the token being placed or moved. During placement it equals the quadrant
        /// index, so each player's token n starts play in quadrant n.
        /// </summary>
        int currentToken;
        /// <summary>
        /// Position saved when A enters STATE_PLAYERMOVE, restored by B together with oldMoves.
        /// This undoes every step taken since the token was picked up.
        /// </summary>
        Vector2 OldPosition;
        int oldMoves;

        /// <summary>
        /// Milliseconds accumulated since the last name refresh; Update calls UpdatePlayers once
        /// this passes 2000 and resets it.
        /// </summary>
        int elapsed;
        /// <summary>
        /// Game time at which vibration began. EndPlayerTurn has no game time, so it sets this to
        /// -1 and the next Update fills in the current time.
        /// </summary>
        double VibrateStart;
        /// <summary>
        /// Consecutive rounds in which no token collected an element. EndPlayerTurn ends the game
        /// when it reaches 20.
        /// </summary>
        int TurnsNoElement;

        /// <summary>
        /// Weighted, shuffled list of candidate placement squares for the AI, built from Weights in
        /// Initialize.
        /// </summary>
        List<Vector2> AIPlace = new List<Vector2>();
        /// <summary>
        /// Squares gathered by AddVisited during the AI search. AIMovePiece clears it before
        /// searching.
        /// </summary>
        List<Vector2> Visited = new List<Vector2>();

        /// <summary>
        /// Resets the board to its opening layout: quadrant terrain, an element on every non-centre
        /// square, the centre tiles, the hazard candidates and the AI placement list. Activations
        /// and AIPlace are cleared first, so calling it again does not duplicate entries. Player
        /// state is not touched here.
        /// </summary>
        public void Initialize()
        {
            Activations.Clear();

            AIPlace.Clear();

            // i and j take only the values 1 and 3, so the four adds per pass give the centre
            // squares of all four quadrants, 16 in total.
            for (int i = 1; i < 4; i += 2)
            {
                for (int j = 1; j < 4; j += 2)
                {
                    Activations.Add(new Vector2(i, j));
                    Activations.Add(new Vector2(i + 5, j));
                    Activations.Add(new Vector2(i, j + 5));
                    Activations.Add(new Vector2(i + 5, j + 5));
                }
            }

            // Fills all four quadrants in one pass by offsetting the 5 by 5 index by 5 in x, y or
            // both. The top-left quadrant gets terrain 0 and element FirstElement, and the others
            // get 2, 4 and 6 with FirstElement plus 1, 2 and 3.
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    GameTiles[i, j] = 0;
                    PickupTokens[i, j] = (int)GameTile.FirstElement;
                    GameTiles[i + 5, j] = 2;
                    PickupTokens[i + 5, j] = (int)GameTile.FirstElement + 1;
                    GameTiles[i, j + 5] = 4;
                    PickupTokens[i, j + 5] = (int)GameTile.FirstElement + 2;
                    GameTiles[i + 5, j + 5] = 6;
                    PickupTokens[i + 5, j + 5] = (int)GameTile.FirstElement + 3;

                    // Example: square (2,2) reads Weights[12], which is 1, so the middle square of
                    // each quadrant appears once in AIPlace.
                    int weight = Weights[i + j * 5];

                    for (int k = 0; k < weight; k++)
                    {
                        AIPlace.Add(new Vector2(i, j));
                        AIPlace.Add(new Vector2(i + 5, j));
                        AIPlace.Add(new Vector2(i, j + 5));
                        AIPlace.Add(new Vector2(i + 5, j + 5));
                    }
                }
            }

            AIPlace.Shuffle(10000);

            // The 16 centre squares get code 23, and the following lines clear their elements.
            // PrepareTurn later replaces four of them with hole tiles each round.
            GameTiles[1, 1] = GameTiles[3, 1] = GameTiles[1, 3] = GameTiles[3, 3] = 23;
            GameTiles[6, 1] = GameTiles[8, 1] = GameTiles[6, 3] = GameTiles[8, 3] = 23;
            GameTiles[1, 6] = GameTiles[3, 6] = GameTiles[1, 8] = GameTiles[3, 8] = 23;
            GameTiles[6, 6] = GameTiles[8, 6] = GameTiles[6, 8] = GameTiles[8, 8] = 23;
            PickupTokens[1, 1] = PickupTokens[3, 1] = PickupTokens[1, 3] = PickupTokens[3, 3] = 0;
            PickupTokens[6, 1] = PickupTokens[8, 1] = PickupTokens[6, 3] = PickupTokens[8, 3] = 0;
            PickupTokens[1, 6] = PickupTokens[3, 6] = PickupTokens[1, 8] = PickupTokens[3, 8] = 0;
            PickupTokens[6, 6] = PickupTokens[8, 6] = PickupTokens[6, 8] = PickupTokens[8, 8] = 0;
        }

        /// <summary>
        /// Per-frame logic. Housekeeping comes first (purchase result, vibration timer, name
        /// refresh), then the end-game prompt, then the state machine. Every accepted input updates
        /// LastInput, so later checks in the same frame fail the InputDelay test and at most one
        /// input acts per frame.
        /// </summary>
        public override void Update(GameTime gameTime)
        {
            // The early return also defers the purchase check below until the screen is active
            // again.
            if (!IsActive)
            {
                return;
            }

            // Set by Purchase before the marketplace opens. If the game is still in trial mode
            // afterwards the game ends; otherwise the flag clears and play resumes.
            if (purchasing)
            {
                if (Guide.IsTrialMode)
                {
                    DoEndGame();
                    return;
                }
                purchasing = false;
            }

            // -1 is the marker left by EndPlayerTurn; the vibration timer starts from this frame's
            // game time.
            if (VibrateStart == -1)
            {
                VibrateStart = gameTime.TotalGameTime.TotalMilliseconds;
            }
            // Example: at about 16 ms a frame the names refresh roughly every 125 frames.
            elapsed += gameTime.ElapsedGameTime.Milliseconds;
            if (elapsed > 2000)
            {
                elapsed = 0;
                UpdatePlayers();
            }

            base.Update(gameTime);
            InputManager inputManager = ScreenManager.inputManager;

            // Stops only the current player's pad once VibrateLength has passed since
            // VibrateStart.
            if (gameTime.TotalGameTime.TotalMilliseconds - VibrateLength > VibrateStart)
            {
                GamePad.SetVibration((PlayerIndex)CurrentPlayer, 0, 0);
            }

            // Back or Start asks whether to end the game, with EndGameCallback as the Yes action.
            // The return skips the state machine for this frame.
            if (inputManager.GPPressed(Buttons.Back) ||
                    inputManager.GPPressed(Buttons.Start))
            {
                new ClassMessageBox(new Rectangle(490, 170, 300, 300), "Would you like to end this game?", Color.Black,
                    Color.LightBlue, ClassMessageBox.MB_YESNO, this, EndGameCallback);
                return;
            }

            switch (State)
            {
                // SetupGame moves State on to STATE_PLACEEARTH, so it runs only once per game.
                case STATE_BEGINGAME:
                    SetupGame();
                    return;
                case STATE_PLACEEARTH:
                case STATE_PLACEWATER:
                case STATE_PLACEFIRE:
                case STATE_PLACEAIR:
                    // An AI seat places on the first frame of its placement turn, with no input
                    // delay.
                    if (GameGlobals.Players[CurrentPlayer].Type == GamePlayer.PLAYER_AI)
                    {
                        AIPlacePiece();
                        return;
                    }
                    // Passing true lets the cursor hop over a square coded above EmptyElement
                    // instead of refusing to move.
                    if (inputManager.GPIsLeft())
                    {
                        // The InputDelay test limits held directions to at most four cursor steps
                        // a second.
                        if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            MoveLeft(true);
                        }
                    }
                    if (inputManager.GPIsRight())
                    {
                        if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            MoveRight(true);
                        }
                    }
                    if (inputManager.GPIsUp())
                    {
                        if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            MoveUp(true);
                        }
                    }
                    if (inputManager.GPIsDown())
                    {
                        if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            MoveDown(true);
                        }
                    }

                    // Place refuses a square already holding any token. The delay is still used up
                    // in that case, and the turn passes only when placement succeeds.
                    if (inputManager.GPPressed(Buttons.A))
                    {
                        if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            Place();
                        }
                    }
                    return;
                case STATE_PLAYERTURN:
                    // The opening tutorial appears once, on the first play turn, and uses up that
                    // frame.
                    if (GameGlobals.Tutorial && !Tutorials[0])
                    {
                        Tutorials[0] = true;
                        Tutorial1();
                        return;
                    }
                    // An AI seat spends its moves and hands over within the same frame.
                    if (GameGlobals.Players[CurrentPlayer].Type == GamePlayer.PLAYER_AI)
                    {
                        AIMovePiece();
                        EndPlayerTurn();
                        return;
                    }
                    if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                    {
                        // With no moves left the turn passes automatically.
                        if (GameGlobals.Players[CurrentPlayer].Moves == 0)
                        {
                            EndPlayerTurn();
                            return;
                        }
                        // If the cursor is not on the selected token, NextToken re-syncs it to the
                        // next token still in play, and that frame takes no other input.
                        if (GameGlobals.Players[CurrentPlayer].SelectPos != GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken])
                        {
                            NextToken();
                            return;
                        }
                        // Left and Up select the previous token, Right and Down the next. Tokens
                        // are only cycled here, not moved.
                        if (inputManager.GPIsLeft())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            PrevToken();
                            return;
                        }
                        else if (inputManager.GPIsRight())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            NextToken();
                            return;
                        }
                        else if (inputManager.GPIsUp())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            PrevToken();
                            return;
                        }
                        else if (inputManager.GPIsDown())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            NextToken();
                            return;
                        }
                        // A picks up the token; its position and the move count are saved so B in
                        // STATE_PLAYERMOVE can undo.
                        if (inputManager.GPPressed(Buttons.A))
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            State = STATE_PLAYERMOVE;
                            OldPosition = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
                            oldMoves = GameGlobals.Players[CurrentPlayer].Moves;
                            return;
                        }
                        // B ends the turn early after confirmation. Moves is above zero here
                        // because zero was handled above.
                        if (inputManager.GPPressed(Buttons.B))
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            new ClassMessageBox(new Rectangle(490, 220, 300, 200), "You still have moves remaining.  Are you sure?",
                                Color.Black, GameGlobals.Players[CurrentPlayer].PieceColor, ClassMessageBox.MB_OKCANCEL, this, EndPlayerTurn);
                            return;
                        }
                    }
                    return;
                // Each accepted direction slides the token and returns the moves it cost, or 0
                // when the move is refused. Several steps can be made before A confirms them or B
                // undoes them all.
                case STATE_PLAYERMOVE:
                    int movingPiece = 0;

                    if (gameTime.TotalGameTime.TotalMilliseconds - LastInput > InputDelay)
                    {
                        if (inputManager.GPIsLeft())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            movingPiece = PieceLeft();
                        }
                        else if (inputManager.GPIsRight())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            movingPiece = PieceRight();
                        }
                        else if (inputManager.GPIsUp())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            movingPiece = PieceUp();
                        }
                        else if (inputManager.GPIsDown())
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            movingPiece = PieceDown();
                        }
                        else if (inputManager.GPPressed(Buttons.A))
                        {
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            State = STATE_PLAYERTURN;
                            // The cursor follows the token to its new square, so the cursor check
                            // in STATE_PLAYERTURN stays satisfied.
                            GameGlobals.Players[CurrentPlayer].SelectPos = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
                            return;
                        }
                        else if (inputManager.GPPressed(Buttons.B))
                        {
                            // Undo restores both the position and the move count saved on entry,
                            // covering all steps made since A.
                            LastInput = gameTime.TotalGameTime.TotalMilliseconds;
                            State = STATE_PLAYERTURN;
                            GameGlobals.Players[CurrentPlayer].Moves = oldMoves;
                            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = OldPosition;
                            return;
                        }
                    }
                    // A refused or absent move costs nothing.
                    if (movingPiece == 0)
                    {
                        return;
                    }
                    // The Piece methods already refuse moves costing more than Moves, so this
                    // cannot take Moves below zero.
                    GameGlobals.Players[CurrentPlayer].Moves -= movingPiece;
                    return;
                // These states take no per-frame action here.
                case STATE_ENDTURN:
                    
                    return;
                case STATE_ENDGAME:
                    return;
                case STATE_SELECTPLAYERS:
                    return;
            }
        }

        /// <summary>
        /// Clears to black, then, if DrawScreen is set, draws the board at 70 pixels a square from
        /// (290, 10), so it covers x 290 to 990 and y 10 to 710. The four player panels and the
        /// current player's cursor follow. The clear happens even when DrawScreen is false.
        /// </summary>
        public override void Draw(GameTime gameTime)
        {
            Color baseColor = Color.FromNonPremultiplied(255, 255, 255, 128);
            SpriteBatch sbatch = ScreenManager.spriteBatch;
            ScreenManager.game.GraphicsDevice.Clear(Color.Black);
            if (!DrawScreen)
            {
                return;
            }
            sbatch.Begin();
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    GameGlobals.Tiles.DrawImage(sbatch, GameTiles[i, j], new Vector2(290 + 70 * i, 10 + 70 * j));
                    // An element is drawn only on a square coded below EmptyElement that still
                    // holds one.
                    if ((GameTile)GameTiles[i, j] < GameTile.EmptyElement && PickupTokens[i, j] > 0)
                    {
                        GameGlobals.Tiles.DrawImage(sbatch, PickupTokens[i, j], new Vector2(290 + 70 * i, 10 + 70 * j));
                    }
                }
            }

            for (int i = 0; i < 4; i++)
            {
                GameGlobals.Players[i].DrawInfo(sbatch, State);
            }

            // Draw the cursor
            GameGlobals.Tiles.DrawImage(sbatch, (int)GameTile.Overlay,
                new Vector2(GameGlobals.Players[CurrentPlayer].SelectPos.X * 70 + 290, GameGlobals.Players[CurrentPlayer].SelectPos.Y * 70 + 10));

            sbatch.End();
        }

        /// <summary>
        /// Spends the current AI player's moves in two passes. First it rescues tokens standing on
        /// hazard (odd) squares, each time moving the one whose cheapest safe landing costs least.
        /// Then, with the moves left, it moves other tokens onto squares that still hold an
        /// element. Positions and Moves are written directly, not through the Piece methods.
        /// </summary>
        void AIMovePiece()
        {
            int steps = GameGlobals.Players[CurrentPlayer].Moves;
            Vector2[] PlayerTokens = GameGlobals.Players[CurrentPlayer].PlayerPos;

            List<Vector2> OnHazard = new List<Vector2>();
            List<Vector2> OnSafe = new List<Vector2>();

            // Tokens with X of -1 are out of play and skipped; the others are sorted by whether
            // their square is odd (hazard) or even.
            for (int i = 0; i < 4; i++)
            {
                if (PlayerTokens[i].X != -1)
                {
                    if (GameTiles[(int)PlayerTokens[i].X, (int)PlayerTokens[i].Y] % 2 == 1)
                    {
                        OnHazard.Add(PlayerTokens[i]);
                    }
                    else
                    {
                        OnSafe.Add(PlayerTokens[i]);
                    }
                }
            }

            if (OnHazard.Count > 0)
            {
                List<List<Value>> OnHazardMoves = new List<List<Value>>();

                bool flag = true;
                // Each pass moves at most one token and recomputes every search on the board as it
                // now stands. The loop stops when no hazard token has a safe landing within the
                // remaining steps, or when the steps run out. Tokens still in OnHazard stay put,
                // and EndTurn will then remove them.
                while (flag && steps > 0 && OnHazard.Count > 0)
                {
                    // Find the moves anew, around the tokens already moved
                    OnHazardMoves.Clear();
                    for (int i = 0; i < OnHazard.Count; i++)
                    {
                        Visited.Clear();
                        OnHazardMoves.Add(FindComplexSafeMoves(OnHazard[i], steps, 0));
                    }

                    flag = false;
                    // min starts at steps + 1, so only landings costing at most steps qualify.
                    // Each list is sorted, so entry 0 is that token's cheapest landing. The strict
                    // test keeps the earlier token on a tie.
                    int min = steps + 1;
                    int pos = -1;

                    for (int i = 0; i < OnHazard.Count; i++)
                    {
                        if (OnHazardMoves[i].Count > 0 && OnHazardMoves[i][0].weight < min)
                        {
                            min = OnHazardMoves[i][0].weight;
                            pos = i;
                        }
                    }

                    if (pos != -1)
                    {
                        int PieceIndex = GetPieceIndex(OnHazard[pos]);
                        if (PieceIndex != -1)
                        {
                            // A rescued token that lands on an element stays there to collect it.
                            // One landing on an empty square joins OnSafe, so the second pass may
                            // still move it onto an element.
                            GameGlobals.Players[CurrentPlayer].PlayerPos[PieceIndex] = new Vector2(OnHazardMoves[pos][0].x, OnHazardMoves[pos][0].y);
                            steps -= OnHazardMoves[pos][0].weight;
                            flag = true;
                            if (PickupTokens[OnHazardMoves[pos][0].x, OnHazardMoves[pos][0].y] == 0)
                            {
                                OnSafe.Add(GameGlobals.Players[CurrentPlayer].PlayerPos[PieceIndex]);
                            }
                            GameGlobals.Players[CurrentPlayer].Moves -= OnHazardMoves[pos][0].weight;
                            // Removing the token means it is not rescued twice.
                            OnHazard.RemoveAt(pos);
                        }
                    }
                }
            }

            // Second pass: each safe token's results are pruned to squares holding an element, and
            // the cheapest such move is taken, one token per loop, until none is affordable.
            bool endFlag = true;
            while (endFlag && steps > 0 && OnSafe.Count > 0)
            {
                Visited.Clear();
                List<List<Value>> OnSafeMoves = new List<List<Value>>();
                for (int i = 0; i < OnSafe.Count; i++)
                {
                    OnSafeMoves.Add(FindComplexSafeMoves(OnSafe[i], steps, 0));
                    // After Prune every remaining entry lies on an element, so the PickupTokens
                    // test below holds whenever the list is non-empty.
                    Prune(OnSafeMoves[OnSafeMoves.Count - 1]);
                }

                endFlag = false;
                int min = steps + 1;
                int pos = -1;

                for (int i = 0; i < OnSafe.Count; i++)
                {
                    if (OnSafeMoves[i].Count > 0 && OnSafeMoves[i][0].weight < min && PickupTokens[OnSafeMoves[i][0].x, OnSafeMoves[i][0].y] != 0)
                    {
                        min = OnSafeMoves[i][0].weight;
                        pos = i;
                    }
                }

                if (pos != -1)
                {
                    int PieceIndex = GetPieceIndex(OnSafe[pos]);
                    if (PieceIndex != -1)
                    {
                        GameGlobals.Players[CurrentPlayer].PlayerPos[PieceIndex] = new Vector2(OnSafeMoves[pos][0].x,
                            OnSafeMoves[pos][0].y);
                        steps -= OnSafeMoves[pos][0].weight;
                        endFlag = true;
                        GameGlobals.Players[CurrentPlayer].Moves -= OnSafeMoves[pos][0].weight;
                        // A moved token leaves OnSafe, so it moves at most once in this pass.
                        OnSafe.RemoveAt(pos);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a board position back to the current player's token index, or -1 if none of the
        /// player's tokens is there. AIMovePiece needs this because its lists hold positions, not
        /// indices.
        /// </summary>
        int GetPieceIndex(Vector2 Pos)
        {
            for (int i = 0; i < 4; i++)
            {
                if (GameGlobals.Players[CurrentPlayer].PlayerPos[i] == Pos)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Removes, in place, moves that end on a square with no element. It walks backwards so
        /// RemoveAt does not shift entries that are still to be checked.
        /// </summary>
        void Prune(List<Value> moves)
        {
            for (int i = moves.Count - 1; i >= 0; i--)
            {
                if (PickupTokens[moves[i].x, moves[i].y] == 0)
                {
                    moves.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Collects safe landings reachable from Pos in one or more straight legs. FindSafeMoves
        /// gives the one-leg landings, and each weight is raised by StepsTaken to become a running
        /// cost. The search then recurses from every landing with fewer steps left. All results are
        /// merged and sorted cheapest first, so one square can appear several times at different
        /// costs. Recursion ends because each leg costs at least one step, and FindSafeMoves finds
        /// nothing once the steps left reach zero or below.
        /// </summary>
        List<Value> FindComplexSafeMoves(Vector2 Pos, int StepsLeft, int StepsTaken)
        {
            List<Value> valAll = FindSafeMoves(Pos, StepsLeft);
            for (int i = 0; i < valAll.Count; i++)
            {
                valAll[i] = new Value(valAll[i].x, valAll[i].y, valAll[i].weight + StepsTaken);
            }
            AddVisited(valAll);
            List<Value> All = new List<Value>();
            foreach (Value val in valAll)
            {
                List<Value> valComplexAll = FindComplexSafeMoves(new Vector2(val.x, val.y), StepsLeft - val.weight, StepsTaken + val.weight);
                AddVisited(valComplexAll);
                All.AddRange(valComplexAll);
            }
            valAll.AddRange(All);
            valAll.Sort(new SortValue());
            return valAll;
        }

        /// <summary>
        /// Appends the square of each result to Visited, duplicates included.
        /// </summary>
        void AddVisited(List<Value> values)
        {
            foreach (Value val in values)
            {
                Visited.Add(new Vector2(val.x, val.y));
            }
        }

        /// <summary>
        /// Linear search of Visited using exact Vector2 equality.
        /// </summary>
        bool BeenVisited(Vector2 Pos)
        {
            for (int i = 0; i < Visited.Count; i++)
            {
                if (Pos == Visited[i])
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans up, down, left and right from pos at every distance from 1 to Steps. It keeps each
        /// square that is on the board, even (safe), below EmptyElement and free of any token, with
        /// the distance as its weight. A blocked square does not end the scan, so farther squares
        /// on the same line are still tried. Example: from (4,2) with Steps 2, upward it tries
        /// (4,1) at weight 1 and (4,0) at weight 2, and if (4,1) is a hazard only (4,0) is kept.
        /// </summary>
        List<Value> FindSafeMoves(Vector2 pos, int Steps, bool CheckVisited = false)
        {
            List<Value> values = new List<Value>();
            for (int i = -1; i >= -Steps; i--)
            {
                // The bound test comes first, so the short-circuit stops the array from being
                // indexed off the board.
                if (pos.Y + i >= 0 && GameTiles[(int)pos.X, (int)pos.Y + i] % 2 == 0 && GameTiles[(int)pos.X, (int)pos.Y + i] < (int)GameTile.EmptyElement &&
                    !PieceOnSpace(pos + new Vector2(0, i)))
                {
                    // With CheckVisited true, squares already in Visited are skipped as well.
                    if (!CheckVisited || !BeenVisited(new Vector2(pos.X, pos.Y + i)))
                    {
                        values.Add(new Value((int)pos.X, (int)pos.Y + i, -i));
                    }
                }
            }
            for (int i = 1; i <= Steps; i++)
            {
                if (pos.Y + i <= MaxY && GameTiles[(int)pos.X, (int)pos.Y + i] % 2 == 0 && GameTiles[(int)pos.X, (int)pos.Y + i] < (int)GameTile.EmptyElement &&
                    !PieceOnSpace(pos + new Vector2(0, i)))
                {
                    if (!CheckVisited || !BeenVisited(new Vector2(pos.X, pos.Y + i)))
                    {
                        values.Add(new Value((int)pos.X, (int)pos.Y + i, i));
                    }
                }
            }
            for (int i = -1; i >= -Steps; i--)
            {
                if (pos.X + i >= 0 && GameTiles[(int)pos.X + i, (int)pos.Y] % 2 == 0 && GameTiles[(int)pos.X + i, (int)pos.Y] < (int)GameTile.EmptyElement &&
                    !PieceOnSpace(pos + new Vector2(i, 0)))
                {
                    if (!CheckVisited || !BeenVisited(new Vector2(pos.X + i, pos.Y)))
                    {
                        values.Add(new Value((int)pos.X + i, (int)pos.Y, -i));
                    }
                }
            }
            for (int i = 1; i <= Steps; i++)
            {
                if (pos.X + i <= MaxX && GameTiles[(int)pos.X + i, (int)pos.Y] % 2 == 0 && GameTiles[(int)pos.X + i, (int)pos.Y] < (int)GameTile.EmptyElement &&
                    !PieceOnSpace(pos + new Vector2(i, 0)))
                {
                    if (!CheckVisited || !BeenVisited(new Vector2(pos.X + i, pos.Y)))
                    {
                        values.Add(new Value((int)pos.X + i, (int)pos.Y, i));
                    }
                }
            }

            // Sorted by distance, cheapest first.
            values.Sort(new SortValue());

            return values;
        }

        /// <summary>
        /// Draws weighted random squares from AIPlace until one lies inside the current quadrant
        /// bounds and holds no token, then places through the same Place path humans use. Only 57
        /// of the 228 entries fall in any one quadrant, so about three draws in four are redrawn.
        /// The loop ends as long as some candidate in the quadrant is free.
        /// </summary>
        void AIPlacePiece()
        {
            Vector2 Pos = AIPlace[GameGlobals.Random(AIPlace.Count)];
            while (Pos.X < MinX || Pos.X > MaxX || Pos.Y < MinY || Pos.Y > MaxY || PieceOnSpace(Pos))
            {
                Pos = AIPlace[GameGlobals.Random(AIPlace.Count)];
            }
            GameGlobals.Players[CurrentPlayer].SelectPos = Pos;
            Place();
        }

        /// <summary>
        /// Puts the current player's token currentToken on SelectPos and passes to the next seat.
        /// It does nothing if any token of any player is already on that square. When play wraps
        /// back to TurnFirstPlayer, the next quadrant's placement starts: the bounds, the token
        /// index and every cursor move there.
        /// </summary>
        void Place()
        {
            // Only place if place is valid
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (GameGlobals.Players[CurrentPlayer].SelectPos == GameGlobals.Players[i].PlayerPos[j])
                    {
                        return;
                    }
                }
            }
            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = GameGlobals.Players[CurrentPlayer].SelectPos;
            GameGlobals.Players[CurrentPlayer].LeaveTurn();
            CurrentPlayer++;
            CurrentPlayer %= 4;
            GameGlobals.Players[CurrentPlayer].SetTurn();
            // Example: with TurnFirstPlayer 2, seats place in the order 2, 3, 0, 1, and the wrap
            // back to 2 moves on to the next quadrant.
            if (CurrentPlayer == TurnFirstPlayer)
            {
                switch (State)
                {
                    default:
                        return;
                    case STATE_PLACEEARTH:
                        State = STATE_PLACEWATER;
                        if (GameGlobals.Tutorial)
                        {
                            new ClassMessageBox(new Rectangle(440, 210, 400, 200), "Each player will take a turn placing a token in Water."
                                , Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null);
                        }
                        MinX = 5;
                        MinY = 0;
                        MaxX = 9;
                        MaxY = 4;
                        // Token index follows the quadrant: 1 here for x 5 to 9 and y 0 to 4, 2
                        // and 3 in the cases below.
                        currentToken = 1;
                        for (int i = 0; i < 4; i++)
                        {
                            GameGlobals.Players[i].SelectPos = new Vector2(MinX, MinY);
                        }
                        return;
                    case STATE_PLACEWATER:
                        State = STATE_PLACEFIRE;
                        if (GameGlobals.Tutorial)
                        {
                            new ClassMessageBox(new Rectangle(440, 210, 400, 200), "Each player will take a turn placing a token in Fire."
                                , Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null);
                        }
                        MinX = 0;
                        MinY = 5;
                        MaxX = 4;
                        MaxY = 9;
                        currentToken = 2;
                        for (int i = 0; i < 4; i++)
                        {
                            GameGlobals.Players[i].SelectPos = new Vector2(MinX, MinY);
                        }
                        return;
                    case STATE_PLACEFIRE:
                        State = STATE_PLACEAIR;
                        if (GameGlobals.Tutorial)
                        {
                            new ClassMessageBox(new Rectangle(440, 210, 400, 200), "Each player will take a turn placing a token in Air."
                                , Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null);
                        }
                        MinX = 5;
                        MinY = 5;
                        MaxX = 9;
                        MaxY = 9;
                        currentToken = 3;
                        for (int i = 0; i < 4; i++)
                        {
                            GameGlobals.Players[i].SelectPos = new Vector2(MinX, MinY);
                        }
                        return;
                    case STATE_PLACEAIR:
                        // After the last quadrant, control falls through to start play.
                        break;
                }
                // Settling the placement round through EndTurn lets every token standing on an
                // element collect it, and raises TurnsTaken from -1 to 0.
                EndTurn();
                GameGlobals.Players[CurrentPlayer].LeaveTurn();
                CurrentPlayer++;
                CurrentPlayer %= 4;
                GameGlobals.Players[CurrentPlayer].SetTurn();
                // PrepareTurn makes this seat TurnFirstPlayer, so play opens one seat after the
                // seat that opened placement. MaxX and MaxY are already 9 from the Air quadrant,
                // so only the minimums are reset.
                PrepareTurn();
                State = STATE_PLAYERTURN;
                MinX = 0;
                MinY = 0;
            }
        }

        /// <summary>
        /// Moves the placement cursor one square left, wrapping within MinX to MaxX. Example: with
        /// MinX 5 and MaxX 9, moving left from 5 gives 4, which is below MinX, so 5 is added and
        /// the cursor lands on 9. If the new square is coded above EmptyElement, the move is
        /// undone, or with SkipEmpty the cursor steps one square further.
        /// </summary>
        void MoveLeft(bool SkipEmpty = false)
        {
            GameGlobals.Players[CurrentPlayer].SelectPos.X -= 1;
            if (GameGlobals.Players[CurrentPlayer].SelectPos.X < MinX)
            {
                GameGlobals.Players[CurrentPlayer].SelectPos.X += MaxX - MinX + 1;
            }
            if (GameTiles[(int)GameGlobals.Players[CurrentPlayer].SelectPos.X, (int)GameGlobals.Players[CurrentPlayer].SelectPos.Y] > (int)GameTile.EmptyElement)
            {
                if (!SkipEmpty)
                {
                    GameGlobals.Players[CurrentPlayer].SelectPos.X += 1;
                    return;
                }
                GameGlobals.Players[CurrentPlayer].SelectPos.X -= 1;
            }
        }
        /// <summary>
        /// Mirror of MoveLeft: it wraps past MaxX back to MinX and treats squares coded above
        /// EmptyElement the same way.
        /// </summary>
        void MoveRight(bool SkipEmpty = false)
        {
            GameGlobals.Players[CurrentPlayer].SelectPos.X += 1;
            if (GameGlobals.Players[CurrentPlayer].SelectPos.X > MaxX)
            {
                GameGlobals.Players[CurrentPlayer].SelectPos.X -= MaxX - MinX + 1;
            }
            if (GameTiles[(int)GameGlobals.Players[CurrentPlayer].SelectPos.X, (int)GameGlobals.Players[CurrentPlayer].SelectPos.Y] > (int)GameTile.EmptyElement)
            {
                if (!SkipEmpty)
                {
                    GameGlobals.Players[CurrentPlayer].SelectPos.X -= 1;
                    return;
                }
                GameGlobals.Players[CurrentPlayer].SelectPos.X += 1;
            }
        }
        /// <summary>
        /// Vertical version of MoveLeft, wrapping within MinY to MaxY.
        /// </summary>
        void MoveUp(bool SkipEmpty = false)
        {
            GameGlobals.Players[CurrentPlayer].SelectPos.Y -= 1;
            if (GameGlobals.Players[CurrentPlayer].SelectPos.Y < MinY)
            {
                GameGlobals.Players[CurrentPlayer].SelectPos.Y += MaxY - MinY + 1;
            }
            if (GameTiles[(int)GameGlobals.Players[CurrentPlayer].SelectPos.X, (int)GameGlobals.Players[CurrentPlayer].SelectPos.Y] > (int)GameTile.EmptyElement)
            {
                if (!SkipEmpty)
                {
                    GameGlobals.Players[CurrentPlayer].SelectPos.Y += 1;
                    return;
                }
                GameGlobals.Players[CurrentPlayer].SelectPos.Y -= 1;
            }
        }
        /// <summary>
        /// Vertical version of MoveRight, wrapping past MaxY back to MinY.
        /// </summary>
        void MoveDown(bool SkipEmpty = false)
        {
            GameGlobals.Players[CurrentPlayer].SelectPos.Y += 1;
            if (GameGlobals.Players[CurrentPlayer].SelectPos.Y > MaxY)
            {
                GameGlobals.Players[CurrentPlayer].SelectPos.Y -= MaxY - MinY + 1;
            }
            if (GameTiles[(int)GameGlobals.Players[CurrentPlayer].SelectPos.X, (int)GameGlobals.Players[CurrentPlayer].SelectPos.Y] > (int)GameTile.EmptyElement)
            {
                if (!SkipEmpty)
                {
                    GameGlobals.Players[CurrentPlayer].SelectPos.Y -= 1;
                    return;
                }
                GameGlobals.Players[CurrentPlayer].SelectPos.Y += 1;
            }
        }
        /// <summary>
        /// True when any of the 16 tokens (four seats, four tokens each) sits exactly at Pos,
        /// including tokens marked out of play if Pos equals their stored position.
        /// </summary>
        bool PieceOnSpace(Vector2 Pos)
        {
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    if (GameGlobals.Players[i].PlayerPos[j] == Pos)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Slides the selected token left and returns the moves spent, or 0 with nothing changed.
        /// Occupied squares are passed over, each costing one more move, until a free square is
        /// found. The move fails at the board edge, on a square coded above EmptyElement, or when
        /// it costs more than the player's Moves. Example: a token at (5,2) with tokens on (4,2)
        /// and (3,2) lands on (2,2) for 3 moves, if (2,2) is open.
        /// </summary>
        int PieceLeft()
        {
            int steps = 1;
            // Compared with MinX, which is 0 once play starts.
            if (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].X == MinX)
            {
                return 0;
            }
            Vector2 position = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
            // Place it directly left
            position.X--;
            // If it is not an empty space, abort
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // Move one to the left until it is not on a space with a piece in it, sliding always
            while (position.X >= 0 && PieceOnSpace(position) && GameTiles[(int)position.X, (int)position.Y] <= (int)GameTile.EmptyElement)
            {
                position.X--;
                steps++;
            }
            // If we went off the screen, that means there is no place to put this piece, because we started on an empty tile
            if (position.X < 0)
            {
                return 0;
            }
            // If we went onto an empty tile, we went too far
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // If we would have to move too far, we can't do so
            if (steps > GameGlobals.Players[CurrentPlayer].Moves)
            {
                return 0;
            }
            // We have found a valid position, go there          
            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = position;
            return steps;
        }

        /// <summary>
        /// Mirror of PieceLeft to the right, bounded by MaxX for the first step and by column 9 for
        /// the slide.
        /// </summary>
        int PieceRight()
        {
            int steps = 1;
            if (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].X == MaxX)
            {
                return 0;
            }
            Vector2 position = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
            // Place it directly Right
            position.X++;
            // If it is not an empty space, abort
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // Move one to the Right until it is not on a space with a piece in it, sliding always
            while (position.X <= 9 && PieceOnSpace(position) && GameTiles[(int)position.X, (int)position.Y] <= (int)GameTile.EmptyElement)
            {
                position.X++;
                steps++;
            }
            // If we went off the screen, that means there is no place to put this piece, because we started on an empty tile
            if (position.X > 9)
            {
                return 0;
            }
            // If we went onto an empty tile, we went too far
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // If we would have to move too far, we can't do so
            if (steps > GameGlobals.Players[CurrentPlayer].Moves)
            {
                return 0;
            }
            // We have found a valid position, go there          
            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = position;
            return steps;
        }

        /// <summary>
        /// PieceLeft turned upward, bounded by MinY and row 0.
        /// </summary>
        int PieceUp()
        {
            int steps = 1;
            if (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].Y == MinY)
            {
                return 0;
            }
            Vector2 position = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
            // Place it directly Up
            position.Y--;
            // If it is not an empty space, abort
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // Move one to the Up until it is not on a space with a piece in it, sliding always
            while (position.Y >= 0 && PieceOnSpace(position) && GameTiles[(int)position.X, (int)position.Y] <= (int)GameTile.EmptyElement)
            {
                position.Y--;
                steps++;
            }
            // If we went off the screen, that means there is no place to put this piece, because we started on an empty tile
            if (position.Y < 0)
            {
                return 0;
            }
            // If we went onto an empty tile, we went too far
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // If we would have to move too far, we can't do so
            if (steps > GameGlobals.Players[CurrentPlayer].Moves)
            {
                return 0;
            }
            // We have found a valid position, go there          
            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = position;
            return steps;
        }

        /// <summary>
        /// PieceLeft turned downward, bounded by MaxY and row 9.
        /// </summary>
        int PieceDown()
        {
            int steps = 1;
            if (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].Y == MaxY)
            {
                return 0;
            }
            Vector2 position = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
            // Place it directly Down
            position.Y++;
            // If it is not an empty space, abort
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // Move one to the Down until it is not on a space with a piece in it, sliding always
            while (position.Y <= 9 && PieceOnSpace(position) && GameTiles[(int)position.X, (int)position.Y] <= (int)GameTile.EmptyElement)
            {
                position.Y++;
                steps++;
            }
            // If we went off the screen, that means there is no place to put this piece, because we started on an empty tile
            if (position.Y > 9)
            {
                return 0;
            }
            // If we went onto an empty tile, we went too far
            if (GameTiles[(int)position.X, (int)position.Y] > (int)GameTile.EmptyElement)
            {
                return 0;
            }
            // If we would have to move too far, we can't do so
            if (steps > GameGlobals.Players[CurrentPlayer].Moves)
            {
                return 0;
            }
            // We have found a valid position, go there          
            GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken] = position;
            return steps;
        }

        /// <summary>
        /// Sets currentToken to the index of the current player's token under the cursor, and
        /// leaves it unchanged when none is there.
        /// </summary>
        void SelectToken()
        {
            for (int i = 0; i < 4; i++)
            {
                if (GameGlobals.Players[CurrentPlayer].SelectPos == GameGlobals.Players[CurrentPlayer].PlayerPos[i])
                {
                    currentToken = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Selects the current player's next token still in play, wrapping after 3, and moves the
        /// cursor onto it. Example: from token 3, with token 0 out and token 1 live, it skips 0 and
        /// stops at 1.
        /// </summary>
        void NextToken()
        {
            // Without a live token the search loop below would never end, so this check must come
            // first.
            if (CountTokens() == 0)
            {
                return;
            }
            currentToken++;
            currentToken %= 4;
            while (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].X == -1)
            {
                currentToken++;
                currentToken %= 4;
            }
            GameGlobals.Players[CurrentPlayer].SelectPos = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
        }

        /// <summary>
        /// NextToken in reverse, wrapping from 0 to 3, with the same guard against a player who has
        /// no tokens.
        /// </summary>
        void PrevToken()
        {
            if (CountTokens() == 0)
            {
                return;
            }
            currentToken--;
            if (currentToken < 0)
            {
                currentToken = 3;
            }
            while (GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken].X == -1)
            {
                currentToken--;
                if (currentToken < 0)
                {
                    currentToken = 3;
                }
            }
            GameGlobals.Players[CurrentPlayer].SelectPos = GameGlobals.Players[CurrentPlayer].PlayerPos[currentToken];
        }

        /// <summary>
        /// Number of the current player's tokens still in play, which are those whose X is not -1.
        /// </summary>
        int CountTokens()
        {
            int cnt = 0;
            for (int i = 0; i < 4; i++)
            {
                if (GameGlobals.Players[CurrentPlayer].PlayerPos[i].X != -1)
                {
                    cnt++;
                }
            }
            return cnt;
        }

        /// <summary>
        /// Number of seats with at least one token left. It borrows CurrentPlayer so it can reuse
        /// CountTokens, visits all four seats starting from TurnFirstPlayer, and restores
        /// CurrentPlayer before returning.
        /// </summary>
        int PlayersWithTokens()
        {
            int currentPlayer = CurrentPlayer;
            CurrentPlayer = TurnFirstPlayer;
            int cnt = 0;
            if (CountTokens() > 0)
                cnt++;
            CurrentPlayer++;
            CurrentPlayer %= 4;
            while (CurrentPlayer != TurnFirstPlayer)
            {
                if (CountTokens() > 0)
                    cnt++;
                CurrentPlayer++;
                CurrentPlayer %= 4;
            }
            CurrentPlayer = currentPlayer;
            return cnt;
        }

        /// <summary>
        /// Starts placement: a random seat goes first, and the cursor bounds cover the first
        /// quadrant, x and y 0 to 4, for token 0.
        /// </summary>
        void SetupGame()
        {
            // TurnFirstPlayer marks the seat whose return moves placement on to the next quadrant.
            TurnFirstPlayer = CurrentPlayer = GameGlobals.Random(0, 4);
            GameGlobals.Players[CurrentPlayer].SetTurn();
            State = STATE_PLACEEARTH;
            if (GameGlobals.Tutorial)
            {
                new ClassMessageBox(new Rectangle(440, 210, 400, 200), "Each player will take a turn placing a token in Earth."
                    , Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null);
            }
            MinX = 0;
            MinY = 0;
            MaxX = 4;
            MaxY = 4;
            currentToken = 0;
            for (int i = 0; i < 4; i++)
            {
                // Every cursor starts at (0,0), the first quadrant's corner.
                GameGlobals.Players[i].SelectPos = new Vector2(0, 0);
            }
        }

        /// <summary>
        /// Passes play to the next seat with tokens. When play wraps back to TurnFirstPlayer the
        /// round closes: EndTurn settles it and the game may end. Otherwise the next seat with
        /// tokens after the old first seat opens the new round, so the starting seat rotates.
        /// Example: with all seats in play and TurnFirstPlayer 1, the order is 1, 2, 3, 0, and the
        /// next round runs 2, 3, 0, 1.
        /// </summary>
        void EndPlayerTurn()
        {
            GameGlobals.Players[CurrentPlayer].LeaveTurn();
            CurrentPlayer++;
            CurrentPlayer %= 4;
            // Skips seats without tokens, but stops at TurnFirstPlayer even if that seat has none,
            // so the round always closes.
            while (CountTokens() == 0 && CurrentPlayer != TurnFirstPlayer)
            {
                CurrentPlayer++;
                CurrentPlayer %= 4;
            }
            if (CurrentPlayer == TurnFirstPlayer)
            {
                // True only when the trial limit has been reached. Input is handed back to
                // GameGlobals.ControllingPlayer, and State is left as it is.
                if (EndTurn())
                {
                    ScreenManager.inputManager.CurrentPlayer = GameGlobals.ControllingPlayer;
                    return;
                }
                // These end checks must come before the search below, which only finishes when
                // some seat still has a token.
                if (PlayersWithTokens() == 0 || PiecesLeft() == 0)
                {
                    State = STATE_ENDGAME;
                    DoEndGame();
                    return;
                }
                if (TurnsNoElement == 20)
                {
                    State = STATE_ENDGAME;
                    DoEndGame();
                    return;
                }
                // The new round opens with the first seat after the old first seat that still has
                // tokens, and PrepareTurn then makes it TurnFirstPlayer.
                CurrentPlayer++;
                CurrentPlayer %= 4;
                while (CountTokens() == 0)
                {
                    CurrentPlayer++;
                    CurrentPlayer %= 4;
                }
                PrepareTurn();
            }
            State = STATE_PLAYERTURN;
            GameGlobals.Players[CurrentPlayer].SetTurn();
            // Only human seats get the buzz. VibrateStart -1 makes the next Update start the stop
            // timer.
            if (GameGlobals.Players[CurrentPlayer].Type == GamePlayer.PLAYER_HUMAN)
            {
                GamePad.SetVibration((PlayerIndex)CurrentPlayer, 1, 1);
                VibrateStart = -1;
            }
        }

        /// <summary>
        /// Yes action of the end-game prompt opened in Update.
        /// </summary>
        void EndGameCallback()
        {
            DoEndGame();
        }

        /// <summary>
        /// Stops all pads, ranks the players by score and shows the result in a box whose callback
        /// is GoPrevious. Each player is inserted before the first entry whose score is not higher
        /// than theirs, so the list runs highest first and a player tied with earlier seats is
        /// listed ahead of them. Example: if seats 0 and 1 both score 5, seat 1 is listed first.
        /// </summary>
        void DoEndGame()
        {
            // PlayerIndex runs from One (0) through Three, covering all four pads.
            for (PlayerIndex i = 0; i <= PlayerIndex.Three; i++)
            {
                GamePad.SetVibration(i, 0, 0);
            }
            Score TempScore;
            List<Score> Scores = new List<Score>();
            TempScore.Name = GameGlobals.Players[0].Name;
            TempScore.theScore = GameGlobals.Players[0].Score;
            Scores.Add(TempScore);

            for (int i = 1; i < 4; i++)
            {
                TempScore = new Score();
                TempScore.Name = GameGlobals.Players[i].Name;
                TempScore.theScore = GameGlobals.Players[i].Score;

                int count = 0;
                while (count < Scores.Count && TempScore.theScore < Scores[count].theScore)
                {
                    count++;
                }

                Scores.Insert(count, TempScore);
            }
            string str = "Game Over\n\n";
            foreach (Score score in Scores)
            {
                // Names are cut to at most 20 characters for the box.
                str += String.Format("{0}: {1} Points\n", score.Name.Substring(0, score.Name.Length > 20 ? 20 : score.Name.Length), score.theScore);
            }
            new ClassMessageBox(new Rectangle(490, 210, 300, 300), str, Color.White, Color.DarkGray,
                ClassMessageBox.MB_OK, this, GoPrevious);
        }

        // Returns true if the end is triggered
        bool EndTurn()
        {
            // Settles the round for every token in play. A token on a hazard (odd) square is
            // removed by setting X to -1, and its human owner's pad buzzes. A token on a square
            // still holding an element adds that element to its owner, and the square is emptied.
            // The hazard test comes first, so a token on a hazard collects nothing even when the
            // square holds an element.
            bool score = false;
            bool destroy = false;
            for (int i = 0; i < 4; i++)
            {
                for (int j = 0; j < 4; j++)
                {
                    Vector2 pos = GameGlobals.Players[i].PlayerPos[j];
                    if (pos.X == -1)
                    {
                        continue;
                    }
                    else if (GameTiles[(int)pos.X, (int)pos.Y] % 2 == 1)
                    {
                        // X of -1 is the out-of-play marker every other method checks; Y keeps its
                        // old value.
                        GameGlobals.Players[i].PlayerPos[j].X = -1;
                        destroy = true;
                        if (GameGlobals.Players[i].Type == GamePlayer.PLAYER_HUMAN)
                        {
                            GamePad.SetVibration((PlayerIndex)i, 1, 1);
                        }
                    }
                    else if (PickupTokens[(int)pos.X, (int)pos.Y] != 0)
                    {
                        // A code matching none of the cases adds nothing, but the square is still
                        // emptied and the round still counts as scoring.
                        switch ((GameTile)PickupTokens[(int)pos.X, (int)pos.Y])
                        {
                            case GameTile.EarthElement:
                                GameGlobals.Players[i].Earth++;
                                break;
                            case GameTile.WaterElement:
                                GameGlobals.Players[i].Water++;
                                break;
                            case GameTile.FireElement:
                                GameGlobals.Players[i].Fire++;
                                break;
                            case GameTile.WindElement:
                                GameGlobals.Players[i].Air++;
                                break;
                        }
                        PickupTokens[(int)pos.X, (int)pos.Y] = 0;
                        score = true;
                    }
                }
            }
            // The update does not return until the Destroy sound has stopped. The pads are then
            // silenced and a further timed wait runs before play continues.
            if (destroy)
            {
                //Rest for a half second
                SoundManager.PlaySound("Destroy");
                while (SoundManager.IsPlaying("Destroy"))
                {

                }
                for (PlayerIndex i = 0; i <= PlayerIndex.Three; i++)
                {
                    GamePad.SetVibration(i, 0, 0);
                }
                DateTime now = DateTime.Now;
                TimeSpan compare;
                do
                {
                    compare = DateTime.Now - now;
                }
                while (compare.Milliseconds < 500);
                if (GameGlobals.Tutorial && !Tutorials[1])
                {
                    Tutorials[1] = true;
                    new ClassMessageBox(new Rectangle(330, 200, 610, 400), "Some players just left tokens on a hazard space at the end of the turn.  They have been removed from play, and they were unable to collect the element from the space.\n\nAdditionally, if this happens to you, your controller will vibrate, and you will notice a decrease in the number of tokens in your information box."
                                , Color.Black, Color.LightBlue, ClassMessageBox.MB_OK, this, null);
                }
            }

            // Any collection in the round resets the streak that ends the game at 20.
            if (score)
            {
                TurnsNoElement = 0;
            }
            else
            {
                TurnsNoElement++;
            }
            TurnsTaken++;


            // In trial mode the game stops after the eighth round of play, since TurnsTaken
            // reached 0 at the end of placement. Returning true tells EndPlayerTurn to stop, and
            // the message box callbacks, Purchase or DoEndGame, continue from there.
            if (Guide.IsTrialMode && TurnsTaken == 8)
            {
                string Message;
                if (Player.CanPurchase)
                {
                    Message = "Believe it or not, that was eight turns.  Since you are playing in Trial Mode, the game is now over.  If you would like to purchase this game, please choose OK.\n\nThanks for playing.";
                    new ClassMessageBox(new Rectangle(340, 185, 600, 250), Message,
                       Color.White, Color.DarkGoldenrod, 3, this, Purchase, DoEndGame);
                }
                else
                {
                    Message = "Believe it or not, that was eight turns.  Since you are playing in Trial Mode, the game is now over.  If you would like to purchase this game, please sign-in with an account that has sufficient privileges.\n\nThanks for playing.";
                    new ClassMessageBox(new Rectangle(340, 185, 600, 250), Message,
                       Color.White, Color.DarkGoldenrod, 1, this, DoEndGame);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets up a round: it restores plain quadrant terrain and the centre tiles, then activates
        /// four random centres. Each activated centre turns its even neighbours into hazards by
        /// adding 1 and itself becomes a hole tile chosen by quadrant. Finally it gives each seat 4
        /// moves, or 6 once CountCollects is 15 or more, and makes the current seat
        /// TurnFirstPlayer. Elements on the board are left untouched.
        /// </summary>
        void PrepareTurn()
        {
            for (int i = 0; i < 5; i++)
            {
                for (int j = 0; j < 5; j++)
                {
                    GameTiles[i, j] = 0;
                    GameTiles[i + 5, j] = 2;
                    GameTiles[i, j + 5] = 4;
                    GameTiles[i + 5, j + 5] = 6;
                }
            }
            GameTiles[1, 1] = GameTiles[3, 1] = GameTiles[1, 3] = GameTiles[3, 3] = 23;
            GameTiles[6, 1] = GameTiles[8, 1] = GameTiles[6, 3] = GameTiles[8, 3] = 23;
            GameTiles[1, 6] = GameTiles[3, 6] = GameTiles[1, 8] = GameTiles[3, 8] = 23;
            GameTiles[6, 6] = GameTiles[8, 6] = GameTiles[6, 8] = GameTiles[8, 8] = 23;
            CurrentActivated.Clear();
            CurrentActivated.AddRange(Activations);
            // The 16 centres are shuffled with an argument of 48, and only the first four are
            // used.
            CurrentActivated.Shuffle(3 * CurrentActivated.Count);
            // Centres lie at 1, 3, 6 or 8 on each axis, so every 3 by 3 block stays on the board
            // and inside its own quadrant.
            for (int i = 0; i < 4; i++)
            {
                for (int j = -1; j < 2; j++)
                {
                    for (int k = -1; k < 2; k++)
                    {
                        if (j != 0 || k != 0)
                        {
                            // Centres in the same quadrant share neighbours, for example (2,1) for
                            // (1,1) and (3,1). The even test stops such a square from being raised
                            // twice.
                            if (GameTiles[(int)CurrentActivated[i].X + j, (int)CurrentActivated[i].Y + k] % 2 == 0)
                            {
                                GameTiles[(int)CurrentActivated[i].X + j, (int)CurrentActivated[i].Y + k] += 1;
                                continue;
                            }
                        }
                        if (j == 0 && k == 0)
                        {
                            // Centre parity picks the quadrant: odd x and odd y is top-left (x and
                            // y 1 or 3), even x with odd y is top-right, odd x with even y is
                            // bottom-left, and both even is bottom-right.
                            if ((int)CurrentActivated[i].X % 2 != 0 && (int)CurrentActivated[i].Y % 2 != 0)
                            {
                                GameTiles[(int)CurrentActivated[i].X, (int)CurrentActivated[i].Y] = (int)GameTile.BlueHole;
                            }
                            else if ((int)CurrentActivated[i].X % 2 == 0 && (int)CurrentActivated[i].Y % 2 != 0)
                            {
                                GameTiles[(int)CurrentActivated[i].X, (int)CurrentActivated[i].Y] = (int)GameTile.GreenHole;
                            }
                            else if ((int)CurrentActivated[i].X % 2 != 0 && (int)CurrentActivated[i].Y % 2 == 0)
                            {
                                GameTiles[(int)CurrentActivated[i].X, (int)CurrentActivated[i].Y] = (int)GameTile.YellowHole;
                            }
                            else
                            {
                                GameTiles[(int)CurrentActivated[i].X, (int)CurrentActivated[i].Y] = (int)GameTile.RedHole;
                            }
                        }
                    }
                }
            }
            // The test is strictly above 14, so a seat needs 15 collected elements for 6 moves.
            for (int i = 0; i < 4; i++)
            {
                if (GameGlobals.Players[i].CountCollects() > 14)
                {
                    GameGlobals.Players[i].Moves = 6;
                }
                else
                {
                    GameGlobals.Players[i].Moves = 4;
                }
            }
            // CurrentPlayer already holds the seat opening this round when this runs.
            TurnFirstPlayer = CurrentPlayer;
        }

        /// <summary>
        /// Number of squares still holding an element; EndPlayerTurn ends the game when it reaches
        /// 0.
        /// </summary>
        public int PiecesLeft()
        {
            int cnt = 0;
            for (int i = 0; i < 10; i++)
            {
                for (int j = 0; j < 10; j++)
                {
                    if (PickupTokens[i, j] != 0)
                    {
                        cnt++;
                    }
                }
            }
            return cnt;
        }

        /// <summary>
        /// Refreshes the display names, called from Update every two seconds. Human seats take
        /// Player.PlayerName for that pad index, and other seats become "Player 1" to "Player 4".
        /// </summary>
        void UpdatePlayers()
        {
            for (int i = 0; i < 4; i++)
            {
                if (GameGlobals.Players[i].Type == GamePlayer.PLAYER_HUMAN)
                {
                    GameGlobals.Players[i].Name = (Player.PlayerName((PlayerIndex)i));
                }
                else
                {
                    GameGlobals.Players[i].Name = "Player " + (i + 1);
                }
            }
        }

        /// <summary>
        /// True from the moment the marketplace is requested until Update next runs while the
        /// screen is active and checks the trial state.
        /// </summary>
        bool purchasing;

        /// <summary>
        /// Opens the marketplace for the controlling player. The flag is set before the call, so
        /// even if an exception is swallowed here, the next active Update ends the game when still
        /// in trial mode.
        /// </summary>
        void Purchase()
        {
            try
            {
                purchasing = true;
                Guide.ShowMarketplace(GameGlobals.ControllingPlayer);
            }
            catch
            {
                
            }
        }

        /// <summary>
        /// A candidate AI destination and its move cost; after FindComplexSafeMoves, weight is the
        /// running total of all legs.
        /// </summary>
        struct Value
        {
            public int x;
            public int y;
            public int weight;

            public Value(int X, int Y, int Value)
            {
                x = X;
                y = Y;
                weight = Value;
            }
        }

        /// <summary>
        /// Orders Value entries by ascending weight. List.Sort is not stable, so entries with equal
        /// weight come out in no fixed order.
        /// </summary>
        class SortValue : IComparer<Value>
        {
            public int Compare(Value a, Value b)
            {
                if (a.weight > b.weight)
                {
                    return 1;
                }
                else if (a.weight < b.weight)
                {
                    return -1;
                }
                return 0;
            }
        }

        /// <summary>
        /// Name and points pair used only to build the end-of-game ranking in DoEndGame.
        /// </summary>
        struct Score
        {
            public string Name;
            public int theScore;
        }

        #region Tutorial
        
        /// <summary>
        /// First of eight chained tutorial boxes. Each box passes the next step and, from step 2
        /// on, the previous step as its callbacks, so A and B walk forward and back through the
        /// chain.
        /// </summary>
        void Tutorial1()
        {
            string message;
            message = "Welcome to the tutorial for elements!" +
            "\n\nAt each screen, you can either press A to move to the next step or B to return to the previous one." +
            "\n\nTo get out of the tutorial, you can press B on the first screen or A on the last. The tutorial can be turned on/off in the menu. (This is the first screen so pressing B will exit if you forgot to turn it off.)";

            new ClassMessageBox(new Rectangle(50, 50, 610, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial2);
            
        }

        /// <summary>
        /// Step 2, going on to Tutorial3 or back to Tutorial1.
        /// </summary>
        void Tutorial2()
        {
            string message;
            message = "2/8: What the game is all about..." +
            "\n\nElement is a game about collecting elements of earth, wind, fire, and air. These elements are scattered over a board in zones. Each player is given four tokens to place one in each area to begin the game.  Please note, however, that these tokens do not have to stay in the area in which they start.";

            new ClassMessageBox(new Rectangle(50, 50, 610, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial3, Tutorial1);
        }

        /// <summary>
        /// Step 3 on movement, going on to Tutorial4 or back to Tutorial2.
        /// </summary>
        void Tutorial3()
        {
            string message;
            message = "3/8: Moving the token..." +
            "\n\nYou begin the game with four moves per turn. These four moves equal four spaces and can be divided amongst your tokens as you see fit. You can move each token from 0 to 4 times as long as you only move a total of four spaces. Tokens cannot share a space and may be jumped, but this counts as a move." +
            "\n\nYou get 6 moves after collecting 14 elements.";

            new ClassMessageBox(new Rectangle(50, 50, 615, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial4, Tutorial2);
        }

        /// <summary>
        /// Step 4 on collecting, going on to Tutorial5 or back to Tutorial3.
        /// </summary>
        void Tutorial4()
        {
            string message;
            message = "4/8: Collecting elements.." +
            "\n\nYou collect an element by landing on the space containing it. However, elements are collected at the end of a turn, so passing through a space does not earn you the element. You also cannot collect an element from a hazard space. (More on hazard spaces next!) Collecting sets (one of each element) scores more at the end of the game. Sets do not have to be earned on the same turn to count.";

            new ClassMessageBox(new Rectangle(50, 50, 652, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial5, Tutorial3);
        }

        /// <summary>
        /// Step 5 on hazards, going on to Tutorial6 or back to Tutorial4.
        /// </summary>
        void Tutorial5()
        {
            string message;
            message = "5/8: Hazard spaces..." +
            "\n\nEach turn, four natural disasters occur. These are signified by a change in the space and an icon that is displayed in the center of the hazard zone. Elements cannot be collected in a hazard zone and any piece that is left on a hazard space at the end of the turn will be destroyed and removed from play. There is no way to get it back.";

            new ClassMessageBox(new Rectangle(50, 50, 630, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial6, Tutorial4);
        }

        /// <summary>
        /// Step 6 on seat rotation, going on to Tutorial7 or back to Tutorial5.
        /// </summary>
        void Tutorial6()
        {
            string message;
            message = "6/8: Turn rotation..." +
            "\n\nThe player that begins each turn rotates in order to provide fairer play. The first turn is selected randomly. For each turn after that, the player who went second will go first, and the one who went first will go last. Play continues to rotate in this manner until the game is over. Any player who has lost all tokens is obviously skipped.";

            new ClassMessageBox(new Rectangle(50, 50, 610, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial7, Tutorial5);
        }

        /// <summary>
        /// Step 7 on ending the game, going on to Tutorial8 or back to Tutorial6.
        /// </summary>
        void Tutorial7()
        {
            string message;
            message = "7/8: Ending the game..." +
            "\n\nThe game ends when either the last element is removed from the board or all players have lost all of their tokens. (In trial mode, the game is limited to eight turns.) At the end of the game, the scores will be tallied and displayed in place order.";

            new ClassMessageBox(new Rectangle(50, 50, 652, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, Tutorial8, Tutorial6);
        }

        /// <summary>
        /// Last step: its forward callback is null, and Tutorial7 is the way back.
        /// </summary>
        void Tutorial8()
        {
            string message;
            message = "8/8: Scoring..." +
            "\n\nCollecting a set that contains one of each element is worth more points than collecting four of the same element. You will receive 6 points for each set and 1 point for each element not contained in a set." +
            "\n\nThe player with the most points wins!" +
            "\n\nEnjoy!";

            new ClassMessageBox(new Rectangle(50, 50, 610, 420), message,
                Color.Black, Color.LightBlue, ClassMessageBox.MB_OKCANCEL, this, null, Tutorial7);
        }
        #endregion
    }
}
