// Stand-in for an Xbox controller on a machine without one: SDL's virtual joystick, which MonoGame
// reports as a connected pad on PlayerIndex.One. Tests call VirtualPad directly once the Game exists;
// a run of the real program gets it through the .NET startup hook below (DOTNET_STARTUP_HOOKS=Stubs.dll):
// when VIRTUAL_PAD names a file, each line appended to it presses the buttons it names together for a
// short moment once the game has seen them ("A", "LeftStick+RightStick+LeftShoulder"), holds them
// ("RightShoulder 1000" ms) or waits ("wait 500").
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Stubs
{
    public static class VirtualPad
    {
        const string Sdl = "libSDL2-2.0.so.0";
        [DllImport(Sdl)] static extern uint SDL_WasInit(uint flags);
        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int naxes, int nbuttons, int nhats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int deviceIndex);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);
        [DllImport(Sdl)] static extern byte SDL_JoystickGetButton(IntPtr joystick, int button);

        // SDL's game controller button numbers, in the order of SDL_GameControllerButton
        static readonly Buttons[] ButtonOrder = {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start,
            Buttons.LeftStick, Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder,
            Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight };

        static IntPtr joystick = IntPtr.Zero;

        public const int PressMilliseconds = 150;

        /// <summary>Whether SDL's joystick part is up (the Game's constructor starts it).</summary>
        public static bool SdlReady { get { return SDL_WasInit(0x200) != 0; } }

        /// <summary>Attaches the pad once; MonoGame sees it after its run loop has polled SDL.</summary>
        public static void Attach()
        {
            if (joystick != IntPtr.Zero)
                return;
            // Type 1 attaches the pad as a game controller, so MonoGame maps its buttons in
            // ButtonOrder's order.
            int index = SDL_JoystickAttachVirtual(1, 6, 15, 0);
            joystick = SDL_JoystickOpen(index);
        }

        public static void Set(Buttons button, bool down)
        {
            SDL_JoystickSetVirtualButton(joystick, Array.IndexOf(ButtonOrder, button), (byte)(down ? 1 : 0));
        }

        /// <summary>Left stick X 0, Y 1, right stick X 2, Y 3 (Y grows downward), triggers 4 and 5.</summary>
        public static void SetAxis(int axis, short value)
        {
            SDL_JoystickSetVirtualAxis(joystick, axis, value);
        }

        /// <summary>
        /// Presses the buttons together, holds them the milliseconds longer, and lets them go (blocks the
        /// caller). SDL takes the pad's state in when the game's loop polls it, before the frame's update:
        /// so once SDL reports the buttons down, and again up, the game has run a whole update that saw it.
        /// </summary>
        public static void Press(int milliseconds, params Buttons[] buttons)
        {
            SetSeen(buttons, true);
            Thread.Sleep(milliseconds);
            SetSeen(buttons, false);
        }

        /// <summary>Sets the buttons down or up, and waits until SDL has taken that in for the game's next update.</summary>
        public static void SetSeen(Buttons[] buttons, bool down)
        {
            foreach (Buttons b in buttons)
                Set(b, down);
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!Array.TrueForAll(buttons, b => SDL_JoystickGetButton(joystick, Array.IndexOf(ButtonOrder, b)) == (down ? 1 : 0)))
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("the game's loop did not take the pad's buttons in");
                Thread.Sleep(5);
            }
        }

        /// <summary>One line of the VIRTUAL_PAD file: "A", "A+B", "RightShoulder 1000" or "wait 500".</summary>
        public static void RunLine(string line)
        {
            // A count that is not a number, or a name that is not a Buttons value, throws here and
            // ends the thread that follows the file.
            string[] parts = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return;
            int ms = parts.Length > 1 ? int.Parse(parts[1]) : PressMilliseconds;
            if (parts[0] == "wait")
            {
                Thread.Sleep(ms);
                return;
            }
            Press(ms, Array.ConvertAll(parts[0].Split('+'), s => Enum.Parse<Buttons>(s)));
        }

        internal static void Follow(string file, long from)
        {
            // Wait until MonoGame has loaded SDL and started it, so that this is the same library.
            while (!File.ReadAllText("/proc/self/maps").Contains("libSDL2") || !SdlReady)
                Thread.Sleep(100);
            Attach();
            if (!File.Exists(file))
                File.WriteAllText(file, "");
            using (StreamReader reader = new StreamReader(new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                reader.BaseStream.Seek(from, SeekOrigin.Begin);
                string pending = "";
                while (true)
                {
                    string text = reader.ReadToEnd();
                    if (text.Length == 0)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    pending += text;
                    int end;
                    while ((end = pending.IndexOf('\n')) >= 0)
                    {
                        RunLine(pending.Substring(0, end));
                        pending = pending.Substring(end + 1);
                    }
                }
            }
        }
    }
}

/// <summary>.NET startup hook: follows the VIRTUAL_PAD file, if one is named, beside the program.</summary>
internal class StartupHook
{
    public static void Initialize()
    {
        string file = Environment.GetEnvironmentVariable("VIRTUAL_PAD");
        if (string.IsNullOrEmpty(file))
            return;
        long from = File.Exists(file) ? new FileInfo(file).Length : 0;     // lines appended from the start on
        new System.Threading.Thread(() => Stubs.VirtualPad.Follow(file, from)) { IsBackground = true }.Start();
    }
}
