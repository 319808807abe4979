/*
 * Exercises the manager library inside a LibraryGame, with each test in a process of its own
 * through Driver.Run. A script runs on a second thread that reaches game state only through d.On,
 * and it gives input through the virtual pad, through SDL key events pushed by hand, or by direct
 * calls. Probe screens write their updates, draws and disposals to one shared log, from which the
 * screen test reads the manager's order. Render draws into an off-screen target so that tests can
 * count and compare pixels, and several checks read private fields by name through Driver.Field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Managers;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Stubs;
using Xunit;

namespace Element.Tests
{
    // The manager library's jobs, for any game that calls it (LibraryGame), on the stand-in pad.
    public class LibraryTests
    {
        /// <summary>
        /// Log is static and is emptied only by hand, so it gathers the entries of every Probe in
        /// the process in the order ScreenManager calls them. OnUpdate runs inside the screen's own
        /// update, which lets a test change the screen list in the middle of a pass.
        /// </summary>
        class Probe : Screen
        {
            public static readonly List<string> Log = new List<string>();
            readonly string tag;
            public Action OnUpdate;

            public Probe(string tag, bool active, bool drawn) { this.tag = tag; IsActive = active; DrawScreen = drawn; }
            public override void Update(GameTime gameTime) { Log.Add("update " + tag); OnUpdate?.Invoke(); }
            public override void Draw(GameTime gameTime) { Log.Add("draw " + tag); }
            public override void Dispose() { Log.Add("dispose " + tag); }
        }

        /// <summary>
        /// A type of its own, shown but inactive, so GoBackTo has a distinct type to stop at while
        /// root and top stay plain Probes.
        /// </summary>
        class Middle : Probe { public Middle() : base("middle", false, true) { } }

        /// <summary>
        /// Records what the menu does instead of acting on it: the name of each selected item and a
        /// count of cancels.
        /// </summary>
        class TestMenu : Menu
        {
            public readonly List<string> Selected = new List<string>();
            public int Cancelled;

            public TestMenu() { }
            public TestMenu(string titleFont, string itemFont) : base(titleFont, itemFont) { }
            public override void ItemSelected(MenuItem item) { Selected.Add(item.Name); }
            public override void MenuCancel() { Cancelled++; }
            /// <summary>
            /// Neighbours are named in the order up, down, left, right, as the moves in the menu
            /// test bear out: from one, both up and down lead to two and right leads to pic, whose
            /// left leads back to one.
            /// </summary>
            public override void SetUpItems()
            {
                AddItem("one", "One", "two", "two", "", "pic", 100, 100);
                AddItem("two", "Two", "one", "one", "", "", 100, 150);
                AddGraphicItem("pic", PictureManager.GetPicture("A"), "", "", "one", "", 300, 100);
                SetSelected("one");
                SelectButton = Buttons.A;
                CancelButton = Buttons.B;
            }
        }

        /// <summary>Draws into a picture of its own, cleared to a colour, and hands back its pixels.</summary>
        static Color[] Render(int width, int height, Color clear, Action draw)
        {
            // The target is set back to null before GetData so that its pixels can be read and
            // later drawing goes to the back buffer again. The array runs row by row, so the pixel
            // at x, y is at y * width + x.
            GraphicsDevice device = ScreenManager.graphManager;
            using (var target = new RenderTarget2D(device, width, height))
            {
                device.SetRenderTarget(target);
                device.Clear(clear);
                draw();
                device.SetRenderTarget(null);
                var pixels = new Color[width * height];
                target.GetData(pixels);
                return pixels;
            }
        }

        /// <summary>
        /// The font is loaded anew on each read, but the content manager hands back its cached font
        /// for the same name, and the Assert.Same in the menu test relies on that.
        /// </summary>
        static SpriteFont Font { get { return ScreenManager.Content.Load<SpriteFont>("Fonts/Font"); } }

        [Fact]
        public void ScreenManagerUpdatesTheActiveAndDrawsTheShownInOrder()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                Probe a = null, b = null;
                d.On(() =>
                {
                    a = new Probe("a", true, true);
                    b = new Probe("b", false, true);
                    // This screen is active but never drawn and is added first, so its "update
                    // frame" opens each ScreenManager.Update pass in the log.
                    ScreenManager.AddScreen(new Probe("frame", true, false));
                    ScreenManager.AddScreen(b);
                    ScreenManager.AddScreen(new Probe("c", false, false));
                    ScreenManager.AddScreen(a);
                    // On its first update, a adds d and removes itself, both in the middle of the
                    // manager's own pass.
                    a.OnUpdate = () =>
                    {
                        ScreenManager.AddScreen(new Probe("d", true, true));
                        ScreenManager.RemoveScreen(a);
                    };
                    // This runs on the game's thread after ScreenManager.Update, so after the
                    // clear the log opens with this frame's draws of b and a, followed by the next
                    // pass.
                    Probe.Log.Clear();
                });
                // A second update of d means the pass after its first update has begun, so
                // passes[0] and passes[1] are complete.
                d.WaitFor(() => Probe.Log.Count(s => s == "update d") >= 2, "two passes with d");
                List<string> log = d.On(() => Probe.Log.ToList());
                // each pass of ScreenManager.Update begins with "update frame"
                var passes = new List<List<string>>();
                // Draw entries are skipped, and the first update entry is "update frame" because
                // frame sits first in the list, so passes.Last() always has a list to add to.
                foreach (string s in log.Where(s => s.StartsWith("update")))
                    if (s == "update frame")
                        passes.Add(new List<string>());
                    else
                        passes.Last().Add(s);
                Assert.Equal(new[] { "update a" }, passes[0]);     // d, added during the pass, is updated from the next
                Assert.Equal(new[] { "update d" }, passes[1]);
                // Inactive screens are never updated, and screens with DrawScreen false are never
                // drawn.
                Assert.DoesNotContain("update b", log);
                Assert.DoesNotContain("draw c", log);
                Assert.DoesNotContain("draw frame", log);
                var draws = log.Where(s => s.StartsWith("draw")).ToList();
                // Shown screens are drawn in the order they were added: b before a in the first
                // frame, and in the latest frame b before d, which was appended.
                Assert.Equal(new[] { "draw b", "draw a" }, draws.Take(2));
                Assert.Equal(new[] { "draw b", "draw d" }, draws.Skip(draws.Count - 2));

                d.On(() =>
                {
                    Probe named = new Probe("named", true, true);
                    // Adding the same name twice throws, and so does activating an unknown name;
                    // ActivateScreen puts the named screen into the list.
                    ScreenManager.AddInactiveScreen("named", named);
                    Assert.ThrowsAny<Exception>(() => ScreenManager.AddInactiveScreen("named", named));
                    Assert.ThrowsAny<Exception>(() => ScreenManager.ActivateScreen("unknown"));
                    ScreenManager.ActivateScreen("named");
                    Assert.Contains(named, Driver.Find<Probe>());
                    Assert.IsType<Probe>(ScreenManager.GetScreen(typeof(Probe)));

                    // going back gives control to the previous screen
                    Probe e = new Probe("e", true, true) { PreviousScreen = b };
                    // e leaves the list and is disposed, while b is left both active and shown.
                    ScreenManager.AddScreen(e);
                    e.GoPrevious();
                    Assert.True(b.IsActive && b.DrawScreen);
                    Assert.DoesNotContain(e, Driver.Find<Probe>());
                    Assert.Contains("dispose e", Probe.Log);

                    // Shutdown and RemoveAll both empty the list, and Shutdown also disposes what
                    // it removes, named among them.
                    ScreenManager.Shutdown();
                    Assert.Empty(Driver.Find<Screen>());
                    Assert.Contains("dispose named", Probe.Log);
                    ScreenManager.AddScreen(e);
                    ScreenManager.RemoveAll();
                    Assert.Empty(Driver.Find<Screen>());

                    // going back to a type stops at the nearest screen of that type
                    Probe root = new Probe("root", false, true);
                    Middle middle = new Middle { PreviousScreen = root };
                    Probe top = new Probe("top", true, true) { PreviousScreen = middle };
                    new Screen[] { root, middle, top }.ToList().ForEach(ScreenManager.AddScreen);
                    // top is removed and middle is made active, while root below it stays
                    // inactive.
                    top.GoBackTo(typeof(Middle));
                    Assert.True(middle.IsActive && !root.IsActive);
                    Assert.Equal(new Screen[] { root, middle }, Driver.Find<Screen>());

                    // a screen may remove them all from its own update
                    top = new Probe("top", true, true) { OnUpdate = ScreenManager.RemoveAll };
                    // The removal happens on the game's next update and not inside this d.On,
                    // which is why the script waits for it afterwards.
                    ScreenManager.AddScreen(top);
                });
                d.WaitFor(() => !Driver.Find<Screen>().Any(), "the screens removed from an update");
            });
        }

        [Fact]
        public void MenusMoveByNeighbourNameSelectCancelAndGlow()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                TestMenu menu = d.On(() =>
                {
                    var m = new TestMenu { TitleFontName = "Fonts/LargerFont", ItemFontName = "Fonts/Font", Title = "Test",
                        SelectColor1 = Color.Red, SelectColor2 = Color.Blue, BGColor = Color.Black };
                    // The title is centred on the 1280-pixel back buffer, 5 pixels below the top
                    // of the title-safe area. For example, a title 90 pixels wide starts at x =
                    // 640 - 45 = 595.
                    m.CenterTitle(5);
                    m.SetUpItems();
                    // Set by hand so that the menu both takes the pad's input and is drawn.
                    m.IsActive = m.DrawScreen = true;
                    ScreenManager.AddScreen(m);
                    return m;
                });
                var title = ScreenManager.Content.Load<SpriteFont>("Fonts/LargerFont");
                Assert.Equal(new Vector2((int)(640 - title.MeasureString("Test").X / 2), 5 + ScreenManager.graphManager.Viewport.TitleSafeArea.Top),
                    Driver.Field<Vector2>(menu, "position"));
                Assert.NotNull(new TestMenu("Fonts/LargerFont", "Fonts/Font").ItemFont);

                var moves = new List<string>();
                // Traced through SetUpItems: down goes from one to two, down goes back to one,
                // right goes to pic, left goes to one, and up goes to two.
                foreach (Buttons b in new[] { Buttons.DPadDown, Buttons.DPadDown, Buttons.DPadRight, Buttons.DPadLeft, Buttons.DPadUp })
                {
                    d.Press(b);
                    moves.Add(d.On(() => menu.SelectedItem.Name));
                }
                Assert.Equal(new[] { "two", "one", "pic", "one", "two" }, moves);
                // A selects the current item, which is two, and B calls MenuCancel once.
                d.Press(Buttons.A);
                d.Press(Buttons.B);
                Assert.Equal(new[] { "two" }, menu.Selected);
                Assert.Equal(1, menu.Cancelled);
                // After the frames of these presses, the selected item's private percent lies
                // between 0.1 and 100.
                float percent = d.On(() => Driver.Field<float>(menu.SelectedItem, "percent"));
                Assert.InRange(percent, 0.1f, 100f);

                d.On(() =>
                {
                    // Setting Font sets the item font too, the same object that the content
                    // manager holds.
                    menu.Font = Font;
                    Assert.Same(Font, menu.ItemFont);
                    // Draw first clears to BGColor, which turns the top-left pixel black, while
                    // DrawNoClear leaves the target's blue there.
                    Color[] cleared = Render(64, 64, Color.Blue, () => menu.Draw(new GameTime()));
                    Color[] kept = Render(64, 64, Color.Blue, () => menu.DrawNoClear(new GameTime()));
                    Assert.Equal(Color.Black, cleared[0]);
                    Assert.Equal(Color.Blue, kept[0]);
                });
            });
        }

        [Fact]
        public void MessageBoxWrapsItsTextAndItsButtonsCallBack()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                Probe parent = d.On(() => { var p = new Probe("parent", true, true); ScreenManager.AddScreen(p); return p; });
                var answers = new List<string>();
                Managers.ClassMessageBox box = d.On(() => new Managers.ClassMessageBox(new Rectangle(100, 100, 300, 200),
                    "A message long enough to be wrapped over more than one line of the box\nand a line of its own",
                    Color.White, Color.Blue, Managers.ClassMessageBox.MB_YESNO, parent, Font, () => answers.Add("yes"), () => answers.Add("no")));
                // Message holds the wrapped lines: at least three, each within the box's 300
                // pixels, with the last one being exactly the text after the newline.
                List<string> lines = Driver.Field<List<string>>(box, "Message");
                Assert.True(lines.Count >= 3);
                Assert.Equal("and a line of its own", lines.Last());
                Assert.All(lines, l => Assert.True(Font.MeasureString(l).X <= 300, l));
                // "Ay" spans a capital's height and a descender, which gives one full line.
                // GetNextY is the number of lines times that height, so three lines of 20 pixels
                // give 60.
                int lineHeight = (int)Font.MeasureString("Ay").Y;
                Assert.Equal(lines.Count * lineHeight, box.GetNextY());
                d.On(() =>
                {
                    // Messages and images added later leave GetNextY where it was, as the check
                    // after this block shows.
                    box.AddMessage("more", new Vector2(0, box.GetNextY()), Color.Yellow);
                    box.AddImage(PictureManager.GetPicture("A"), new Vector2(10, 10));
                    box.AddIndexedImage(new ClassImageList(PictureManager.GetPicture("A"), 2, 2), 3, new Vector2(50, 10));
                });
                Assert.Equal((lines.Count) * lineHeight, box.GetNextY());
                // Opening the box took control from the parent; A answers yes, gives control back
                // and removes the box.
                Assert.False(parent.IsActive);
                d.Press(Buttons.A);
                Assert.Equal(new[] { "yes" }, answers);
                Assert.True(parent.IsActive);
                Assert.DoesNotContain(box, Driver.Find<Managers.ClassMessageBox>());

                // OK alone: B does nothing; OK/Cancel: B cancels
                d.On(() => new Managers.ClassMessageBox(new Rectangle(100, 100, 300, 200), "OK", Color.White, Color.Blue,
                    Managers.ClassMessageBox.MB_OK, parent, Font, () => answers.Add("ok")));
                // With MB_OK, B neither answers nor closes the box, so the parent stays inactive
                // until A answers "ok".
                d.Press(Buttons.B);
                Assert.False(parent.IsActive);
                d.Press(Buttons.A);
                // This is MB_OKCANCEL with no OK callback, so B runs the cancel callback and gives
                // control back.
                d.On(() => new Managers.ClassMessageBox(new Rectangle(100, 100, 300, 200), "?", Color.White, Color.Blue,
                    Managers.ClassMessageBox.MB_OKCANCEL, parent, Font, null, () => answers.Add("cancel")));
                d.Press(Buttons.B);
                Assert.Equal(new[] { "yes", "ok", "cancel" }, answers);
                Assert.True(parent.IsActive);
            });
        }

        [Fact]
        public void SelectionBoxListsRowsWrapsAndCallsBackWithTheReturnIndex()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                Probe parent = d.On(() => { var p = new Probe("parent", true, true); ScreenManager.AddScreen(p); return p; });
                var picked = new List<string>();
                ClassSelectionBox box = d.On(() =>
                {
                    // Display throws before any columns exist, and ArgumentException comes both
                    // from names, widths and alignments of different lengths and from AddButtons
                    // with no buttons.
                    var b = new ClassSelectionBox(new Rectangle(100, 100, 600, 400), "Pick one", Font, parent);
                    Assert.Throws<InvalidOperationException>(() => b.Display());
                    Assert.Throws<ArgumentException>(() => b.CreateColumns(new[] { "Name" }, new[] { 50, 50 }, new[] { ClassSelectionBox.Alignment.Left }));
                    Assert.Throws<ArgumentException>(() => b.AddButtons());
                    b.CreateColumns(new[] { "Name", "Score" }, new[] { 60, 40 }, new[] { ClassSelectionBox.Alignment.Left, ClassSelectionBox.Alignment.Right });
                    // A row needs one cell per column, and each row also carries the number that
                    // is handed to the button callbacks when that row is picked.
                    Assert.Throws<InvalidOperationException>(() => b.AddRow(new[] { "only one" }, 0));
                    b.AddRow(new[] { "a", "1" }, 10);
                    b.AddRow(new[] { "b", "2" }, 20);
                    b.AddRow(new[] { "c", "3" }, 30);
                    b.SetColors(Color.Blue, Color.White, Color.Black, Color.Red);
                    b.AddButtons("OK", i => picked.Add("A" + i), "Back", i => picked.Add("B" + i), "Sort", i => picked.Add("X" + i));
                    b.Display();
                    return b;
                });
                Assert.False(parent.IsActive);
                d.Press(Buttons.DPadUp);                  // from the first row round to the last
                // The last row carries 30, so A logs A30 and gives control back to the parent.
                d.Press(Buttons.A);
                Assert.Equal(new[] { "A30" }, picked);
                Assert.True(parent.IsActive);

                d.On(() =>
                {
                    // This box has no rows and only an X button, so A does nothing and X gets -1
                    // because no row is there to pick.
                    var b = new ClassSelectionBox(new Rectangle(100, 100, 600, 400), "Nothing", Font, parent);
                    b.CreateColumns(new[] { "Name" }, new[] { 100 }, new[] { ClassSelectionBox.Alignment.Center });
                    b.AddButtons(XText: "Sort", XCall: i => picked.Add("X" + i));
                    b.Display();
                });
                d.Press(Buttons.A);                       // no A button here
                d.Press(Buttons.X);
                Assert.Equal(new[] { "A30", "X-1" }, picked);
            });
        }

        [Fact]
        public void PicturesAreKeptByNameAndImageListsDrawOneTile()
        {
            Driver.Run(() => new LibraryGame(), d => d.On(() =>
            {
                // Adding under a name that is already taken replaces the picture, so the width
                // goes from Token's 64 to the sheet's 560.
                Assert.True(PictureManager.AddPicture("ScreenImages/Token", "T"));
                Assert.Equal(64, PictureManager.GetPicture("T").Width);
                PictureManager.AddPicture("ScreenImages/Elements", "T");
                Assert.Equal(560, PictureManager.GetPicture("T").Width);
                Assert.True(PictureManager.RemovePicture("T"));
                Assert.Null(PictureManager.GetPicture("T"));
                PictureManager.CreateRenderTarget(64, 32, "rt");
                Assert.Equal(32, PictureManager.GetTarget("rt").Height);
                Assert.Null(PictureManager.GetTarget("none"));

                // one 70 x 70 tile of the 8 x 3 sheet: tinted, then scaled to 20 x 20 in the middle of its place
                var tiles = new ClassImageList(ScreenManager.Content.Load<Texture2D>("ScreenImages/Elements"), 8, 3);
                SpriteBatch sb = ScreenManager.spriteBatch;
                // The target is two tiles wide, and tile 9 fills only its left 70 x 70, so x = 70
                // on the top row stays transparent. The Red tint keeps only the red channel at the
                // tile's corner pixel, x = y = 69.
                Color[] tinted = Render(140, 70, Color.Transparent, () => { sb.Begin(); tiles.DrawImage(sb, 9, Vector2.Zero, Color.Red); sb.End(); });
                Assert.Equal(new Color(0x80, 0, 0), tinted[69 * 140 + 69]);
                Assert.Equal(Color.Transparent, tinted[70]);
                // Both overloads scale the tile to 20 x 20 and centre it in its 70 x 70 place.
                // Since (70 - 20) / 2 = 25, it covers x and y from 25 to 44, which is 400 pixels.
                foreach (bool tint in new[] { false, true })
                {
                    Color[] scaled = Render(70, 70, Color.Transparent, () =>
                    {
                        sb.Begin();
                        if (tint) tiles.DrawImage(sb, 9, Vector2.Zero, new Vector2(20, 20), Color.White);
                        else tiles.DrawImage(sb, 9, Vector2.Zero, new Vector2(20, 20));
                        sb.End();
                    });
                    Assert.Equal(400, scaled.Count(c => c.A != 0));
                    Assert.NotEqual(0, scaled[25 * 70 + 25].A);
                    Assert.NotEqual(0, scaled[44 * 70 + 44].A);
                }
            }));
        }

        [Fact]
        public void SoundsPlayByNameOrNumberAndStop()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                d.On(() =>
                {
                    // A sound can be kept under a name alone or under a name and a number, and
                    // either finds the same sound.
                    SoundManager.AddSound("Sounds/No", "No", 50);
                    SoundManager.AddSound("Sounds/Select", 7, "Select", 100);
                    SoundManager.PlaySound("No");
                    Assert.True(SoundManager.IsPlaying("No"));
                    SoundManager.StopSound("No");
                    Assert.False(SoundManager.IsPlaying("No"));
                    SoundManager.PlaySound(7);
                    Assert.True(SoundManager.IsPlaying("Select") && SoundManager.IsPlaying(7));
                    SoundManager.PlaySound("No");
                    SoundManager.StopAll();
                    Assert.False(SoundManager.IsPlaying("No") || SoundManager.IsPlaying(7));
                    // The true argument makes these sounds loop, which the check after the wait
                    // relies on.
                    SoundManager.PlaySound("No", true);
                    SoundManager.PlaySound(7, true);
                });
                Thread.Sleep(700);                          // the sounds last 200 ms: these loop
                d.On(() =>
                {
                    Assert.True(SoundManager.IsPlaying("No") && SoundManager.IsPlaying(7));
                    SoundManager.StopAll();
                    SoundManager.PlaySound("Select");
                    // After Shutdown, playing a sound throws ObjectDisposedException.
                    SoundManager.Shutdown();
                    Assert.Throws<ObjectDisposedException>(() => SoundManager.PlaySound("Select"));
                });
            });
        }

        [Fact]
        public void MusicPlaysTheFirstSongAnnouncedThenMovesOn()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                // Both read MusicManager's private static state: whether the song notice shows,
                // and the title of the song that is playing.
                bool Visible() => Driver.Field<bool>(typeof(MusicManager), "notifyVisible");
                string Title() => Driver.Field<string>(Driver.Field<object>(typeof(MusicManager), "playingSong"), "Title");
                d.On(() =>
                {
                    MusicManager.LoadContent();
                    MusicManager.NotifyTime = 1000;
                    // ForceFirstSong makes the first song added, Water Prelude, play first.
                    MusicManager.ForceFirstSong = true;
                    MusicManager.AddSong("Music/WP", "Water Prelude", "Kevin MacLeod");
                    MusicManager.AddSong("Music/EF", "Evening Fall - Harp", "Kevin MacLeod");
                });
                d.WaitFor(() => Visible(), "the first song's notice", 5);
                Assert.Equal("Water Prelude", d.On(Title));
                // This wait is longer than NotifyTime, so the notice is gone while the song plays
                // on.
                Thread.Sleep(1200);
                Assert.False(d.On(Visible));
                Assert.Equal(MediaState.Playing, MediaPlayer.State);
                d.On(MusicManager.ForceNext);
                d.WaitFor(() => Visible(), "the next song's notice", 3);
            });
        }

        /// <summary>
        /// SDL2's keyboard event as it lies in the 56-byte SDL_Event: the type at 0, the state at
        /// 12, and the key's scancode and keycode at 16 and 20. The timestamp and window id are
        /// left at zero.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Size = 56)]
        struct KeyEvent
        {
            [FieldOffset(0)] public uint Type;
            [FieldOffset(12)] public byte State;
            [FieldOffset(16)] public int Scancode;
            [FieldOffset(20)] public int Sym;
        }

        [DllImport("libSDL2-2.0.so.0")]
        static extern int SDL_PushEvent(ref KeyEvent e);

        static void Key(bool down)
        {
            // 0x300 and 0x301 are SDL_KEYDOWN and SDL_KEYUP, 4 is SDL_SCANCODE_A and 'a' is its
            // keycode. MonoGame reads the pushed event when it next polls SDL.
            var e = new KeyEvent { Type = down ? 0x300u : 0x301u, State = (byte)(down ? 1 : 0), Scancode = 4, Sym = 'a' };
            SDL_PushEvent(ref e);
        }

        [Fact]
        public void InputTellsIsWasPressedAndReleased()
        {
            Driver.Run(() => new LibraryGame(), d =>
            {
                // This InputManager is updated only by Step, so each Pressed or Released check
                // compares exactly two successive Updates.
                var input = new InputManager { CurrentPlayer = PlayerIndex.One };
                // Each step: change the pad, let the game's loop see it, then one InputManager.Update.
                void Step(Action change)
                {
                    change();
                    // Frame waits for a whole game update that began after the change, so SDL has
                    // been polled and GamePad reports the new state.
                    d.Frame();
                    d.On(input.Update);
                }

                // A is down now and was up at the previous Update, while player Two has no pad at
                // all.
                Step(() => VirtualPad.Set(Buttons.A, true));
                Assert.True(input.GPPressed(PlayerIndex.One, Buttons.A) && input.GPPressed(Buttons.A) && input.GPIsPressed(Buttons.A));
                Assert.False(input.GPPressed(PlayerIndex.Two, Buttons.A));
                // Held for one more Update, A is no longer newly pressed but counts as WasPressed.
                Step(() => { });
                Assert.True(input.GPWasPressed(Buttons.A) && !input.GPPressed(Buttons.A));
                Step(() => VirtualPad.Set(Buttons.A, false));
                Assert.True(input.GPReleased(Buttons.A) && input.GPReleased(PlayerIndex.One, Buttons.A));

                Step(() => VirtualPad.Set(Buttons.DPadLeft, true));
                Assert.True(input.GPLeft() && input.GPIsLeft(PlayerIndex.One) && !input.GPIsRight());
                // Axis 1 is the left stick's Y, which grows downward on SDL, so its minimum pushes
                // the stick up. Left was let go in the same step, so WasLeft holds.
                Step(() => { VirtualPad.Set(Buttons.DPadLeft, false); VirtualPad.SetAxis(1, -32768); });
                Assert.True(input.GPUp() && input.GPWasLeft() && !input.GPIsLeft());
                // The right stick pushed fully down on axis 3 reads as Right.Y below -0.9, because
                // XNA's Y grows upward, and it gives RTPressedDown.
                Step(() => { VirtualPad.SetAxis(1, 0); VirtualPad.SetAxis(0, 32767); VirtualPad.SetAxis(3, 32767); });
                Assert.True(input.GPRight() && input.RTPressedDown() && input.RTIsDown(PlayerIndex.One) && !input.RTIsUp());
                Assert.True(input.Thumbs.Left.X > 0.9f && input.Thumbs.Right.Y < -0.9f);
                // Axis 4 is the left trigger, and with the right stick back at rest RTReleasedDown
                // holds.
                Step(() => { VirtualPad.SetAxis(0, 0); VirtualPad.SetAxis(3, 0); VirtualPad.SetAxis(4, short.MaxValue); });
                Assert.True(input.RTReleasedDown() && input.LTPressed() && input.LTPressed(PlayerIndex.One) && !input.RTIsPressed());
                Assert.True(input.Triggers.Left > 0.9f);
                Step(() => VirtualPad.SetAxis(4, short.MinValue));     // a trigger at rest
                Assert.True(input.LTReleased());

                Step(() => Key(true));
                Assert.True(input.KBPressed(Keys.A) && input.KBIsPressed(Keys.A) && !input.KBIsPressed(Keys.B));
                Step(() => Key(false));
                Assert.True(input.KBReleased(Keys.A) && input.KBWasPressed(Keys.A));
            });
        }

        [Fact]
        public void ModelsAreDrawnOnlyInTheCamerasViewAndTheCameraMovesAndTurns()
        {
            Driver.Run(() => new LibraryGame(), d => d.On(() =>
            {
                ModelManager.Initialize();
                ModelManager.LoadModel("cube", "Models/Cube");
                Camera.Initialize();
                int moved = 0;
                Camera.CameraMoved += () => moved++;
                // A cube 20 units down -Z, which is XNA's forward, lights pixels of the 128 x 72
                // render. A cube behind the camera, one far off, and a model name never loaded all
                // leave the render black.
                int Lit(Vector3 at) => Render(128, 72, Color.Black, () => ModelManager.DrawModel("cube", at)).Count(c => c != Color.Black);
                Assert.True(Lit(new Vector3(0, 0, -20)) > 0);
                Assert.Equal(0, Lit(new Vector3(0, 0, 20)));
                Assert.Equal(0, Lit(new Vector3(0, 0, -20000)));
                Assert.Equal(0, Render(128, 72, Color.Black, () => ModelManager.DrawModel("none", new Vector3(0, 0, -20))).Count(c => c != Color.Black));

                // the pointer's ray runs through the middle of the view, straight ahead
                Pointer.Initialize();
                // 640, 360 is the middle of the 1280 x 720 view.
                Pointer.SetPointer(new Vector2(640, 360));
                Vector3 ahead = Vector3.Normalize(Camera.PointerRay.Direction);
                Assert.True(Vector3.Distance(Vector3.Forward, ahead) < 0.01f, ahead.ToString());

                // A quarter turn left brings -X into view where -Z was.
                Camera.RotateLeft(MathHelper.PiOver2);
                Assert.Equal(0, Lit(new Vector3(0, 0, -20)));
                Assert.True(Lit(new Vector3(-20, 0, 0)) > 0);
                // Rotation.Y stays within 0 to 2π after a full turn left and after a half turn
                // right.
                Camera.RotateLeft(2 * MathHelper.Pi);
                Assert.InRange(Camera.Rotation.Y, 0, 2 * MathHelper.Pi);
                Camera.RotateRight(MathHelper.Pi);
                Assert.InRange(Camera.Rotation.Y, 0, 2 * MathHelper.Pi);
                Camera.RotateDown(10);
                Assert.Equal(-MathHelper.Pi / 10, Camera.XRot, 4);
                Camera.RotateUp(10);
                Assert.Equal(-MathHelper.Pi / 4, Camera.XRot, 4);

                Camera.Reset();
                Assert.Equal(Vector3.Zero, Camera.Position);
                // From the origin, forward 2 and back 1 leave one step along -Z, and right 3 and
                // left 1 leave X at 2.
                Camera.MoveForward(2);
                Camera.MoveBack(1);
                Camera.MoveRight(3);
                Camera.MoveLeft(1);
                Assert.Equal(2, Camera.X, 3);
                Assert.True(Camera.Z < 0);
                // With no turn, the view looks along Forward tilted by XRot about the X axis, and
                // its up vector is tilted the same way.
                Assert.Equal(Matrix.CreateLookAt(Camera.Position, Camera.Position + Vector3.Transform(Vector3.Forward,
                    Matrix.CreateRotationX(Camera.XRot)), Vector3.Transform(Vector3.Up, Matrix.CreateRotationX(Camera.XRot))), Camera.ViewMatrix);
                // For a perspective projection, M22 divided by M11 is the aspect ratio, which here
                // is the back buffer's 1280 / 720.
                Assert.Equal(1280f / 720f, Camera.ProjMatrix.M22 / Camera.ProjMatrix.M11, 3);

                // after a turn, the camera moves the way it looks, and sideways on its own level
                Camera.RotateLeft(MathHelper.PiOver2);
                // look is the camera's forward direction in world space, read from the inverted
                // view.
                Vector3 from = Camera.Position, look = Matrix.Invert(Camera.ViewMatrix).Forward;
                Camera.MoveForward(10);
                Assert.True(Vector3.Distance(from + 10 * look, Camera.Position) < 0.01f, Camera.Position.ToString());
                Camera.MoveRight(10);
                // Moving right keeps the height that the forward move left the camera at.
                Assert.Equal(from.Y + 10 * look.Y, Camera.Y, 3);
                // CameraMoved has fired 13 times since the handler was added.
                Assert.Equal(13, moved);
            }));
        }

        [Fact]
        public void PointersMoveWithinTheSafeAreaAndDrawAtTheirHotSpot()
        {
            Driver.Run(() => new LibraryGame(), d => d.On(() =>
            {
                Pointer.Initialize();
                // With the hot spot at 16, 16, the pointer is drawn so that this point of its
                // picture sits on the pointer's position.
                Pointer.AddPointer("Controller/A", "hand", new Vector2(16, 16));
                Pointer.PointerName = "hand";
                Pointer.SetPointer(new Vector2(100, 100));
                Color[] drawn = Render(200, 200, Color.Black, () => Pointer.DrawPointer());
                // The picture covers 32 x 32 = 1024 pixels. With its hot spot on 100, 100, its
                // top-left corner is at 84, 84, so that pixel is drawn and 83, 83 is not.
                Assert.Equal(32 * 32, drawn.Count(c => c != Color.Black));
                Assert.NotEqual(Color.Black, drawn[84 * 200 + 84]);
                Assert.Equal(Color.Black, drawn[83 * 200 + 83]);

                Rectangle safe = ScreenManager.graphManager.Viewport.TitleSafeArea;
                // Moves far beyond the screen stop at the corners of the title-safe area: first
                // left and bottom, then right and top.
                Pointer.MovePointer(new Vector2(-5000, 5000));
                Assert.Equal(new Vector2(safe.Left, safe.Bottom), Pointer.Position);
                Pointer.MovePointer(new Vector2(5000, -5000));
                Assert.Equal(new Vector2(safe.Right, safe.Top), Pointer.Position);

                // An unknown pointer name draws nothing.
                Pointer.PointerName = "unknown";
                Assert.All(Render(200, 200, Color.Black, () => Pointer.DrawPointer()), c => Assert.Equal(Color.Black, c));
            }));
        }
    }
}
