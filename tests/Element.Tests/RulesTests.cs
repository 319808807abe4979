/*
 * Checks the rules GameScreen and GamePlayer keep by calling their private methods directly inside
 * a running Element, without pad input. NewGame rebuilds the global players and a fresh
 * GameScreen. The tests then set private fields such as GameTiles, PickupTokens, State,
 * CurrentPlayer and TurnsTaken by reflection, call EndTurn, PrepareTurn, EndPlayerTurn, Place, the
 * cursor and piece moves or AIMovePiece, and read back fields, players and the newest
 * ClassMessageBox. Each test body runs in one d.On call, and because players are global each
 * scenario calls NewGame before changing them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Xunit;

namespace Element.Tests
{
    // The rules GameScreen and GamePlayer rest on, inside the program's own game (its content and managers).
    public class RulesTests
    {
        /// <summary>
        /// SetupPlayers comes first, so the screen starts from freshly set players and not from the
        /// previous scenario's.
        /// </summary>
        static GameScreen NewGame()
        {
            GameGlobals.SetupPlayers();
            GameScreen g = new GameScreen();
            g.Initialize();
            return g;
        }

        static T Get<T>(GameScreen g, string name) { return Driver.Field<T>(g, name); }

        static void Set(GameScreen g, string name, object value)
        {
            // Only private instance fields are found; a wrong name makes GetField return null, and
            // SetValue then throws.
            typeof(GameScreen).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(g, value);
        }

        static object Call(GameScreen g, string name, params object[] args) { return Driver.Call(g, name, args); }

        static string LastBox()
        {
            // The last box found is taken as the newest one.
            return PlayTests.Text(Driver.Find<ClassMessageBox>().Last());
        }

        [Fact]
        public void EndOfTurnDestroysTokensOnHazardsAndCollectsElements()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                GameGlobals.Tutorial = true;
                // Both boards are indexed [x, y] over 10 by 10 squares; an odd tile value is an
                // element square in its hazard form.
                int[,] tiles = Get<int[,]>(g, "GameTiles"), pickups = Get<int[,]>(g, "PickupTokens");
                tiles[0, 0] = 1;                                       // Earth in its hazard form
                GameGlobals.Players[0].PlayerPos[0] = new Vector2(0, 0);
                GameGlobals.Players[1].PlayerPos[0] = new Vector2(5, 0);
                GameGlobals.Players[2].PlayerPos[0] = new Vector2(0, 5);
                GameGlobals.Players[3].PlayerPos[0] = new Vector2(9, 9);
                // EndTurn returns false while the game goes on and true once it ends, as checked
                // further down.
                Assert.False((bool)Call(g, "EndTurn"));

                // The token on the hazard is destroyed (X becomes -1) and collects nothing, so its
                // Earth stays in PickupTokens.
                Assert.Equal(-1, GameGlobals.Players[0].PlayerPos[0].X);
                Assert.Equal(0, GameGlobals.Players[0].CountCollects());
                Assert.Equal((int)GameTile.EarthElement, pickups[0, 0]);
                // Each of the other three tokens collects the element of its square, which is then
                // cleared to 0.
                Assert.Equal(new[] { 1, 1, 1 }, new[] { GameGlobals.Players[1].Water, GameGlobals.Players[2].Fire, GameGlobals.Players[3].Air });
                Assert.Equal(new[] { 0, 0, 0 }, new[] { pickups[5, 0], pickups[0, 5], pickups[9, 9] });
                Assert.StartsWith("Some players just left tokens on a hazard space", LastBox());
                // A turn with a collection resets the count of turns without one.
                Assert.Equal(0, Get<int>(g, "TurnsNoElement"));

                // the hazard message comes only the first time; a turn without a collection counts
                int boxes = Driver.Find<ClassMessageBox>().Count();
                tiles[2, 0] = 1;
                GameGlobals.Players[1].PlayerPos[1] = new Vector2(2, 0);
                Call(g, "EndTurn");
                Assert.Equal(boxes, Driver.Find<ClassMessageBox>().Count());
                Assert.Equal(1, Get<int>(g, "TurnsNoElement"));

                // the trial ends after eight turns
                Set(g, "TurnsTaken", 7);
                // From 7 taken turns this EndTurn makes the eighth, which ends the trial game.
                Assert.True((bool)Call(g, "EndTurn"));
                Assert.StartsWith("Believe it or not, that was eight turns.", LastBox());
            }));
        }

        [Fact]
        public void EachTurnFourHazardAreasStrikeAnew()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                // 15 Earth gives player 2 six moves a turn rather than four, as the last assertion
                // shows.
                GameGlobals.Players[1].Earth = 15;
                for (int turn = 0; turn < 3; turn++)
                {
                    Set(g, "CurrentPlayer", turn);
                    Call(g, "PrepareTurn");
                    int[,] tiles = Get<int[,]>(g, "GameTiles");
                    var holes = new List<Point>();
                    // Collects every hole tile, the range BlueHole through RedHole; each
                    // PrepareTurn must leave exactly four.
                    for (int x = 0; x < 10; x++)
                        for (int y = 0; y < 10; y++)
                            if (tiles[x, y] >= (int)GameTile.BlueHole && tiles[x, y] <= (int)GameTile.RedHole)
                                holes.Add(new Point(x, y));
                    Assert.Equal(4, holes.Count);
                    for (int x = 0; x < 10; x++)
                        for (int y = 0; y < 10; y++)
                        {
                            // A square is in an area when it is one of the eight neighbours of a
                            // hole; element tiles (below EmptyElement) must be in hazard form
                            // (odd) exactly there.
                            bool inArea = holes.Any(h => h != new Point(x, y) && System.Math.Abs(h.X - x) <= 1 && System.Math.Abs(h.Y - y) <= 1);
                            if (tiles[x, y] < (int)GameTile.EmptyElement)
                                Assert.Equal(inArea, tiles[x, y] % 2 == 1);
                        }
                    // The player PrepareTurn ran for becomes the turn's first player.
                    Assert.Equal(turn, Get<int>(g, "TurnFirstPlayer"));
                }
                Assert.Equal(new[] { 4, 6, 4, 4 }, GameGlobals.Players.Select(p => p.Moves));
            }));
        }

        [Fact]
        public void TheFirstPlayerGoesLastNextTurnAndPlayersWithoutTokensAreSkipped()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                GameGlobals.Players[0].PlayerPos[0] = new Vector2(0, 0);
                GameGlobals.Players[1].PlayerPos[0] = new Vector2(2, 0);
                // Player 3 (index 2) has no token. Trace: 0 ends giving 1, 1 gives 3, 3 closes the
                // turn and the next one starts with 1 while 0 goes last, then 1 gives 3 again.
                GameGlobals.Players[3].PlayerPos[0] = new Vector2(4, 0);
                Set(g, "State", GameScreen.STATE_PLAYERTURN);
                Set(g, "CurrentPlayer", 0);
                Set(g, "TurnFirstPlayer", 0);
                var order = new List<int>();
                for (int i = 0; i < 4; i++)
                {
                    Call(g, "EndPlayerTurn");
                    order.Add(Get<int>(g, "CurrentPlayer"));
                }
                Assert.Equal(new[] { 1, 3, 1, 3 }, order);
                Assert.Equal(1, Get<int>(g, "TurnFirstPlayer"));
                Assert.True(GameGlobals.Players[3].MyTurn);
                Assert.False(GameGlobals.Players[1].MyTurn);
            }));
        }

        [Fact]
        public void TheGameEndsWithoutElementsWithoutTokensOrAfterTwentyTurnsWithoutACollection()
        {
            Driver.RunElement(d => d.On(() =>
            {
                // no elements left
                GameScreen g = NewGame();
                // With every pickup cleared no element is left, so ending a turn ends the game.
                System.Array.Clear(Get<int[,]>(g, "PickupTokens"));
                GameGlobals.Players[0].PlayerPos[0] = new Vector2(0, 0);
                Set(g, "CurrentPlayer", 0);
                Set(g, "TurnFirstPlayer", 0);
                Call(g, "EndPlayerTurn");
                Assert.Equal(GameScreen.STATE_ENDGAME, Get<int>(g, "State"));
                Assert.StartsWith("Game Over", LastBox());

                // nobody has tokens
                g = NewGame();
                // No tokens are placed in this game; player 4 (index 3) opened the turn, so player
                // 3 ending closes it, and with no tokens anywhere the game ends.
                Set(g, "CurrentPlayer", 2);
                Set(g, "TurnFirstPlayer", 3);
                Call(g, "EndPlayerTurn");
                Assert.Equal(GameScreen.STATE_ENDGAME, Get<int>(g, "State"));

                // twenty turns without a collection
                g = NewGame();
                Get<int[,]>(g, "PickupTokens")[0, 0] = 0;                   // its element collected before
                GameGlobals.Players[0].PlayerPos[0] = new Vector2(0, 0);
                // Player 1 is both first and the only one with a token, so each EndPlayerTurn
                // closes a turn: 18 becomes 19 and play goes on, then 20 ends the game.
                Set(g, "TurnsNoElement", 18);
                Set(g, "CurrentPlayer", 0);
                Set(g, "TurnFirstPlayer", 0);
                Call(g, "EndPlayerTurn");
                Assert.Equal(GameScreen.STATE_PLAYERTURN, Get<int>(g, "State"));
                // EndPlayerTurn moved both values, so they are set again to close a second turn
                // the same way.
                Set(g, "CurrentPlayer", 0);
                Set(g, "TurnFirstPlayer", 0);
                Call(g, "EndPlayerTurn");
                Assert.Equal(GameScreen.STATE_ENDGAME, Get<int>(g, "State"));
            }));
        }

        [Fact]
        public void ScoreCountsSetsAndGameOverListsTheHighestFirst()
        {
            var player = new GamePlayer(PlayerIndex.One) { Earth = 3, Water = 1, Fire = 2, Air = 1 };
            // Earth 3, Water 1, Fire 2, Air 1 scores 9, while one of each element scores 6 below,
            // so a full set counts more than its four elements alone.
            Assert.Equal(6 + 3, player.Score);
            Assert.Equal(3, new GamePlayer(PlayerIndex.Two) { Earth = 3 }.Score);

            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                GameGlobals.Players[1].Earth = 2;
                GameGlobals.Players[2].Earth = GameGlobals.Players[2].Water = GameGlobals.Players[2].Fire = GameGlobals.Players[2].Air = 1;
                GameGlobals.Players[3].Water = 5;
                Call(g, "DoEndGame");
                // Players are listed from the highest score down; splitting and rejoining drops
                // the extra spaces inside the box text.
                Assert.Equal("Game Over Player 3: 6 Points Player 4: 5 Points Player 2: 2 Points Player 1: 0 Points",
                    string.Join(" ", LastBox().Split(' ', System.StringSplitOptions.RemoveEmptyEntries)));
            }));
        }

        [Fact]
        public void PlacingKeepsTheCursorInTheZoneAndTakesOnlyFreeSquares()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                // SetupGame starts placing in the Earth zone with the first player to place.
                Call(g, "SetupGame");
                Assert.Equal(GameScreen.STATE_PLACEEARTH, Get<int>(g, "State"));
                GamePlayer current = GameGlobals.Players[Get<int>(g, "CurrentPlayer")];
                // Places the cursor, calls the given move with true and returns where the cursor
                // ended.
                Vector2 Cursor(string move, float x, float y)
                {
                    current.SelectPos = new Vector2(x, y);
                    Call(g, move, true);
                    return current.SelectPos;
                }
                // From (0,1) right skips the hazard centre at (1,1), and left wraps to x 4 within
                // the Earth zone; the vertical moves do the same along y.
                Assert.Equal(new Vector2(2, 1), Cursor("MoveRight", 0, 1));   // over the hazard centre
                Assert.Equal(new Vector2(4, 1), Cursor("MoveLeft", 0, 1));    // round within Earth
                Assert.Equal(new Vector2(1, 2), Cursor("MoveDown", 1, 0));
                Assert.Equal(new Vector2(1, 4), Cursor("MoveUp", 1, 0));

                int first = Get<int>(g, "CurrentPlayer");
                // The next player's token on (2,2) makes that square taken, so Place leaves the
                // turn with the same player.
                GameGlobals.Players[(first + 1) % 4].PlayerPos[0] = new Vector2(2, 2);
                current.SelectPos = new Vector2(2, 2);
                Call(g, "Place");
                Assert.Equal(first, Get<int>(g, "CurrentPlayer"));
                current.SelectPos = new Vector2(3, 2);
                Call(g, "Place");
                // A free square takes the first token, and placing passes to the next player in
                // order.
                Assert.Equal(new Vector2(3, 2), current.PlayerPos[0]);
                Assert.Equal((first + 1) % 4, Get<int>(g, "CurrentPlayer"));
            }));
        }

        [Fact]
        public void TokensSlideOverTokensWithinTheMovesLeftAndStayOnTheBoard()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                GamePlayer p = GameGlobals.Players[0];
                Set(g, "CurrentPlayer", 0);
                Set(g, "currentToken", 0);
                int Move(string move, float x, float y, int moves)
                {
                    p.PlayerPos[0] = new Vector2(x, y);
                    p.Moves = moves;
                    return (int)Call(g, move);
                }
                GameGlobals.Players[1].PlayerPos[0] = new Vector2(1, 0);
                // A token slides over the blocking token at (1,0) to (2,0), and the move returns
                // the 2 moves it costs.
                Assert.Equal(2, Move("PieceRight", 0, 0, 4));
                Assert.Equal(new Vector2(2, 0), p.PlayerPos[0]);
                // With only 1 move left the 2-square slide is refused, returns 0 and leaves the
                // token where it was.
                Assert.Equal(0, Move("PieceRight", 0, 0, 1));            // not past the moves left
                Assert.Equal(new Vector2(0, 0), p.PlayerPos[0]);
                Assert.Equal(0, Move("PieceRight", 0, 1, 4));            // never onto a hazard centre
                Assert.Equal(0, Move("PieceRight", 9, 5, 4));            // nor off the board
                Assert.Equal(0, Move("PieceLeft", 0, 5, 4));
                GameGlobals.Players[1].PlayerPos[0] = new Vector2(0, 9);
                // With a token on (0,9), down from (0,8) would slide off the board and is refused,
                // while up costs 1.
                Assert.Equal(0, Move("PieceDown", 0, 8, 4));             // sliding off the board
                Assert.Equal(1, Move("PieceUp", 0, 8, 4));
            }));
        }

        [Fact]
        public void ComputerPlayersMoveTokensOffHazardsFirst()
        {
            Driver.RunElement(d => d.On(() =>
            {
                GameScreen g = NewGame();
                int[,] tiles = Get<int[,]>(g, "GameTiles");
                // Every square around (1,1) except the centre gets the odd value 1, the hazard
                // form, so token 0 at (0,0) starts on a hazard and token 1 at (7,7) does not.
                for (int x = 0; x < 3; x++)
                    for (int y = 0; y < 3; y++)
                        if (x != 1 || y != 1)
                            tiles[x, y] = 1;
                GamePlayer p = GameGlobals.Players[2];
                p.PlayerPos[0] = new Vector2(0, 0);
                p.PlayerPos[1] = new Vector2(7, 7);
                p.Moves = 4;
                Set(g, "CurrentPlayer", 2);
                Call(g, "AIMovePiece");
                // The token must end on an even, non-hazard tile, having spent between 1 and 4 of
                // its moves.
                Assert.Equal(0, tiles[(int)p.PlayerPos[0].X, (int)p.PlayerPos[0].Y] % 2);
                Assert.True(p.Moves >= 0 && p.Moves < 4);

                // two tokens whose nearest safe square is the same one don't both land on it
                g = NewGame();
                tiles = Get<int[,]>(g, "GameTiles");
                // With these hazards and only 2 moves, tokens at (0,0) and (2,0) must not both
                // move onto one square.
                foreach (Point h in new[] { new Point(0, 0), new Point(0, 1), new Point(0, 2), new Point(2, 0), new Point(2, 1), new Point(2, 2), new Point(3, 0), new Point(4, 0) })
                    tiles[h.X, h.Y] = 1;
                p = GameGlobals.Players[2];
                p.PlayerPos[0] = new Vector2(0, 0);
                p.PlayerPos[1] = new Vector2(2, 0);
                p.Moves = 2;
                Set(g, "CurrentPlayer", 2);
                Call(g, "AIMovePiece");
                Assert.NotEqual(p.PlayerPos[0], p.PlayerPos[1]);
            }));
        }
    }
}
