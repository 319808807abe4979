/*
 * Shows a modal box with a word-wrapped prompt above a framed, multi-column list and up to four
 * gamepad buttons, and reports which row was chosen. The constructor works out the whole layout
 * from the given rectangle and font. Callers then set colors, call CreateColumns, add rows with
 * AddRow and labels with AddButtons, and finally call Display, which deactivates the parent and
 * registers the box with ScreenManager. Update moves the selection up or down with wrap-around. A
 * labelled button press returns to the previous screen and then passes the selected row's stored
 * return index, or -1, to that button's callback. Draw scrolls the list so the selected row stays
 * visible.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    public class ClassSelectionBox : Screen
    {
        //Textures
        Texture2D UL, UR, LL, LR, LS, TS, RS, BS, MID, AButton, BButton, XButton, YButton;

        //Text
        List<string> Prompt = new List<string>();

        //Position
        Vector2 ULPos, URPos, LLPos, LRPos, AButtonPos, BButtonPos, XButtonPos, YButtonPos, AButtonTextPos, BButtonTextPos, XButtonTextPos, YButtonTextPos;
        /// <summary>
        /// The outer frame pieces sit 5 pixels outside the given rectangle on every side, so the
        /// frame surrounds the message area instead of covering part of it.
        /// </summary>
        Rectangle UpperRect, LowerRect, LeftRect, RightRect, MidRect, InnerRect;

        //Bottom rows
        string AButtonText, BButtonText, XButtonText, YButtonText;


        /// <summary>
        /// These use the same frame layout as the outer box, placed 5 pixels outside InnerRect,
        /// which is the list area.
        /// </summary>
        Vector2 ULPosInner, URPosInner, LLPosInner, LRPosInner;
        Rectangle UpperRectInner, LowerRectInner, LeftRectInner, RightRectInner;

        //Header
        string[] HeaderStrings;
        /// <summary>
        /// CreateColumns first fills this with each column's pixel width, then overwrites each
        /// entry with the x where that header's text starts so the header is centred in its column.
        /// </summary>
        int[] HeaderX;
        //The lower x value of each column.  
        int[] ColumnX;
        /// <summary>
        /// Alignment decides what ColumnX holds: the column's left edge, its centre, or its right
        /// edge. Draw offsets each cell's text from that anchor.
        /// </summary>
        Alignment[] ColAlign;

        //Colors
        Color Selection, ListBack, Back, Fore;
        
        //Fonts
        SpriteFont font;

        /// <summary>
        /// SelectedIndex is -1 while the list has no rows and becomes 0 when the first row is
        /// added. NumDisplayed counts the list lines left after the header.
        /// </summary>
        int SelectedIndex = -1, SelectWidth, LineWidth, LineHeight, NumDisplayed;

        //The data are stored in this List<List<string>> object.  Each List<string> holds the 
        //strings of one column.
        List<List<string>> ColData = new List<List<string>>();

        //The indices of the strings that are returned in the call-back methods are stored here.  
        //They correspond to the rows of the columns.
        List<int> ReturnIndices = new List<int>();

        public enum Alignment { Left, Center, Right }
        /// <summary>
        /// The argument is the ReturnIndex that was stored with the selected row, or -1 when no
        /// valid row is selected.
        /// </summary>
        public delegate void Callback(int Index);
        Callback APressed, BPressed, XPressed, YPressed;

        Screen myParent;

        //The Rectangle passed should be the full extents of the message
        public ClassSelectionBox( Rectangle Pos, string Msg, SpriteFont Font, Screen Parent)
        {
            myParent = Parent;
            UL = PictureManager.GetPicture("UpperLeft");
            UR = PictureManager.GetPicture("UpperRight");
            LL = PictureManager.GetPicture("LowerLeft");
            LR = PictureManager.GetPicture("LowerRight");
            MID = PictureManager.GetPicture("Fade");
            TS = PictureManager.GetPicture("TopSide");
            LS = PictureManager.GetPicture("LeftSide");
            RS = PictureManager.GetPicture("RightSide");
            BS = PictureManager.GetPicture("BottomSide");
            AButton = PictureManager.GetPicture("A");
            BButton = PictureManager.GetPicture("B");
            XButton = PictureManager.GetPicture("X");
            YButton = PictureManager.GetPicture("Y");

            // Corners go at the four outer corners, 5 pixels out from Pos. The side strips span
            // the full width or height of Pos between them.
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            MidRect = Pos;

            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            font = Font;
            LineWidth = Pos.Width;

            // The measured height of this sample string is used as the single row height for both
            // the prompt lines and the list lines.
            LineHeight = (int)(Font.MeasureString("Ay").Y);

            // The prompt is split before the list area is sized, because each prompt line pushes
            // the top of the list down by one LineHeight.
            if (Msg != null)
                AddSplitMessage(Msg);

            //Calculate the listbox size 
            //Top
            int YMin = (Prompt.Count * LineHeight) + Pos.Y;
            //Bottom
            int YMax = MidRect.Bottom - AButton.Height;

            YMin += UL.Height;
            YMax -= LL.Height;

            // The list is also inset horizontally by the corner width on each side, so its width
            // is Pos.Width minus twice UL.Width.
            Pos = new Rectangle(Pos.X + UL.Width, YMin, Pos.Width - (2 * UL.Width), YMax - YMin);

            SelectWidth = Pos.Width;

            ULPosInner = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPosInner = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPosInner = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            InnerRect = Pos;

            UpperRectInner = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRectInner = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRectInner = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRectInner = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            // The header takes one line, and the other subtracted line leaves slack. With 210/20 =
            // 10, NumDisplayed is 8, and Draw renders rows j = 0..8 below the header.
            NumDisplayed = (InnerRect.Height / LineHeight) - 2;

            //Button display coordinates
            Vector2 v = new Vector2(MidRect.Width / 4, 0);
            AButtonPos = new Vector2(MidRect.X, MidRect.Bottom - AButton.Height);
            XButtonPos = AButtonPos + v;
            YButtonPos = XButtonPos + v;
            BButtonPos = YButtonPos + v;
            v = new Vector2(AButton.Width, 0);
            AButtonTextPos = AButtonPos + v;
            XButtonTextPos = XButtonPos + v;
            YButtonTextPos = YButtonPos + v;
            BButtonTextPos = BButtonPos + v;

            // Setting PreviousScreen lets GoPrevious in Update return control to the parent.
            PreviousScreen = Parent;
            
        }

        //Takes a message, and splits it into lines to display.
        //Lines are separated with the new line character or simply fit on a given line
        //Spaces are removed
        void AddSplitMessage(string Msg)
        {
            // Explicit newlines always start a new line. Each piece is wrapped separately by
            // recursion.
            if (Msg.Contains('\n'))
            {
                string[] LinesToAdd = Msg.Split('\n');
                foreach (string s in LinesToAdd)
                    AddSplitMessage(s);
                return;
            }

            StringBuilder sb = new StringBuilder(50);
            string[] Words = Msg.Split(' ');
            
            // The wrap is greedy. length holds the pixel width of the line being built, and the
            // next word is added only while length + space + word width stays strictly below
            // LineWidth. Example: LineWidth 100, space 5, words 40, 30, 50 give 75 for the first
            // two, then 130 > 100, so the lines are "w1 w2" and "w3".
            int length = (int)font.MeasureString(Words[0]).X;
            int i = 0;
            int rWord = 0;
            int space = (int)font.MeasureString(" ").X;

            while( i < Words.Length )
            {
                // The first word of a line is always taken, so a word wider than LineWidth still
                // gets a line of its own instead of looping forever.
                sb.Append(Words[i++]);
                if (i < Words.Length)
                {
                    rWord = (int)font.MeasureString(Words[i]).X;
                    while (i < Words.Length && length + space + rWord < LineWidth)
                    {
                        sb.Append(" ");
                        sb.Append(Words[i++]);
                        length += space + rWord;
                        if (i < Words.Length)
                            rWord = (int)font.MeasureString(Words[i]).X;
                    }
                }
                AddString(sb.ToString());
                sb.Length = 0;
                // The next line starts with the word that did not fit, so its measured width
                // becomes the new starting length.
                length = rWord;
            }

        }

        void AddString(string ToAdd)
        {
            Prompt.Add(ToAdd);
        }

        public void SetColors(Color BackColor, Color ForeColor, Color ListBackColor, Color SelectionColor)
        {
            Back = BackColor;
            Fore = ForeColor;
            Selection = SelectionColor;
            ListBack = ListBackColor;
        }

        /// <summary>
        /// This resets all columns, rows and the selection, so it must run before AddRow and before
        /// Display, which rejects a box with no columns.
        /// </summary>
        public void CreateColumns(string[] Headers, int[] WidthPercentages, Alignment[] Alignments)
        {
            if (Headers.Length != WidthPercentages.Length || Headers.Length != Alignments.Length)
                throw new ArgumentException("The passed arrays are not the same size.");

            ColData.Clear();
            ReturnIndices.Clear();
            SelectedIndex = -1;
            HeaderStrings = Headers;
            ColAlign = Alignments;

            HeaderX = new int[Headers.Length];
            ColumnX = new int[Headers.Length];

            for (int i = 0; i < Headers.Length; i++)
            {
                // Percentages are taken of the list width. With SelectWidth 400 and [50,25,25],
                // the widths are 200, 100 and 100.
                HeaderX[i] = (int)((WidthPercentages[i] / 100f) * SelectWidth);
            }

            //Setup Column positions
            int Widths = InnerRect.X;
            for (int i = 0; i < Headers.Length; i++)
            {
                int Width = HeaderX[i];
                // Widths is the running left edge of the column. With InnerRect.X=60, column 0
                // spans 60–260 with its centre at 160, and a right-aligned third column gets
                // ColumnX 460.
                HeaderX[i] = Widths + (Width / 2);
                switch (ColAlign[i])
                {
                    case Alignment.Left:
                        ColumnX[i] = Widths;
                        break;
                    case Alignment.Center:
                        ColumnX[i] = HeaderX[i];
                        break;
                    default:
                        ColumnX[i] = Widths + Width;
                        break;

                }

                // The header is moved left by half its measured width so its text is centred on
                // the column's midpoint.
                HeaderX[i] -= (int)(font.MeasureString(Headers[i]).X / 2);

                Widths += Width;

                //Setup
                ColData.Add(new List<string>());
            }
        }

        public override void Draw(GameTime gameTime)
        {
            SpriteBatch sb = ScreenManager.spriteBatch;

            sb.Begin();

            //Outer Box
            sb.Draw(UL, ULPos, Back);
            sb.Draw(UR, URPos, Back);
            sb.Draw(LL, LLPos, Back);
            sb.Draw(LR, LRPos, Back);

            sb.Draw(TS, UpperRect, Back);
            sb.Draw(RS, RightRect, Back);
            sb.Draw(BS, LowerRect, Back);
            sb.Draw(LS, LeftRect, Back);

            //Overlap region
            sb.Draw(MID, MidRect, Back);

            //Main Text
            for (int i = 0; i < Prompt.Count; i++)
                sb.DrawString(font, Prompt[i], new Vector2(MidRect.X, MidRect.Y + (i * LineHeight)), Fore);

            //Inner Box
            sb.Draw(UL, ULPosInner, Back);
            sb.Draw(UR, URPosInner, Back);
            sb.Draw(LL, LLPosInner, Back);
            sb.Draw(LR, LRPosInner, Back);

            sb.Draw(TS, UpperRectInner, Back);
            sb.Draw(RS, RightRectInner, Back);
            sb.Draw(BS, LowerRectInner, Back);
            sb.Draw(LS, LeftRectInner, Back);

            //Mid
            sb.Draw(MID, InnerRect, ListBack);


            // The list scrolls only far enough to keep the selection on the last visible line.
            // With NumDisplayed 8 and SelectedIndex 11, StartIndex is 3, and rows 3–11 are drawn.
            int StartIndex = 0;
            if (StartIndex + NumDisplayed < SelectedIndex)
                StartIndex += (SelectedIndex - (StartIndex + NumDisplayed));
                

            //draw Headers
            for (int i = 0; i < HeaderStrings.Length; i++)
            {
                sb.DrawString(font, HeaderStrings[i], new Vector2(HeaderX[i], InnerRect.Y), Fore);
            }

            //Draw Selection
            Rectangle r = new Rectangle(InnerRect.X, InnerRect.Y + (((SelectedIndex + 1) - StartIndex) * LineHeight), SelectWidth, LineHeight);
            if (SelectedIndex != -1)
                sb.Draw(MID, r, Selection);

            //Column Data
            for (int i = 0; i < ColData.Count; i++)
            {
                List<string> Rows = ColData[i];
                //One extra row to hold the header
                for (int j = 0; j <= NumDisplayed; j++)
                {
                    // Rows past the end of the column are skipped, so short lists leave empty
                    // lines.
                    if (j + StartIndex < Rows.Count)
                    {
                        int k = ColumnX[i];
                        switch (ColAlign[i])
                        {
                            case Alignment.Center:
                                k -= (int)(font.MeasureString(Rows[j + StartIndex]).X / 2);
                                break;
                            case Alignment.Right:
                                k -= (int)(font.MeasureString(Rows[j + StartIndex]).X);
                                // Right-aligned text ends 3 pixels short of the column's right
                                // edge.
                                k -= 3;
                                break;
                            case Alignment.Left:
                                break;
                        }

                        sb.DrawString(font, Rows[j + StartIndex], new Vector2(k, InnerRect.Y + (LineHeight * (j + 1))), Fore);
                    }
                }
            }

            //Buttons
            if (AButtonText != null)
            {
                // Button icons are drawn untinted, and only buttons that have a label are drawn.
                sb.Draw(AButton, AButtonPos, Color.White);
                sb.DrawString(font, AButtonText, AButtonTextPos, Fore);
            }

            if (BButtonText != null)
            {
                sb.Draw(BButton, BButtonPos, Color.White);
                sb.DrawString(font, BButtonText, BButtonTextPos, Fore);
            }

            if (XButtonText != null)
            {
                sb.Draw(XButton, XButtonPos, Color.White);
                sb.DrawString(font, XButtonText, XButtonTextPos, Fore);
            }

            if (YButtonText != null)
            {
                sb.Draw(YButton, YButtonPos, Color.White);
                sb.DrawString(font, YButtonText, YButtonTextPos, Fore);
            }

            sb.End();
        }

        public override void Update(GameTime gameTime)
        {
            bool CallCallback = false;
            Callback cb = null;
            // The base update runs before the active check, so an inactive box still gets the base
            // processing.
            base.Update(gameTime);

            if (!IsActive)
                return;


            InputManager input = ScreenManager.inputManager;

            // Navigation runs only when rows exist. Moving up from row 0 wraps to the last row,
            // and moving down from the last row wraps to 0. The row count is taken from the first
            // column.
            if (input.GPUp() && SelectedIndex != -1) //List up
            {
                SelectedIndex--;
                if (SelectedIndex < 0)
                    SelectedIndex += ColData[0].Count;
            }
            else if (input.GPDown() && SelectedIndex != -1) //List Down
            {
                SelectedIndex++;
                SelectedIndex %= ColData[0].Count;
            }

            // Only one button is handled per update, checked in the order A, B, X, Y. A button
            // without a label is ignored.
            if (AButtonText != null && input.GPPressed(Buttons.A))
            {
                CallCallback = true;
                cb = APressed;
            }
            else if (BButtonText != null && input.GPPressed(Buttons.B))
            {
                CallCallback = true;
                cb = BPressed;
            }
            else if (XButtonText != null && input.GPPressed(Buttons.X))
            {
                CallCallback = true;
                cb = XPressed;
            }
            else if (YButtonText != null && input.GPPressed(Buttons.Y))
            {
                CallCallback = true;
                cb = YPressed;
            }

            if (CallCallback)
            {
                // The box leaves the screen stack before the callback runs. A pressed button with
                // a null callback still closes the box.
                GoPrevious();
                if (cb != null)
                {
                    //Note that it's possible to return negatives if there are no items in the list.
                    if (SelectedIndex != -1 && SelectedIndex < ReturnIndices.Count)
                    {
                        // The row position is turned back into the caller's own index through
                        // ReturnIndices, which stays parallel to the column data.
                        cb(ReturnIndices[SelectedIndex]);
                    }
                    else
                    {
                        cb(-1);
                    }
                }

            }
        }

        public void Display()
        {
            if (ColData.Count == 0)
                throw new InvalidOperationException("Columns must be created before displaying.");

            // The parent stops receiving updates while the box is shown. The box is made active
            // and drawable before it is added to ScreenManager.
            myParent.IsActive = false;
            IsActive = DrawScreen = true;
            ScreenManager.AddScreen(this);
        }

        public void AddRow(string[] RowData, int ReturnIndex)
        {
            // Each row must supply exactly one string per column created by CreateColumns. The
            // strings are appended in column order, so all columns keep the same length.
            if (RowData.Length != ColData.Count)
                throw new InvalidOperationException("The number of items passed is not equal to the number of columns");

            for (int i = 0; i < RowData.Length; i++)
            {
                List<string> Data = ColData[i];
                Data.Add(RowData[i]);
            }

            // The return index is stored at the same position as the row, which is how Update maps
            // the selection back to it.
            ReturnIndices.Add(ReturnIndex);

            // The first added row becomes the initial selection.
            if (SelectedIndex == -1)
                SelectedIndex = 0;
        }

        //Pass null to not include a button.
        public void AddButtons(string AText = null, Callback ACall = null, string BText = null, Callback BCall = null, string XText = null, Callback XCall = null, string YText = null, Callback YCall = null)
        {
            // At least one label is required. Each call replaces all four labels and callbacks, so
            // any button left out is removed.
            if (AText == null && BText == null && XText == null && YText == null)
                throw new ArgumentException("All of the strings cannot be null");

            AButtonText = AText;
            BButtonText = BText;
            XButtonText = XText;
            YButtonText = YText;
            APressed = ACall;
            BPressed = BCall;
            XPressed = XCall;
            YPressed = YCall;
        }
    }
}
