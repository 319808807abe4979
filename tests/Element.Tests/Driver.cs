using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Managers;
using Stubs;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Element.Tests
{
    /// <summary>
    /// Runs a Game's own loop (Game.Run) on the test's thread and a script on another; the script
    /// presses the stand-in pad's buttons and reads the game's state between frames (On).
    /// </summary>
    sealed class Driver : DrawableGameComponent
    {
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();

        static Driver()
        {
            // The save device's files go to a folder of the test run's own.
            if (Environment.GetEnvironmentVariable("XDG_DATA_HOME")?.Contains("element-tests-") == true)
                return;
            string data = Path.Combine(Path.GetTempPath(), "element-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        Driver(Game game) : base(game) { }

        Thread gameThread;
        /// <summary>
        /// Written only on the game's thread; other threads read it through On.
        /// </summary>
        TimeSpan now;       // the game's time at its latest update
        /// <summary>
        /// Volatile because the script's thread reads it without going through On.
        /// </summary>
        volatile int draws;

        /// <summary>The game's time at its latest update.</summary>
        public TimeSpan Now { get { return On(() => now); } }

        /// <summary>Counts the frames: a frame's draw follows its updates, and SDL's poll comes before them.</summary>
        public override void Draw(GameTime gameTime)
        {
            draws++;
        }

        /// <summary>Waits until the game has run a whole update that began after this call.</summary>
        public void Frame()
        {
            // The call may land partway through a frame. Two draws later, one whole frame (poll,
            // updates, draw) has begun after it.
            int from = draws;
            WaitFor(() => draws >= from + 2, "two frames");
        }

        public override void Update(GameTime gameTime)
        {
            // Kept so that On, called from this thread, can tell it must not queue.
            gameThread = Thread.CurrentThread;
            now = gameTime.TotalGameTime;
            while (work.TryDequeue(out Action action))
                action();
        }

        /// <summary>Runs f on the game's thread between two frames and hands back its result.</summary>
        public T On<T>(Func<T> f)
        {
            // On the game's thread, queued work would only run in a later update, so the 30 s wait
            // below would always time out. Before the first update gameThread is null, and every
            // call queues.
            if (Thread.CurrentThread == gameThread)
                return f();
            var result = new TaskCompletionSource<T>();
            work.Enqueue(() =>
            {
                try { result.SetResult(f()); }
                catch (Exception e) { result.SetException(e); }
            });
            if (!result.Task.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("the game loop did not answer");
            // GetResult rethrows f's own exception rather than an AggregateException.
            return result.Task.GetAwaiter().GetResult();
        }

        public void On(Action a)
        {
            On(() => { a(); return true; });
        }

        public void WaitFor(Func<bool> condition, string what, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!On(condition))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("waited in vain for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Presses the buttons together and lets them go: down until the game has run an update after one
        /// that saw them, up until 250 ms of the game's time have passed. The board takes an input each
        /// 250 ms and repeats a direction held that long, so a press neither repeats nor falls in that delay.
        /// </summary>
        public void Press(params Buttons[] buttons)
        {
            Hold(buttons, true, TimeSpan.Zero);
            Hold(buttons, false, TimeSpan.FromMilliseconds(250));
        }

        void Hold(Buttons[] buttons, bool down, TimeSpan atLeast)
        {
            VirtualPad.SetSeen(buttons, down);
            TimeSpan seen = Now;                    // an update that saw them
            // now > seen makes sure a later update has run, even when atLeast is zero.
            WaitFor(() => now > seen && now - seen >= atLeast, "the game's time to pass");
        }

        /// <summary>The screen of that type if it is the active one, else null.</summary>
        public T Active<T>() where T : Screen
        {
            return On(() => Find<T>().FirstOrDefault(s => s.IsActive));
        }

        /// <summary>The ScreenManager's screens of that type.</summary>
        public static IEnumerable<T> Find<T>() where T : Screen
        {
            return Field<List<Screen>>(typeof(ScreenManager), "Screens").OfType<T>().ToList();
        }

        /// <summary>Set in the child process that runs one test's Game (see Program).</summary>
        public static bool InChild;

        /// <summary>
        /// Runs the calling test in a process of its own (a Game per process: NOTES.md), where makeGame's
        /// Game runs its loop with the script beside it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Run(Func<Game> makeGame, Action<Driver> script)
        {
            if (!InChild)
            {
                // NoInlining keeps Run out of its caller, so frame 1 is always the test method.
                RunChild(new StackFrame(1).GetMethod());
                return;
            }
            Game game = makeGame();
            Driver driver = new Driver(game);
            game.Components.Add(driver);
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Answers only once the loop has run an update, by which point the Game's
                    // constructor has started SDL.
                    driver.On(() => VirtualPad.SdlReady);
                    VirtualPad.Attach();
                    driver.WaitFor(() => GamePad.GetState(PlayerIndex.One).IsConnected, "the stand-in pad");
                    script(driver);
                }
                catch (Exception e) { failure = e; }
                finally { driver.work.Enqueue(game.Exit); }
            });
            thread.Start();
            game.Run();
            // Join before rethrowing so the failure is set; Capture keeps the script's own stack
            // trace.
            thread.Join();
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Runs the program's own game, as Program.Main starts it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RunElement(Action<Driver> script)
        {
            if (!InChild)
                RunChild(new StackFrame(1).GetMethod());
            else
                Run(() => new ElementGame(), script);
        }

        static void RunChild(MethodBase test)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            foreach (string arg in new[] { typeof(Driver).Assembly.Location, test.DeclaringType.FullName, test.Name })
                start.ArgumentList.Add(arg);
            using (Process child = Process.Start(start))
            {
                // Both streams are drained at once, so a child that fills one pipe cannot block
                // while the other is being read.
                Task<string> output = child.StandardOutput.ReadToEndAsync(), errors = child.StandardError.ReadToEndAsync();
                // After 4 minutes the child and its own children are killed. The second wait lets
                // the exit code and output settle before they are read.
                if (!child.WaitForExit(240000))
                    child.Kill(true);
                child.WaitForExit();
                Xunit.Assert.True(child.ExitCode == 0, test.Name + " failed in its process:\n" + output.Result + errors.Result);
            }
        }

        /// <summary>From the program's start to "Press Start", then Start, then the menu (through the Adjust screen).</summary>
        public MainMenu ToMenu()
        {
            WaitFor(() => Active<StartScreen>() != null, "Press Start");
            Press(Buttons.Start);
            WaitFor(() => Active<MainMenu>() != null || Active<AdjustScreen>() != null, "the menu");
            if (Active<AdjustScreen>() != null)
                Press(Buttons.A);
            WaitFor(() => Active<MainMenu>() != null, "the menu");
            return Active<MainMenu>();
        }

        public static T Field<T>(object owner, string name)
        {
            Type type = owner as Type ?? owner.GetType();
            FieldInfo field;
            // Walks up to base types for fields declared there. A name no type declares runs past
            // object to a NullReferenceException.
            while ((field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)) == null)
                type = type.BaseType;
            // A Type as owner means a static field, read with a null target.
            return (T)field.GetValue(owner is Type ? null : owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(owner, args);
        }
    }
}
