/*
 * Shows a modal dialog box on top of a parent screen. The constructor builds a five-pixel textured
 * frame around the given rectangle, word-wraps the message into lines, places up to two gamepad
 * button prompts, and registers the box with the screen manager while deactivating the parent.
 * Callers may then add more text, plain images or image-list entries, all placed relative to the
 * box's top-left corner. Draw paints the frame, background, images, text and prompts in one sprite
 * batch. Update waits for A or B, returns to the parent screen and then runs the matching
 * callback.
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

namespace Element
{
    class ClassMessageBox : Managers.Screen
    {
        /// <summary>
        /// Button flags combine bitwise, and the OK/Cancel and Yes/No pairs are the OR of their two
        /// single flags: 0x1|0x2 and 0x4|0x8.
        /// </summary>
        public const int MB_OK = 0x1;
        public const int MB_CANCEL = 0x2;
        public const int MB_YES = 0x4;
        public const int MB_NO = 0x8;
        public const int MB_OKCANCEL = 0x3;
        public const int MB_YESNO = 0xC;

        /// <summary>
        /// Parameterless action that runs once the dialog has been closed by a button press.
        /// </summary>
        public delegate void Callback();

        private Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID, AButton, BButton;
        private Vector2 ULPos, URPos, LLPos, LRPos, AButtonPos, BButtonPos, AButtonTextPos, BButtonTextPos;
        /// <summary>
        /// Message, MsgPos and MsgColor are parallel lists indexed together, with one entry per
        /// wrapped line; the positions are absolute screen coordinates.
        /// </summary>
        private List<string> Message = new List<string>();
        private List<Vector2> MsgPos = new List<Vector2>();
        private List<Color> MsgColor = new List<Color>();
        private List<Texture2D> Images = new List<Texture2D>();
        private List<Vector2> ImagePos = new List<Vector2>();
        /// <summary>
        /// ImageLists, ImageIndices and IndexImagePos are parallel lists, with one entry per
        /// AddIndexedImage call.
        /// </summary>
        private List<int> ImageIndices = new List<int>();
        private List<Managers.ClassImageList> ImageLists = new List<Managers.ClassImageList>();
        private List<Vector2> IndexImagePos = new List<Vector2>();
        private string AButtonText, BButtonText;
        private Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect;
        private Color Clr, Fore;
        private int Flags;
        private SpriteFont Font;
        private Callback APressed, BPressed;
        /// <summary>
        /// LineWidth is the wrap limit in pixels, equal to the box width; LineHeight is the
        /// vertical step between wrapped lines.
        /// </summary>
        private int LineWidth;
        private int LineHeight;

        public ClassMessageBox(Rectangle Pos, string Msg, Color ForeColor, Color BackColor, int DlgFlags, Managers.Screen Parent,
                               Callback YesOkCallback = null, Callback NoCancelCallback = null)
        {
            UL = Managers.PictureManager.GetPicture("UpperLeft");
            UR = Managers.PictureManager.GetPicture("UpperRight");
            LL = Managers.PictureManager.GetPicture("LowerLeft");
            LR = Managers.PictureManager.GetPicture("LowerRight");
            MID = Managers.PictureManager.GetPicture("Fade");
            TS = Managers.PictureManager.GetPicture("TopSide");
            LS = Managers.PictureManager.GetPicture("LeftSide");
            RS = Managers.PictureManager.GetPicture("RightSide");
            BS = Managers.PictureManager.GetPicture("BottomSide");
            AButton = Managers.PictureManager.GetPicture("A");
            BButton = Managers.PictureManager.GetPicture("B");

            // The frame is five pixels thick and lies outside Pos: the corners sit at the outer
            // corners and the edge strips stretch to the box's width or height. For example, Pos
            // (100,50,200,80) gives a top strip of (100,45,200,5) and a lower-right corner at
            // (300,130).
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);
            MidRect = Pos;
            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);
            // Font, LineWidth, LineHeight, Fore and MidRect must all be set before AddSplitMessage
            // runs, because it measures with them and offsets each line by MidRect.
            Font = GameGlobals.fnt;
            LineWidth = Pos.Width;
            // Measuring a capital together with a letter that has a descender gives a line height
            // that covers both.
            LineHeight = (int)Font.MeasureString("Ay").Y;
            Clr = BackColor;
            Fore = ForeColor;

            if (Msg != null)
                AddSplitMessage(Msg, Vector2.Zero, Fore);

            APressed = YesOkCallback;
            BPressed = NoCancelCallback;
            Flags = DlgFlags;

            // Yes takes priority over OK for the A prompt when both flags are set. The A prompt
            // sits at the bottom-left, 32 pixels above the bottom edge, with its label 32 pixels
            // to the right of the icon.
            if ((Flags & MB_YES) != 0)
            {
                AButtonPos = new Vector2(Pos.X, Pos.Y + Pos.Height - 32);
                AButtonText = "Yes";
                AButtonTextPos = new Vector2(AButtonPos.X + 32, AButtonPos.Y);
            }
            else if ((Flags & MB_OK) != 0)
            {
                AButtonPos = new Vector2(Pos.X, Pos.Y + Pos.Height - 32);
                AButtonText = "OK";
                AButtonTextPos = new Vector2(AButtonPos.X + 32, AButtonPos.Y);
            }
            else
                AButtonPos = Vector2.Zero;

            if ((Flags & MB_NO) != 0)
            {
                // The B prompt is right-aligned: starting from the right edge, X moves left by the
                // label width plus 32 for the icon, so the label ends at the box's right edge. No
                // takes priority over Cancel.
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "No";
                BButtonPos.X -= (Font.MeasureString(BButtonText).X + 32);
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else if ((Flags & MB_CANCEL) != 0)
            {
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "Cancel";
                BButtonPos.X -= (Font.MeasureString(BButtonText).X + 32);
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else
                BButtonPos = Vector2.Zero;

            // The dialog takes over: it becomes active and drawn, the parent is deactivated and
            // stored as the screen to return to, and then the dialog is added to the screen
            // manager.
            IsActive = true;
            DrawScreen = true;
            Parent.IsActive = false;
            PreviousScreen = Parent;
            Managers.ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Running line position shared across recursive calls, so each segment of a multi-line
        /// message continues below the previous one.
        /// </summary>
        private Vector2 LocalPos;
        private void AddSplitMessage(string Msg, Vector2 Pos, Color Clr)
        {
            LocalPos = Pos;
            // Explicit newlines are handled first: each segment is wrapped on its own and gets the
            // current LocalPos, so the segments stack. For example, "a\nb" yields two lines one
            // LineHeight apart.
            if (Msg.Contains('\n'))
            {
                string[] arr = Msg.Split('\n');

                foreach (string str in arr)
                    AddSplitMessage(str, LocalPos, Clr);

                return;
            }

            System.Text.StringBuilder sb = new System.Text.StringBuilder(50);
            string[] list = Msg.Split(' ');
            int currWidth = (int)GameGlobals.fnt.MeasureString(list[0]).X;
            int idx = 0;
            int space, rWord = 0;
            space = (int)GameGlobals.fnt.MeasureString(" ").X;

            // Greedy wrap: the current word is always placed, even if it is wider than the box.
            // Following words are appended while line width plus a space plus the next word stays
            // strictly under LineWidth. With LineWidth 100, space 5 and word widths 40, 40, 30:
            // 40+5+40=85 fits, but 85+5+30=120 does not, so the first line holds two words.
            while (idx < list.Length)
            {
                sb.Append(list[idx++]);
                if (idx < list.Length)
                    rWord = (int)GameGlobals.fnt.MeasureString(list[idx]).X;

                while (idx < list.Length && currWidth + space + rWord < LineWidth)
                {
                    sb.Append(" ");
                    sb.Append(list[idx++]);
                    currWidth += space + rWord;
                    if (idx < list.Length)
                        rWord = (int)GameGlobals.fnt.MeasureString(list[idx]).X;
                }
                AddString(sb.ToString(), LocalPos, Clr);
                // After a line is emitted, the width of the word that did not fit becomes the
                // starting width of the next line, since that word opens it.
                LocalPos.Y += LineHeight; sb.Length = 0; currWidth = rWord;
            }
        }

        private void AddString(string ToAdd, Vector2 Pos, Color Clr)
        {
            Message.Add(ToAdd);
            // Positions are stored already offset by the box's top-left corner, so callers pass
            // box-relative coordinates.
            MsgPos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
            MsgColor.Add(Clr);
        }

        /// <summary>
        /// Returns the box-relative Y just below the lowest text line, so callers can append
        /// content underneath. For example, a lowest line at absolute Y 110, a box at Y 50 and
        /// LineHeight 20 give 80.
        /// </summary>
        public int GetNextY()
        {
            int maxY = 0;
            foreach (Vector2 V in MsgPos)
                if ((int)V.Y > maxY)
                    maxY = (int)V.Y;
            return maxY + LineHeight - MidRect.Y;
        }

        /// <summary>
        /// Loc is relative to the box's top-left corner, and the image is drawn untinted.
        /// </summary>
        public void AddImage(Texture2D Pic, Vector2 Loc)
        {
            Images.Add(Pic);
            ImagePos.Add(Loc + new Vector2(MidRect.X, MidRect.Y));
        }

        /// <summary>
        /// Records an entry that Draw renders through the image list's DrawImage with this index,
        /// at a box-relative position.
        /// </summary>
        public void AddIndexedImage(Managers.ClassImageList IList, int IIndex, Vector2 Pos)
        {
            ImageLists.Add(IList);
            ImageIndices.Add(IIndex);
            IndexImagePos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
        }

        /// <summary>
        /// Text added here goes through the same newline splitting and wrapping as the
        /// constructor's message, starting at the box-relative Pos.
        /// </summary>
        public void AddMessage(string Add, Vector2 Pos, Color Clr)
        {
            AddSplitMessage(Add, Pos, Clr);
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = Managers.ScreenManager.spriteBatch;

            spriteBatch.Begin();

            // Draw order sets the layering: frame and background first, then images, indexed
            // images, text, and the prompts on top. Frame and background are tinted with the back
            // colour.
            spriteBatch.Draw(UL, ULPos, Clr);
            spriteBatch.Draw(UR, URPos, Clr);
            spriteBatch.Draw(LL, LLPos, Clr);
            spriteBatch.Draw(LR, LRPos, Clr);

            spriteBatch.Draw(TS, UpperRect, Clr);
            spriteBatch.Draw(RS, RightRect, Clr);
            spriteBatch.Draw(BS, LowerRect, Clr);
            spriteBatch.Draw(LS, LeftRect, Clr);

            spriteBatch.Draw(MID, MidRect, Clr);

            for (int i = 0; i < Images.Count; ++i)
                spriteBatch.Draw(Images[i], ImagePos[i], Color.White);

            for (int i = 0; i < ImageLists.Count; ++i)
                ImageLists[i].DrawImage(spriteBatch, ImageIndices[i], IndexImagePos[i]);

            for (int i = 0; i < Message.Count; ++i)
                spriteBatch.DrawString(Font, Message[i], MsgPos[i], MsgColor[i]);

            // A zero position means the flags did not configure this prompt.
            if (AButtonPos != Vector2.Zero)
            {
                spriteBatch.Draw(AButton, AButtonPos, Color.White);
                spriteBatch.DrawString(Font, AButtonText, AButtonTextPos, Fore);
            }
            if (BButtonPos != Vector2.Zero)
            {
                spriteBatch.Draw(BButton, BButtonPos, Color.White);
                spriteBatch.DrawString(Font, BButtonText, BButtonTextPos, Fore);
            }

            spriteBatch.End();
        }

        public override void Update(GameTime gameTime)
        {
            bool buttonPressed = false;
            Callback response = null;

            // base.Update runs first, and an inactive dialog ignores input.
            base.Update(gameTime);

            if (!IsActive)
                return;

            Managers.InputManager inp = Managers.ScreenManager.inputManager;

            // A is checked before B, so at most one response is taken per frame, and only for a
            // prompt that is shown.
            if (AButtonPos != Vector2.Zero && inp.GPPressed(Buttons.A))
            {
                buttonPressed = true;
                response = APressed;
            }
            else if (BButtonPos != Vector2.Zero && inp.GPPressed(Buttons.B))
            {
                buttonPressed = true;
                response = BPressed;
            }

            if (buttonPressed)
            {
                // The response is captured in a local and invoked only after GoPrevious; with no
                // callback, the press just closes the dialog.
                GoPrevious();
                if (response != null)
                    response();
            }
        }
    }
}
