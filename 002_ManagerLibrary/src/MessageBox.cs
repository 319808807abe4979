using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Managers
{
    /// <summary>
    /// Class for creating and having a message box to the player.
    /// </summary>
    public class ClassMessageBox : Screen
    {
        /// <summary>
        /// OK Button
        /// </summary>
        public const int MB_OK = 0x01;

        /// <summary>
        /// Cancel Button
        /// </summary>
        public const int MB_CANCEL = 0x02;

        /// <summary>
        /// Yes Button
        /// </summary>
        public const int MB_YES = 0x04;

        /// <summary>
        /// No Button
        /// </summary>
        public const int MB_NO = 0x08;

        /// <summary>
        /// OK and Cancel buttons
        /// </summary>
        public const int MB_OKCANCEL = (MB_OK | MB_CANCEL);

        /// <summary>
        /// Yes and No buttons
        /// </summary>
        public const int MB_YESNO = (MB_YES | MB_NO);

        // Pictures for the main MessageBox (borders and stuff)
        Texture2D UL;
        Texture2D UR;
        Texture2D LL;
        Texture2D LR;
        Texture2D LS;
        Texture2D TS;
        Texture2D RS;
        Texture2D BS;
        Texture2D MID;
        // Button Pictures
        Texture2D AButton;
        Texture2D BButton;
        // Picture Locations
        Vector2 ULPos;
        Vector2 URPos;
        Vector2 LLPos;
        Vector2 LRPos;
        Vector2 AButtonPos;
        Vector2 BButtonPos;
        Vector2 AButtonTextPos;
        Vector2 BButtonTextPos;
        // Button Texts
        string AButtonText;
        string BButtonText;
        // Positions of Border Rectangles for Draw
        Rectangle UpperRect;
        Rectangle LowerRect;
        Rectangle LeftRect;
        Rectangle RightRect;
        Rectangle MidRect;

        // Colors of everything
        Color Clr;
        Color Fore;
        // Dialog Flags (set in the constructor to determine buttons, essentially)
        int Flags;

        /// <summary>
        /// The Delegate for the buttons
        /// </summary>
        public delegate void Callback();
        /// <summary>
        /// The actual button delegate
        /// </summary>
        Callback APressed;
        Callback BPressed;

        // Various Text details
        int LineWidth;
        int LineHeight;
        Vector2 LocalPos;
        SpriteFont Font;

        // Message Queue
        List<string> Message = new List<string>();
        List<Vector2> MsgPos = new List<Vector2>();
        List<Color> MsgColor = new List<Color>();

        // Image Queue
        List<Texture2D> Images = new List<Texture2D>();
        List<Vector2> ImagePos = new List<Vector2>();

        // Indexed Image Queue (pictures from imagelists)
        List<int> ImageIndices = new List<int>();
        List<ClassImageList> ImageLists = new List<ClassImageList>();
        List<Vector2> IndexImagePos = new List<Vector2>();


        //////////////////////////////////////////////////////////
        ///  Constructor
        /////////////////////////////////////////////////////////
        public ClassMessageBox(Rectangle Pos, string Msg, Color ForeColor, Color BackColor, int DlgFlags, Screen Parent,
                        SpriteFont fnt, Callback YesOkCallback = null, Callback NoCancelCallback = null)
        {
            // Load Pictures
            UL = PictureManager.GetPicture("UpperLeft");
            UR = PictureManager.GetPicture("UpperRight");
            LL = PictureManager.GetPicture("LowerLeft");
            LR = PictureManager.GetPicture("LowerRight");
            MID = PictureManager.GetPicture("Fade");
            TS = PictureManager.GetPicture("TopSide");
            LS = PictureManager.GetPicture("LeftSide");
            RS = PictureManager.GetPicture("RightSide");
            BS = PictureManager.GetPicture("BottomSide");

            // Button Pictures
            AButton = PictureManager.GetPicture("A");
            BButton = PictureManager.GetPicture("B");

            // Set the position of the corners of the main dialog box
            ULPos = new Vector2(Pos.X - 5, Pos.Y - 5);
            URPos = new Vector2(Pos.X + Pos.Width, Pos.Y - 5);
            LLPos = new Vector2(Pos.X - 5, Pos.Y + Pos.Height);
            LRPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height);

            // Set the position of the borders and mid "fill" rectangles
            MidRect = Pos;
            UpperRect = new Rectangle(Pos.X, Pos.Y - 5, Pos.Width, 5);
            LowerRect = new Rectangle(Pos.X, Pos.Y + Pos.Height, Pos.Width, 5);
            LeftRect = new Rectangle(Pos.X - 5, Pos.Y, 5, Pos.Height);
            RightRect = new Rectangle(Pos.X + Pos.Width, Pos.Y, 5, Pos.Height);

            Font = fnt;

            // Set the length of the available drawing space for text (talking about word wrap here)
            LineWidth = Pos.Width;

            // Find out how high the lines need to be
            LineHeight = (int)Font.MeasureString("Ay").Y;

            // Set the Colors
            Clr = BackColor;
            Fore = ForeColor;

            // Split and Load the Original message
            if (Msg != null)
                AddSplitMessage(Msg, new Vector2(), Fore);

            // Set the Callbacks
            APressed = YesOkCallback;
            BPressed = NoCancelCallback;

            // Set the Flags
            Flags = DlgFlags;

            // Button Positions and Text (well, positions for text for each button)
            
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
                AButtonPos = new Vector2(0, 0);

            // The B slot always sits at the right. No takes precedence over Cancel, just as Yes
            // takes precedence over OK for the A slot on the left.
            if ((Flags & MB_NO) != 0)
            {
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "No";
                // The button is right-aligned to the box. Worked example: right edge 300 and "No"
                // 20 pixels wide give X = 300 - (20 + 32) = 248, with the text at 280.
                BButtonPos.X -= Font.MeasureString(BButtonText).X + 32;
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else if ((Flags & MB_CANCEL) != 0)
            {
                BButtonPos = new Vector2(Pos.X + Pos.Width, Pos.Y + Pos.Height - 32);
                BButtonText = "Cancel";
                BButtonPos.X -= Font.MeasureString(BButtonText).X + 32;
                BButtonTextPos = new Vector2(BButtonPos.X + 32, BButtonPos.Y);
            }
            else
                BButtonPos = new Vector2(0, 0);

            // Activate the Screen
            IsActive = true;
            DrawScreen = true;

            // Set the PreviousScreen and make the Parent inactive, then add this screen to the list
            // Now, all Input events will get handled here
            Parent.IsActive = false;
            PreviousScreen = Parent;
            ScreenManager.AddScreen(this);
        }

        /// <summary>
        /// Splits a string into substrings based on the LineWidth and adds it to the message queue
        /// </summary>
        /// <param name="Msg">Message to add</param>
        /// <param name="Pos">Starting Position</param>
        /// <param name="Clr">Color to Draw the String with</param>
        private void AddSplitMessage(string Msg, Vector2 Pos, Color Clr)
        {
            // LocalPos is a field, so the Y it reaches carries across the recursive calls below.
            // Each newline-separated part continues under the previous one. With "a\nb" and a
            // LineHeight of 20, "a" goes at Y 0 and "b" at Y 20. An empty part, as in "a\n\nb",
            // still adds an empty line and advances Y.
            LocalPos = Pos;

            if (Msg.Contains("\n"))
            {
                string[] lines = Msg.Split(new char[] { '\n' });
                int k;

                for (k = 0; k < lines.Length; k++)
                    AddSplitMessage(lines[k], LocalPos, Clr);

                return;
            }

            // Create and prepare the new string
            StringBuilder output = new StringBuilder(50);
            string[] words = Msg.Split(' ');

            // Setup the indices, line length, and r-hand word length
            int length = (int)Font.MeasureString(words[0]).X;
            int i = 0;
            int rWord = 0;
            int space = (int)Font.MeasureString(" ").X;

            while (i < words.Length)
            {
                // Every line starts with the next word
                output.Append(words[i++]);
                if (i < words.Length)
                    rWord = (int)Font.MeasureString(words[i]).X;

                // What to do if the next word will fit on the same line
                while (i < words.Length && length + space + rWord < LineWidth)
                {
                    output.Append(" ");
                    output.Append(words[i++]);
                    length += space + rWord;
                    if (i < words.Length)
                        rWord = (int)Font.MeasureString(words[i]).X;
                }

                // Otherwise add the string and go on (and change the indices in the process)
                AddString(output.ToString(), LocalPos, Clr);
                LocalPos.Y += LineHeight;
                output.Length = 0;
                // The next line starts with the word whose width was just measured, so its width
                // becomes the starting length.
                length = rWord;
            }
        }

        /// <summary>
        /// Adds a Message to the Message Queue
        /// </summary>
        /// <param name="ToAdd">The Message to add</param>
        private void AddString(string ToAdd, Vector2 Pos, Color Clr)
        {
            Message.Add(ToAdd);
            // Positions are stored absolute by adding the MidRect origin. Callers pass positions
            // relative to the box interior.
            MsgPos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
            MsgColor.Add(Clr);
        }

        /// <summary>
        /// Get's the next available Y position where to draw a line of text
        /// </summary>
        /// <returns>int representing the position on the Y axis</returns>
        public int GetNextY()
        {
            int MaxY = 0;
            foreach (Vector2 v in MsgPos)
                if (v.Y > MaxY)
                    MaxY = (int)v.Y;

            // The result is relative to the box, ready to pass back to AddMessage. Worked example:
            // MidRect.Y 100, lowest line at Y 140 and LineHeight 20 return 60. With no lines at
            // all, MaxY stays 0 and the result is LineHeight - MidRect.Y.
            return MaxY + LineHeight - MidRect.Y;
        }

        /// <summary>
        /// Adds a image to the message queue
        /// </summary>
        /// <param name="Pic">The image</param>
        /// <param name="Loc">The position to start drawing the image</param>
        public void AddImage(Texture2D Pic, Vector2 Loc)
        {
            Images.Add(Pic);
            ImagePos.Add(Loc + new Vector2(MidRect.X, MidRect.Y));
        }

        /// <summary>
        /// Adds a image from an ImageList to the Message Queue
        /// </summary>
        /// <param name="IList">The ImageList</param>
        /// <param name="IIndex">The Index of the image</param>
        /// <param name="Pos">The position where to draw the image</param>
        public void AddIndexedImage(ClassImageList IList, int IIndex, Vector2 Pos)
        {
            ImageLists.Add(IList);
            ImageIndices.Add(IIndex);
            IndexImagePos.Add(Pos + new Vector2(MidRect.X, MidRect.Y));
        }

        /// <summary>
        /// Adds a message to the bottom of the MessageBox
        /// </summary>
        /// <param name="Add"></param>
        /// <param name="Pos"></param>
        /// <param name="Clr"></param>
        public void AddMessage(string Add, Vector2 Pos, Color Clr)
        {
            // Wrapping measures against the full LineWidth whatever Pos.X is.
            AddSplitMessage(Add, Pos, Clr);
        }

        /// <summary>
        /// Draw override to draw the MessageBox
        /// </summary>
        /// <param name="gameTime">gameTime params</param>
        public override void Draw(GameTime gameTime)
        {
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            spriteBatch.Begin();

            // Draw out the backgrounds
            spriteBatch.Draw(UL, ULPos, Clr);
            spriteBatch.Draw(UR, URPos, Clr);
            spriteBatch.Draw(LL, LLPos, Clr);
            spriteBatch.Draw(LR, LRPos, Clr);

            spriteBatch.Draw(TS, UpperRect, Clr);
            spriteBatch.Draw(RS, RightRect, Clr);
            spriteBatch.Draw(BS, LowerRect, Clr);
            spriteBatch.Draw(LS, LeftRect, Clr);
            spriteBatch.Draw(MID, MidRect, Clr);

            // Draw the images
            for (int i = 0; i < Images.Count; i++)
                spriteBatch.Draw(Images[i], ImagePos[i], Color.White);

            // Draw the index images
            for (int j = 0; j < ImageLists.Count; j++)
                ImageLists[j].DrawImage(spriteBatch, ImageIndices[j], IndexImagePos[j]);

            // Draw the message
            for (int i = 0; i < Message.Count; i++)
                spriteBatch.DrawString(Font, Message[i], MsgPos[i], MsgColor[i]);

            // Draw the buttons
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

        /// <summary>
        /// Updates the Screen and continues to (hopefully) deal with input
        /// </summary>
        /// <param name="gameTime">gameTime Params</param>
        public override void Update(GameTime gameTime)
        {
            bool buttonPressed = false;
            Callback FunctionPointer = null;

            // Make sure we're still active
            base.Update(gameTime);

            if (!IsActive)
                return;

            // Get the Input Manager and check for events
            InputManager InpManager = ScreenManager.inputManager;

            // Check for button A
            if (AButtonPos != Vector2.Zero && InpManager.GPPressed(Buttons.A))
            {
                buttonPressed = true;
                FunctionPointer = APressed;
            }

            // Check for button B
            else if (BButtonPos != Vector2.Zero && InpManager.GPPressed(Buttons.B))
            {
                buttonPressed = true;
                FunctionPointer = BPressed;
            }

            // If we need to do stuff, do it
            if (buttonPressed)
            {
                // GoPrevious runs before the callback, so the callback runs after that switch. A
                // null callback just closes the box.
                GoPrevious();
                if (FunctionPointer != null)
                    FunctionPointer();
            }
        }
    }
}
