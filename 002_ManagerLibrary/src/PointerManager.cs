/*
 * Holds named pointer images with hot spots, tracks one pointer position and draws the selected
 * image there. Initialize must run before anything else: it creates the table and the "null"
 * entry, which has no image, so selecting it makes drawing do nothing. AddPointer loads textures
 * through the game's content manager, PointerName picks one, and MovePointer, SetPointer or
 * Position change where it is drawn.
 */
using System.Collections.Generic;
namespace Managers
{
    public static class Pointer
    {
        private struct PointerData
        {
            public Microsoft.Xna.Framework.Graphics.Texture2D Image;
            public Microsoft.Xna.Framework.Vector2 HotSpot;
        }
        private static Dictionary<string, PointerData> Pointers;
        private static PointerData CurrPointer;
        private static Microsoft.Xna.Framework.Vector2 PointerPos;
        public static Microsoft.Xna.Framework.Vector2 Position
        {
            get { return PointerPos; }
            set { PointerPos = value; }
        }
        public static string PointerName
        {
            set
            {
                // An unknown name falls back to the "null" entry, hiding the pointer rather than
                // keeping the previous image.
                if (Pointers.ContainsKey(value))
                {
                    CurrPointer = Pointers[value];
                }
                else { CurrPointer = Pointers["null"]; }
            }
        }
        public static void Initialize()
        {
            Pointers = new Dictionary<string, PointerData>();
            PointerData p = new PointerData();
            p.Image = null;
            p.HotSpot = new Microsoft.Xna.Framework.Vector2(0, 0);
            Pointers.Add("null", p);
            CurrPointer = p;
        }
        public static void DrawPointer()
        {
            if (CurrPointer.Image == null) { return; }
            // Opens and closes its own batch; the overload below expects the caller's batch to be
            // begun already.
            ScreenManager.spriteBatch.Begin();
            DrawPointer(ScreenManager.spriteBatch);
            ScreenManager.spriteBatch.End();
        }
        public static void DrawPointer(Microsoft.Xna.Framework.Graphics.SpriteBatch spriteBatch)
        {
            if (CurrPointer.Image == null) { return; }
            // Subtracting the hot spot puts that pixel of the image on the position: hot spot
            // (8,8) at (100,50) draws the image's corner at (92,42).
            spriteBatch.Draw(CurrPointer.Image, PointerPos-CurrPointer.HotSpot, Microsoft.Xna.Framework.Color.White);
        }
        public static void MovePointer(Microsoft.Xna.Framework.Vector2 RelativePos)
        {
            PointerPos += RelativePos;
            Microsoft.Xna.Framework.Graphics.Viewport VP = ScreenManager.graphManager.Viewport;
            // Only relative moves are clamped to the title-safe area; SetPointer and the Position
            // setter place the pointer anywhere.
            if (PointerPos.X < VP.TitleSafeArea.Left) { PointerPos.X = VP.TitleSafeArea.Left; }
            if (PointerPos.X > VP.TitleSafeArea.Right) { PointerPos.X = VP.TitleSafeArea.Right; }
            if (PointerPos.Y < VP.TitleSafeArea.Top) { PointerPos.Y = VP.TitleSafeArea.Top; }
            if (PointerPos.Y > VP.TitleSafeArea.Bottom) { PointerPos.Y = VP.TitleSafeArea.Bottom; }
        }
        public static void SetPointer(Microsoft.Xna.Framework.Vector2 Pos)
        {
            PointerPos = Pos;
        }
        public static void AddPointer(string ResourceName, string PointerName, Microsoft.Xna.Framework.Vector2 HotSpot)
        {
            PointerData P = new PointerData();
            P.HotSpot = HotSpot;
            P.Image = ScreenManager.game.Content.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(ResourceName);
            // Dictionary.Add throws for a name already present, including "null".
            Pointers.Add(PointerName, P);                
        }
    }
}
