using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Managers
{
    /// <summary>
    /// Class to make drawing images easier
    /// </summary>
    public class ClassImageList
    {
        #region Variables
        /// <summary>
        /// Grid sprite sheet: images are numbered left to right, then top to bottom.
        /// </summary>
        private Texture2D Image;
        private int ImageX;
        private int ImageY;
        private int ImageWidth;
        private int ImageHeight;
        #endregion Variables
        #region Constructors
        /// <summary>
        /// Constructor for class which uses all graphics data in a single texture
        /// </summary>
        /// <param name="Texture">Texture containes all the graphics</param>
        /// <param name="ImagesAcross">Number of graphics data across in texture</param>
        /// <param name="ImagesDown">Number of graphics data down in texture</param>
        public ClassImageList(Texture2D Texture, int ImagesAcross, int ImagesDown)
        {
            this.Image = Texture;
            this.ImageX = ImagesAcross;
            this.ImageY = ImagesDown;
            // Integer division: a 256 px texture split 3 across gives 85 px cells and leaves 1 px
            // unused. Zero images across or down throws DivideByZeroException.
            ImageWidth = Texture.Width / ImageX;
            ImageHeight = Texture.Height / ImageY;
        }
        #endregion Constructors

        #region Drawing
        /// <summary>
        /// Draws an image
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch class to draw image with</param>
        /// <param name="ImageNum">Which graphic to draw</param>
        /// <param name="Pos">Where to draw the graphic</param>
        public void DrawImage(SpriteBatch spriteBatch, int ImageNum, Vector2 Pos)
        {
            int x, y;
            // Example with 3 across and 85 px cells: ImageNum 7 is column 1, row 2, so the source
            // starts at (85, 2 × ImageHeight). Numbers past the last cell point below the sheet.
            x = ImageNum % ImageX;
            y = ImageNum / ImageX;
            x = x * ImageWidth;
            y = y * ImageHeight;
            Rectangle r = new Rectangle(x, y, ImageWidth, ImageHeight);
            spriteBatch.Draw(Image, Pos, r, Color.White);
        }
        /// <summary>
        /// Draws an image with a color
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch class to draw image with</param>
        /// <param name="ImageNum">Which graphic to draw</param>
        /// <param name="Pos">Where to draw the graphic</param>
        /// <param name="Clr">What color is the graphic</param>
        public void DrawImage(SpriteBatch spriteBatch, int ImageNum, Vector2 Pos, Color Clr)
        {
            int x, y;
            x = ImageNum % ImageX;
            y = ImageNum / ImageX;
            x = x * ImageWidth;
            y = y * ImageHeight;
            Rectangle r = new Rectangle(x, y, ImageWidth, ImageHeight);
            spriteBatch.Draw(Image, Pos, r, Clr);
        }
        /// <summary>
        /// Draws an image scaled to a smaller size (can not make it bigger)
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch class to draw image with</param>
        /// <param name="ImageNum">Which graphic to draw</param>
        /// <param name="Pos">Where to draw the graphic</param>
        /// <param name="newSize">What size to scale the graphic</param>
        public void DrawImage(SpriteBatch spriteBatch, int ImageNum, Vector2 Pos, Vector2 newSize)
        {
            int x, y;
            x = ImageNum % ImageX;
            y = ImageNum / ImageX;
            x = x * ImageWidth;
            y = y * ImageHeight;
            Rectangle drawFrom = new Rectangle(x, y, ImageWidth, ImageHeight);
            // Centres the new size inside the cell's footprint at Pos. A 64 px cell drawn at 48 px
            // is offset by (64 - 48) / 2 = 8. Sizes are truncated to whole pixels.
            int nextX = (ImageWidth - (int)newSize.X) / 2;
            int nextY = (ImageHeight - ((int)newSize.Y)) / 2;
            Rectangle drawTo = new Rectangle((int)Pos.X + nextX, (int)Pos.Y + nextY, (int)newSize.X, (int)newSize.Y);
            spriteBatch.Draw(Image, drawTo, drawFrom, Color.White);

        }
        /// <summary>
        /// Draws an image scaled to a smaller size (can not make it bigger) with a color
        /// </summary>
        /// <param name="spriteBatch">SpriteBatch class to draw image with</param>
        /// <param name="ImageNum">Which graphic to draw</param>
        /// <param name="Pos">Where to draw the graphic</param>
        /// <param name="newSize">What size to scale the graphic</param>
        /// <param name="Clr">What color is the graphic</param>
        public void DrawImage(SpriteBatch spriteBatch, int ImageNum, Vector2 Pos, Vector2 newSize, Color Clr)
        {
            int x, y;
            x = ImageNum % ImageX;
            y = ImageNum / ImageX;
            x = x * ImageWidth;
            y = y * ImageHeight;
            Rectangle drawFrom = new Rectangle(x, y, ImageWidth, ImageHeight);
            // Same centring as the uncoloured overload; keep the two in step.
            int nextX = (ImageWidth - (int)newSize.X) / 2;
            int nextY = (ImageHeight - ((int)newSize.Y)) / 2;
            Rectangle drawTo = new Rectangle((int)Pos.X + nextX, (int)Pos.Y + nextY, (int)newSize.X, (int)newSize.Y);
            spriteBatch.Draw(Image, drawTo, drawFrom, Clr);
        }
        #endregion Drawing
    }
}
