/*
 * Holds state that screens share as static fields: the four players, the controlling pad, the
 * screen-edge Adjust value, the tutorial and debug flags, the shared fonts and tiles, and one
 * random generator. SetupPlayers fills the player array and reads ScreenManager's input manager,
 * so it must run after a current pad has been chosen. ReadAdjust and WriteAdjust store Adjust in a
 * three-line text format headed by the version, and DieRoll and Random draw from the shared rnd.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Managers;
using System.IO;

namespace Element
{
    public class GameGlobals
    {
        public static short MAJORVERSION = 1;
        public static short MINORVERSION = 2;
        public static PlayerIndex ControllingPlayer;
        public static GamePlayer[] Players = new GamePlayer[4];
        public static int Adjust = 0;              //Adjust the screen bounds to edge of TV
        public static bool Updated = false;
        public static string UpdatedInfo = "";
        public static bool W_SHOW = true;
        public static bool W_HIDE = false;
        public static bool DebugOn = false;                   // Debug mode
        public static string DebugOut = "";                   // Debug output string

        public static bool Tutorial = false;

        public static ClassImageList Tiles;                    //Set tiles image
        public static System.Random rnd = new System.Random();

        public static SpriteFont fnt;
        public static SpriteFont largerFnt;
        public static void SetupPlayers()
        {
            for (int i = 0; i < 4; i++)
            {
                Players[i] = new GamePlayer((PlayerIndex)i);
                // x is 0 for players 0 and 1 and 1040 for players 2 and 3, while y is 0 for
                // players 0 and 3 and 360 for players 1 and 2. The boxes therefore go top-left,
                // bottom-left, bottom-right and top-right; for example, i = 2 gives (1040, 360).
                Players[i].InfoPos = new Vector2(i < 2 ? 0 : 1040, i % 3 == 0 ? 0 : 360);
            }
            // The player at the input manager's current pad index is marked PLAYER_AI here.
            // Callers that need that player human, such as MainMenu's trial path, set Type again
            // afterwards.
            Players[(int)ScreenManager.inputManager.CurrentPlayer].Type = GamePlayer.PLAYER_AI;
            Players[0].PieceColor = Color.Turquoise;
            Players[1].PieceColor = Color.Wheat;
            Players[2].PieceColor = Color.Yellow;
            Players[3].PieceColor = Color.SpringGreen;
        }
        /// <summary>
        /// Sums Die rolls of 1 to Sides each, so DieRoll(2, 6) gives 2 to 12; a Die of zero or less
        /// returns 0.
        /// </summary>
        public static int DieRoll(int Die, int Sides)
        {
            int result = 0;                                         //first clear the die roll result

            for (int a = 0; a < Die; a++)
            {
                result += GameGlobals.rnd.Next(Sides) + 1;          //roll each die and combine for total
            }

            return result;                                         //send back the results
        }
        /// <summary>
        /// Max is exclusive, so Random(6) gives 0 to 5; the two-argument overload likewise never
        /// returns Max.
        /// </summary>
        public static int Random(int Max)
        {
            return rnd.Next(Max);         //just a simple call to this method grabs a random number
        }
        public static int Random(int Min, int Max)
        {
            return rnd.Next(Min, Max);
        }
        public static int Min(int a, int b)
        {
            if (a < b)
                return a;
            return b;
        }

        /// <summary>
        /// Returns a negative, zero or positive value, like a comparer: the major difference when
        /// the majors differ, otherwise the minor difference. For example, file 1.1 against needed
        /// 1.2 gives -1.
        /// </summary>
        public static int VersionCompare(short FileMajorVersion, short FileMinorVersion, short NeededMajorVersion, short NeededMinorVersion)
        {
            if (FileMajorVersion != NeededMajorVersion)
                return FileMajorVersion - NeededMajorVersion;
            return FileMinorVersion - NeededMinorVersion;
        }
        public static void MsgBox(string Message, Managers.Screen Parent)
        {
            ClassMessageBox MessageBox = new ClassMessageBox(new Rectangle(200, 200, 300, 300), Message, Color.Yellow,
                Color.Brown, ClassMessageBox.MB_OK, Parent, null, null);
            ScreenManager.AddScreen(MessageBox);
        }

        /// <summary>
        /// Reads the three lines that WriteAdjust writes, in the same order: major, minor, then
        /// Adjust. A file from an older version sets Updated, for example 1.1 against the current
        /// 1.2. int.Parse throws on a missing or non-numeric line.
        /// </summary>
        public static void ReadAdjust(StreamReader sr)
        {
            int filemajor = int.Parse(sr.ReadLine());
            int fileminor = int.Parse(sr.ReadLine());
            if (filemajor < MAJORVERSION || filemajor == MAJORVERSION && fileminor < MINORVERSION)
                Updated = true;
            Adjust = int.Parse(sr.ReadLine());
        }

        public static void WriteAdjust(StreamWriter sw)
        {
            sw.WriteLine(MAJORVERSION);
            sw.WriteLine(MINORVERSION);
            sw.WriteLine(Adjust);
        }
        public static void DebugOutput(SpriteBatch sb)
        {
            // The text's measured height is subtracted from the 720-pixel frame height, so its
            // last line sits on the bottom edge and multi-line output grows upward.
            int y = (int)(720 - fnt.MeasureString(DebugOut).Y);

            sb.Begin();
            sb.DrawString(fnt, DebugOut, new Vector2(0, y), Color.LightGreen);
            sb.End();
        }
    }
}
