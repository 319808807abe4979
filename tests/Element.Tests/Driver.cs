using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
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
    sealed class Driver : GameComponent
    {
        readonly ConcurrentQueue<Action> work = new ConcurrentQueue<Action>();

        static Driver()
        {
            // The save device's files go to a folder of the test run's own.
            string data = Path.Combine(Path.GetTempPath(), "element-tests-" + Environment.ProcessId);
            Directory.CreateDirectory(data);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
        }

        Driver(Game game) : base(game) { }

        Thread gameThread;

        public override void Update(GameTime gameTime)
        {
            gameThread = Thread.CurrentThread;
            while (work.TryDequeue(out Action action))
                action();
        }

        /// <summary>Runs f on the game's thread between two frames and hands back its result.</summary>
        public T On<T>(Func<T> f)
        {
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

        public void Press(params Buttons[] buttons)
        {
            VirtualPad.Press(VirtualPad.PressMilliseconds, buttons);
        }

        /// <summary>The screen of that type if it is the active one, else null.</summary>
        public T Active<T>() where T : Screen
        {
            return On(() => ScreenManager.GetScreen(typeof(T)) is T s && s.IsActive ? s : null);
        }

        public static void Run(Game game, Action<Driver> script)
        {
            Driver driver = new Driver(game);
            game.Components.Add(driver);
            Exception failure = null;
            Thread thread = new Thread(() =>
            {
                try
                {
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
            thread.Join();
            if (failure != null)
                ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>Runs the program's own game, as Program.Main starts it.</summary>
        public static void RunElement(Action<Driver> script)
        {
            Run(new ElementGame(), script);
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
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)
                .GetValue(owner is Type ? null : owner);
        }

        public static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance)
                .Invoke(owner, args);
        }
    }
}
