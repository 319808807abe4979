/*
 * Runs Element the way a user starts it, as its own dotnet process, and runs the crash screen
 * inside a test, steering both through the pad. The first test gives the process a fresh data
 * directory under the temp path, a pad file whose path goes in VIRTUAL_PAD, and Stubs.dll as a
 * startup hook, then appends button names to that file until files appearing under EasyStorage
 * show that each screen has been passed. The second builds a CrashDebugGame through Driver.Run and
 * presses the pad directly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Stubs;
using Xunit;

namespace Element.Tests
{
    // The program as its users start it, and the crash screen.
    public class ProgramTests
    {
        /// <summary>
        /// Checks done before each step, so nothing more is sent once it holds. Repeating the step
        /// every 1.5 s lets a press that came too early be sent again, and the wait fails after 40
        /// s.
        /// </summary>
        static void Until(Func<bool> done, Action step, string what)
        {
            DateTime end = DateTime.Now.AddSeconds(40);
            while (!done())
            {
                Assert.True(DateTime.Now < end, "waited in vain for " + what);
                step();
                Thread.Sleep(1500);
            }
        }

        [Fact]
        public void TheProgramStartedWithTheStandInPadLeavesPressStartAndExitEndsIt()
        {
            string bin = Path.GetDirectoryName(typeof(ElementGame).Assembly.Location);
            // A new directory per run means the save files the checks wait for cannot already
            // exist from an earlier run.
            string data = Path.Combine(Path.GetTempPath(), "element-program-" + Guid.NewGuid());
            string pad = Path.Combine(data, "pad");
            Directory.CreateDirectory(data);
            File.WriteAllText(pad, "");
            var start = new ProcessStartInfo("dotnet", Path.Combine(bin, "Element.dll"));
            start.Environment["XDG_DATA_HOME"] = data;
            start.Environment["VIRTUAL_PAD"] = pad;
            start.Environment["DOTNET_STARTUP_HOOKS"] = Path.Combine(bin, "Stubs.dll");
            using (Process program = Process.Start(start))
            {
                try
                {
                    string store = Path.Combine(data, "EasyStorage");
                    // The Saves/Player directory appearing marks leaving Press Start, and the
                    // Adjust file appearing marks leaving the Adjust screen.
                    Until(() => Directory.Exists(Path.Combine(store, "Saves", "Player")), () => File.AppendAllText(pad, "Start\n"), "Start to leave Press Start");
                    Until(() => File.Exists(Path.Combine(store, "Element", "Adjust")), () => File.AppendAllText(pad, "A\n"), "A on the Adjust screen");
                    // After a pause, DPadUp then A picks Exit on the menu, which the exit checks
                    // below then require.
                    File.AppendAllText(pad, "wait 500\nDPadUp\nA\n");
                    Assert.True(program.WaitForExit(20000), "Exit did not end the program");
                    Assert.Equal(0, program.ExitCode);
                }
                finally
                {
                    // Kill(true) ends the whole process tree, so a program that failed to exit
                    // does not outlive the test.
                    if (!program.HasExited)
                        program.Kill(true);
                }
            }
        }

        [Fact]
        public void CrashScreenMovesItsTextAndBackExits()
        {
            Driver.Run(() => new CrashDebugGame(new InvalidOperationException("a test crash")), d =>
            {
                bool exiting = false;
                d.On(() => d.Game.Exiting += (s, e) => exiting = true);
                VirtualPad.Press(300, Buttons.DPadLeft);
                VirtualPad.Press(300, Buttons.DPadDown);
                Vector2 pos = d.On(() => Driver.Field<Vector2>(d.Game, "Pos"));
                Assert.True(pos.X > 100 && pos.Y < 100, pos.ToString());
                VirtualPad.Set(Buttons.Back, true);
                // Polls up to 100 times 50 ms, about 5 s, for Back to raise Exiting.
                for (int i = 0; i < 100 && !exiting; i++)
                    Thread.Sleep(50);
                VirtualPad.Set(Buttons.Back, false);
                Assert.True(exiting, "Back did not exit");
            });
        }
    }
}
