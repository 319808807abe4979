/*
 * Drives whole games of Element through the pad and checks what the player sees and what the game
 * records. Each test starts the program with Driver.RunElement, goes to the menu and presses
 * buttons. The helpers read the active ClassMessageBox's text and GameScreen's private fields
 * (State, CurrentPlayer, currentToken, TurnsTaken) through Driver. StartTrialGame gets from the
 * menu past the trial notice to a GameScreen. Play then answers boxes and acts only on an active
 * human turn, collecting box texts until a chosen one appears, and the tests assert on those
 * texts, on token positions and scores, and on the screen that follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Stubs;
using Xunit;

namespace Element.Tests
{
    // Playing Element from the program's start, driven by the stand-in pad.
    public class PlayTests
    {
        /// <summary>
        /// Joins the box's private Message lines with spaces, so a multi-line message can be
        /// checked with StartsWith and Contains as one string; RulesTests reads its boxes through
        /// this as well.
        /// </summary>
        internal static string Text(ClassMessageBox box)
        {
            return string.Join(" ", Driver.Field<List<string>>(box, "Message"));
        }

        /// <summary>The text of the active message box, or null.</summary>
        static string BoxText(Driver d)
        {
            // Null means the active screen is not a ClassMessageBox, which callers poll for.
            return d.On(() => d.Active<ClassMessageBox>() is ClassMessageBox box ? Text(box) : null);
        }

        /// <summary>
        /// Polls until some box is active, then reads its text a second time, so the result is
        /// whichever box is active at that later read.
        /// </summary>
        static string WaitForBox(Driver d, string what)
        {
            d.WaitFor(() => BoxText(d) != null, what, 60);
            return BoxText(d);
        }

        /// <summary>From the menu, "Play Element" in trial mode: the notice, then A starts the game.</summary>
        static GameScreen StartTrialGame(Driver d, bool tutorial)
        {
            d.ToMenu();
            // The entry below Play toggles the tutorial setting, so when it differs from the
            // wanted value the cursor goes down, toggles with A and comes back up to Play.
            if (GameGlobals.Tutorial != tutorial)
            {
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.Press(Buttons.DPadUp);
            }
            d.Press(Buttons.A);
            // Trial mode is on for these tests (only BoughtGameOpensTheJoinScreen turns it off),
            // and in trial mode this notice stands between the menu and the game.
            Assert.StartsWith("You are currently playing the game in trial mode.", WaitForBox(d, "the trial notice"));
            d.Press(Buttons.A);
            d.WaitFor(() => Driver.Find<GameScreen>().Any(), "the game");
            return d.On(() => Driver.Find<GameScreen>().First());
        }

        /// <summary>
        /// Plays the controlling player's part: places its tokens with A (moving on when the square is
        /// taken) and ends each turn with B and then OK; every other message box is answered with A.
        /// Stops at the first box whose text starts with stopAt, and hands back every box's text.
        /// </summary>
        static List<string> Play(Driver d, GameScreen game, string stopAt, bool stopAtTurn = false)
        {
            var seen = new List<string>();
            while (true)
            {
                string box = BoxText(d);
                if (box != null)
                {
                    // The same box is read on many polls, so only a text that differs from the
                    // last one is recorded; two different boxes with identical text in a row
                    // therefore appear once.
                    if (seen.Count == 0 || seen[seen.Count - 1] != box)
                        seen.Add(box);
                    // The stopping box is returned unanswered, so the test can check it and decide
                    // what to press.
                    if (box.StartsWith(stopAt))
                        return seen;
                    d.Press(Buttons.A);
                    continue;
                }
                // All three values are read in one d.On call so they describe the same moment of
                // the game.
                var (state, current, active) = d.On(() => (Driver.Field<int>(game, "State"), Driver.Field<int>(game, "CurrentPlayer"), game.IsActive));
                // Computer turns, or another screen over the game, need no input; the loop just
                // waits.
                if (!active || GameGlobals.Players[current].Type != GamePlayer.PLAYER_HUMAN)
                {
                    System.Threading.Thread.Sleep(30);
                    continue;
                }
                // The four placing states, Earth through Air, form one range of constants. After
                // placing, a turn state either returns (stopAtTurn) or is ended with B, and the
                // box that B opens is answered with A on a later pass; any other state is waited
                // out.
                if (state >= GameScreen.STATE_PLACEEARTH && state <= GameScreen.STATE_PLACEAIR)
                {
                    Vector2 before = d.On(() => GameGlobals.Players[current].SelectPos);
                    d.Press(Buttons.A);
                    // State and player unchanged after A means the square was taken and nothing
                    // was placed.
                    if (d.On(() => Driver.Field<int>(game, "State") == state && Driver.Field<int>(game, "CurrentPlayer") == current))
                    {
                        // A on a taken square does nothing; move on, the cursor skipping the hazard centres
                        d.Press(Buttons.DPadRight);
                        Vector2 after = d.On(() => GameGlobals.Players[current].SelectPos);
                        // The cursor must have moved, and only along its row, or the next A would
                        // hit the same taken square.
                        Assert.NotEqual(before, after);
                        Assert.Equal(before.Y, after.Y);
                    }
                }
                else if (state == GameScreen.STATE_PLAYERTURN && stopAtTurn)
                    return seen;
                else if (state == GameScreen.STATE_PLAYERTURN)
                    d.Press(Buttons.B);
                else
                    System.Threading.Thread.Sleep(30);
            }
        }

        [Fact]
        public void TrialGameEndsAfterEightTurnsWithTheScores()
        {
            Driver.RunElement(d =>
            {
                GameScreen game = StartTrialGame(d, false);
                // Ending every human turn with B leaves moves unused, which is what produces the
                // "moves remaining" box checked next.
                List<string> seen = Play(d, game, "Game Over");
                Assert.True(seen.Any(s => s.StartsWith("You still have moves remaining.")), string.Join("\n", seen));
                // The eight-turn box is the one just before Game Over, the last entry of seen.
                Assert.StartsWith("Believe it or not, that was eight turns.", seen[seen.Count - 2]);
                Assert.Equal(8, d.On(() => Driver.Field<int>(game, "TurnsTaken")));
                for (int i = 0; i < 4; i++)
                {
                    // Destroyed tokens have X set to -1; every other token must still lie on the
                    // 10 by 10 board.
                    Assert.All(GameGlobals.Players[i].PlayerPos.Where(p => p.X != -1), p =>
                        Assert.True(p.X >= 0 && p.X <= 9 && p.Y >= 0 && p.Y <= 9));
                    // The Game Over box lists each player as "Name: Score Points", checked against
                    // the values the players hold.
                    Assert.Contains(GameGlobals.Players[i].Name + ": " + GameGlobals.Players[i].Score + " Points", seen.Last());
                }
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<MainMenu>() != null, "the menu");
            });
        }

        [Fact]
        public void ThePadPicksTakesMovesAndPutsBackAToken()
        {
            Driver.RunElement(d =>
            {
                GameScreen game = StartTrialGame(d, false);
                // Stops at the first active human turn, leaving the token moves to this test.
                Play(d, game, "Game Over", true);
                GamePlayer me = GameGlobals.Players[(int)GameGlobals.ControllingPlayer];
                int State() => d.On(() => Driver.Field<int>(game, "State"));
                int Token() => d.On(() => Driver.Field<int>(game, "currentToken"));
                // A token counts as picked when the selection cursor sits on the current token's
                // square.
                d.WaitFor(() => me.SelectPos == me.PlayerPos[Driver.Field<int>(game, "currentToken")], "a token picked");
                int first = Token();
                // DPadRight during the turn picks another token, and the cursor follows it.
                d.Press(Buttons.DPadRight);
                Assert.NotEqual(first, Token());
                Assert.Equal(me.PlayerPos[Token()], me.SelectPos);

                // A picks up the current token and enters the move state; each direction is then
                // tried until one costs a move, since Moves drops below its full 4 only when a
                // slide succeeds. Example: if right is blocked Moves stays 4 and left is tried
                // next. Returns the square the token started on.
                Vector2 Take()
                {
                    Vector2 start = d.On(() => me.PlayerPos[Driver.Field<int>(game, "currentToken")]);
                    d.Press(Buttons.A);
                    Assert.Equal(GameScreen.STATE_PLAYERMOVE, State());
                    foreach (Buttons b in new[] { Buttons.DPadRight, Buttons.DPadLeft, Buttons.DPadDown, Buttons.DPadUp })
                    {
                        d.Press(b);
                        if (me.Moves < 4)
                            break;
                    }
                    Assert.NotEqual(start, d.On(() => me.PlayerPos[Driver.Field<int>(game, "currentToken")]));
                    return start;
                }
                Vector2 from = Take();
                d.Press(Buttons.B);                          // puts it back
                Assert.Equal(GameScreen.STATE_PLAYERTURN, State());
                // Putting a token back refunds its moves and returns it to its starting square.
                Assert.Equal(4, me.Moves);
                Assert.Equal(from, me.PlayerPos[Token()]);

                Take();
                Vector2 to = me.PlayerPos[Token()];
                d.Press(Buttons.A);                          // completes the move
                Assert.Equal(GameScreen.STATE_PLAYERTURN, State());
                // After A the moves spent stay spent, and the cursor rests on the token's new
                // square.
                Assert.Equal(to, me.SelectPos);
                Assert.InRange(me.Moves, 0, 3);
            });
        }

        [Fact]
        public void TutorialExplainsThePlacingAndTheTurn()
        {
            Driver.RunElement(d =>
            {
                GameScreen game = StartTrialGame(d, true);
                // Placing comes before the tutorial starts; its first four boxes announce the
                // zones in order Earth, Water, Fire, Air.
                List<string> seen = Play(d, game, "Welcome to the tutorial");
                Assert.Equal(new[] { "Earth", "Water", "Fire", "Air" }.Select(z => "Each player will take a turn placing a token in " + z + "."),
                    seen.Take(4));
                // A goes forward a page and B goes back; pages after the first start with their
                // number out of 8.
                d.Press(Buttons.A);
                d.WaitFor(() => BoxText(d)?.StartsWith("2/8") == true, "page 2");
                d.Press(Buttons.B);
                d.WaitFor(() => BoxText(d)?.StartsWith("Welcome") == true, "page 1 again");
                for (int page = 2; page <= 8; page++)
                {
                    d.Press(Buttons.A);
                    d.WaitFor(() => BoxText(d)?.StartsWith(page + "/8") == true, "page " + page);
                }
                // A on page 8 closes the tutorial and returns to the game.
                d.Press(Buttons.A);
                d.WaitFor(() => BoxText(d) == null && game.IsActive, "the game after the last page");

                // B on the first page leaves too
                d.On(() => Driver.Call(game, "Tutorial1"));
                d.WaitFor(() => BoxText(d) != null, "page 1");
                d.Press(Buttons.B);
                d.WaitFor(() => BoxText(d) == null && game.IsActive, "the game after B on page 1");
            });
        }

        [Fact]
        public void BackOrStartOffersToEndTheGame()
        {
            Driver.RunElement(d =>
            {
                // Back and Start both open the same question; B declines it and A ends the game
                // with Game Over, whose A returns to the menu.
                GameScreen game = StartTrialGame(d, false);
                d.Press(Buttons.Back);
                Assert.Equal("Would you like to end this game?", WaitForBox(d, "the question"));
                d.Press(Buttons.B);
                d.WaitFor(() => BoxText(d) == null && game.IsActive, "the game to go on");
                d.Press(Buttons.Start);
                WaitForBox(d, "the question");
                d.Press(Buttons.A);
                d.WaitFor(() => BoxText(d)?.StartsWith("Game Over") == true, "Game Over");
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<MainMenu>() != null, "the menu");
            });
        }

        [Fact]
        public void BoughtGameOpensTheJoinScreen()
        {
            // Trial mode is switched off only for this test and restored in the finally, because
            // the other tests start games through the trial notice.
            Guide.SimulateTrialMode = false;
            try
            {
                Driver.RunElement(d =>
                {
                    MainMenu menu = d.ToMenu();
                    Assert.False(GameGlobals.Tutorial);
                    d.Press(Buttons.A);
                    d.WaitFor(() => d.Active<JoinScreen>() != null, "the join screen");
                    // Start held with nobody joined plays the No sound and stays on the join
                    // screen.
                    VirtualPad.Set(Buttons.Start, true);
                    d.WaitFor(() => SoundManager.IsPlaying("No"), "the No sound");
                    VirtualPad.Set(Buttons.Start, false);
                    Assert.NotNull(d.Active<JoinScreen>());
                    // A joins the pad's player as human "Player 1", and B turns that slot back to
                    // a computer player.
                    d.Press(Buttons.A);
                    Assert.Equal(GamePlayer.PLAYER_HUMAN, GameGlobals.Players[0].Type);
                    Assert.Equal("Player 1", GameGlobals.Players[0].Name);
                    d.Press(Buttons.B);
                    Assert.Equal(GamePlayer.PLAYER_AI, GameGlobals.Players[0].Type);
                    d.Press(Buttons.Back);
                    // Back returns to the very menu instance the test started from.
                    d.WaitFor(() => d.Active<MainMenu>() == menu, "the menu");

                    d.Press(Buttons.A);
                    d.WaitFor(() => d.Active<JoinScreen>() != null, "the join screen");
                    d.Press(Buttons.A);
                    d.Press(Buttons.Start);
                    d.WaitFor(() => d.Active<GameScreen>() != null, "the game");
                    // With only the pad's player joined, Start begins a game with player 1 human
                    // and the other three computer players.
                    Assert.Equal(new[] { GamePlayer.PLAYER_HUMAN, GamePlayer.PLAYER_AI, GamePlayer.PLAYER_AI, GamePlayer.PLAYER_AI },
                        GameGlobals.Players.Select(p => p.Type));
                });
            }
            finally
            {
                Guide.SimulateTrialMode = true;
            }
        }
    }
}
