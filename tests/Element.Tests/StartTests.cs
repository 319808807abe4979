/*
 * Drives the running game through Driver, which presses pad buttons, waits for screens and reads
 * game state, to check each screen from start-up to the main menu: the logo, Press Start, the
 * Adjust screen, the menu, the credits, song notices and the debug overlay. GameGlobals is static
 * and shared across the tests, so tests that change its values set them first, and
 * ReadAdjustTellsAnOlderSaveApart puts Updated back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EasyStorage;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Stubs;
using Xunit;

namespace Element.Tests
{
    // Element's screens from the program's start, driven by the stand-in pad.
    public class StartTests
    {
        /// <summary>
        /// Reads the menu's "Items" list through Driver.Field and returns each item's Text in list
        /// order, so whole menus and toggled labels can be compared as arrays.
        /// </summary>
        static string[] Texts(Menu menu)
        {
            return Driver.Field<List<MenuItem>>(menu, "Items").Select(i => i.Text).ToArray();
        }

        [Fact]
        public void LogoGivesWayToPressStart()
        {
            Driver.RunElement(d =>
            {
                Assert.NotNull(d.Active<LogoScreen>());
                d.WaitFor(() => d.Active<StartScreen>() != null, "Press Start");
                Assert.Null(d.Active<LogoScreen>());
                // The bounds are a tenth of a second under the full fade times, so the checks
                // allow for frame timing but still catch a screen that is skipped or cut short.
                Assert.True(d.Now >= TimeSpan.FromSeconds(4.9), "the logo fades evenly over its 5 s: " + d.Now);

                // Press Start fades evenly over its 3 s too
                TimeSpan pressed = d.Now;
                d.Press(Buttons.Start);
                d.WaitFor(() => d.Active<StartScreen>() == null, "the menu");
                Assert.True(d.Now - pressed >= TimeSpan.FromSeconds(2.9), "Press Start faded in " + (d.Now - pressed));
            });
        }

        [Fact]
        public void StartMakesThePadTheControllingPlayerAndOpensTheMenu()
        {
            Driver.RunElement(d =>
            {
                // Sets the player to Four before Start is pressed, so finding One afterwards shows
                // that the Start press itself reassigned the controlling player.
                d.On(() => GameGlobals.ControllingPlayer = PlayerIndex.Four);
                MainMenu menu = d.ToMenu();
                Assert.Equal(PlayerIndex.One, GameGlobals.ControllingPlayer);
                Assert.Equal(PlayerIndex.One, ScreenManager.inputManager.CurrentPlayer);
                Assert.Equal("Element", menu.Title);
                Assert.Equal(new[] { "Play Element", "Tutorial: On", "Adjust Screen", "Credits", "Exit" }, Texts(menu));
                Assert.Equal("Player", Player.Name);
            });
        }

        [Fact]
        public void AdjustScreenComesFirstOnceAndItsBorderIsKept()
        {
            Driver.RunElement(d =>
            {
                // Removes any saved "Adjust" file first; without it a previous run's save would
                // skip the Adjust screen this test expects on a first start.
                var storage = new IsolatedStorageSaveDevice();
                if (storage.FileExists(GameData.IsolatedContainerName, "Adjust"))
                    storage.Delete(GameData.IsolatedContainerName, "Adjust");
                d.WaitFor(() => d.Active<StartScreen>() != null, "Press Start");
                d.On(() => GameGlobals.Adjust = 0);
                d.Press(Buttons.Start);
                d.WaitFor(() => d.Active<AdjustScreen>() != null, "the Adjust screen on a first start");
                // Holding the left shoulder for 600 while Adjust is 0 must leave it at 0, so the
                // border cannot go below zero; the right shoulder held for 1000 must then raise
                // it, but only within 1 to 200.
                VirtualPad.Press(600, Buttons.LeftShoulder);
                Assert.Equal(0, GameGlobals.Adjust);
                VirtualPad.Press(1000, Buttons.RightShoulder);
                int grown = d.On(() => GameGlobals.Adjust);
                Assert.InRange(grown, 1, 200);
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<MainMenu>() != null, "the menu");
                Assert.True(new IsolatedStorageSaveDevice().FileExists(GameData.IsolatedContainerName, "Adjust"));

                // the next start reads it back and goes straight to the menu
                d.On(() => GameGlobals.Adjust = 0);
                // B on the main menu goes back to Press Start, and the later Start reads the saved
                // file instead of showing the Adjust screen.
                d.Press(Buttons.B);
                d.WaitFor(() => d.Active<StartScreen>() != null, "Press Start");
                d.Press(Buttons.Start);
                d.WaitFor(() => d.Active<MainMenu>() != null, "the menu");
                Assert.Equal(grown, GameGlobals.Adjust);

                // "Adjust Screen" in the menu opens it too
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<AdjustScreen>() != null, "the Adjust screen");
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<MainMenu>() != null, "the menu");
            });
        }

        [Fact]
        public void ReadAdjustTellsAnOlderSaveApart()
        {
            GameGlobals.Updated = false;
            // The third line becomes Adjust (17 here), and a second line of 2 leaves Updated
            // false; in the next call a second line of 1 sets Updated true while 9 becomes Adjust.
            GameGlobals.ReadAdjust(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("1\n2\n17\n"))));
            Assert.Equal(17, GameGlobals.Adjust);
            Assert.False(GameGlobals.Updated);
            GameGlobals.ReadAdjust(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes("1\n1\n9\n"))));
            Assert.Equal(9, GameGlobals.Adjust);
            Assert.True(GameGlobals.Updated);
            // Restores the static flag so later tests start with Updated false.
            GameGlobals.Updated = false;
        }

        [Fact]
        public void MenuMovesTogglesShowsCreditsAndGoesBack()
        {
            Driver.RunElement(d =>
            {
                MainMenu menu = d.ToMenu();
                Assert.Equal("Play", menu.SelectedItem.Name);
                // Up from the first item wraps to the last one, "Exit"; two presses down then wrap
                // through "Play" to "Tutorial".
                d.Press(Buttons.DPadUp);
                Assert.Equal("Exit", d.On(() => menu.SelectedItem.Name));
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.DPadDown);
                Assert.Equal("Tutorial", d.On(() => menu.SelectedItem.Name));

                Assert.True(GameGlobals.Tutorial);
                d.Press(Buttons.A);
                Assert.Equal("Tutorial: Off", Texts(menu)[1]);
                Assert.False(GameGlobals.Tutorial);

                // From Tutorial, the second item, two presses down land on Credits, which opens a
                // ClassMessageBox.
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<ClassMessageBox>() != null, "the credits");
                d.Press(Buttons.A);
                d.WaitFor(() => d.Active<MainMenu>() == menu, "the menu again");

                d.Press(Buttons.B);
                d.WaitFor(() => d.Active<StartScreen>() != null, "Press Start");
                d.Press(Buttons.Start);
                // Checks that the menu is a different instance from the first, which shows that
                // going back through Press Start builds a new menu.
                d.WaitFor(() => d.Active<MainMenu>() != null && d.Active<MainMenu>() != menu, "a new menu");
            });
        }

        [Fact]
        public void SongsPlayOneAfterAnotherEachAnnounced()
        {
            Driver.RunElement(d =>
            {
                // Reads MusicManager's static notifyVisible flag, which shows whether the song
                // notice is on screen.
                bool Visible() => Driver.Field<bool>(typeof(MusicManager), "notifyVisible");
                d.WaitFor(() => MediaPlayer.State == MediaState.Playing && Visible(), "a song and its notice");
                string title = d.On(() => Driver.Field<string>(Driver.Field<object>(typeof(MusicManager), "playingSong"), "Title"));
                Assert.Contains(title, new[] { "Angevin", "Comfortable Mystery 3", "Comfortable Mystery",
                    "Evening Fall - Harp", "Impromptu in Quarter", "Mirage", "Water Prelude" });
                // The notice must hide and then show again for the next song, which proves songs
                // follow one another and each one is announced.
                d.WaitFor(() => !Visible(), "the notice to go after NotifyTime", 5);
                d.WaitFor(() => Visible(), "the next song's notice", 5);
            });
        }

        [Fact]
        public void DebugOverlaySwitchesOncePerPress()
        {
            Driver.RunElement(d =>
            {
                d.On(() => GameGlobals.DebugOn = false);
                // The three buttons are held together for 500; since that covers many updates, a
                // single toggle from false to true shows the overlay switches once per press and
                // not once per frame.
                VirtualPad.Press(500, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder);
                Assert.True(GameGlobals.DebugOn);
                d.On(() => GameGlobals.DebugOut = "debug output");
                VirtualPad.Press(500, Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder);
                Assert.False(GameGlobals.DebugOn);
            });
        }
    }
}
