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
    /// Main Menu system for creating menus
    /// </summary>
    public class MenuItem
    {
        // Name of the Menu Item
        string name;
        
        // Text to display
        string text;

        // Image to display
        Texture2D image;

        // Position
        int x;

        // Position
        int y;

        // Image positions
        int imageX;

        // Image positions
        int imageY;

        // Whether we're the currently selected item
        bool selected;

        // Strings that specifiy the item's neighbors
        string left;

        // Strings that specifiy the item's neighbors
        string right;

        // Strings that specifiy the item's neighbors
        string up;

        // Strings that specifiy the item's neighbors
        string down;

        // Colors we'll need
        Color nonSelect;
        /// <summary>
        /// These are the two ends of the selection glow. Only the red, green and blue channels of
        /// each are used.
        /// </summary>
        Color select1;
        Color select2;

        // Shifting we'll need
        int redShift;
        /// <summary>
        /// The per-channel difference between select2 and select1 is cached by the Select1 and
        /// Select2 setters.
        /// </summary>
        int greenShift;
        int blueShift;
        int shiftDirection;

        // Shift percent we'll need
        float percent;

        // Parent
        Menu parent;

        /// <summary>
        /// Name of the menu item, used for associations
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
        /// <summary>
        /// Changes the Text of the menu item
        /// </summary>
        public string Text
        {
            get
            {
                return text;
            }
            set
            {
                text = value;
            }
        }

        /// <summary>
        /// Changes the image for a menu Item
        /// </summary>
        public Texture2D Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }

        /// <summary>
        /// Set whether the menu item is the currently selected item
        /// </summary>
        public bool Selected
        {
            set
            {
                selected = value;
            }
        }

        /// <summary>
        /// Get/Set the X position of the Text
        /// </summary>
        public int X
        {
            get
            {
                return x;
            }
            set
            {
                x = value;
            }
        }

        /// <summary>
        /// Get/Set the Y position of the text
        /// </summary>
        public int Y
        {
            get
            {
                return y;
            }
            set
            {
                y = value;
            }
        }

        /// <summary>
        /// Get/Set the X position of the Image
        /// </summary>
        public int ImageX
        {
            get
            {
                return imageX;
            }
            set
            {
                imageX = value;
            }
        }

        /// <summary>
        /// Get/Set the Y position of the Image
        /// </summary>
        public int ImageY
        {
            get
            {
                return imageY;
            }
            set
            {
                imageY = value;
            }
        }

        /// <summary>
        /// Get/Set the Name of the entry to the left
        /// </summary>
        public string Left
        {
            get
            {
                return left;
            }
            set
            {
                left = value;
            }
        }

        /// <summary>
        /// Get/Set the Name of the entry to the right
        /// </summary>
        public string Right
        {
            get
            {
                return right;
            }
            set
            {
                right = value;
            }
        }

        /// <summary>
        /// Get/Set the Name of the entry that is up
        /// </summary>
        public string Up
        {
            get
            {
                return up;
            }
            set
            {
                up = value;
            }
        }

        /// <summary>
        /// Get/Set the Name of the entry that is down
        /// </summary>
        public string Down
        {
            get
            {
                return down;
            }
            set
            {
                down = value;
            }
        }

        /// <summary>
        /// Set the Bleach Factor for the Non-Selected state
        /// </summary>
        public Color NonSelect
        {
            set
            {
                nonSelect = value;
            }
        }

        /// <summary>
        /// Set the 1st shade for glowing color
        /// </summary>
        public Color Select1
        {
            set
            {
                select1 = value;
                // Shifts are taken as select2 minus select1 and may be negative (range -255 to
                // 255). Both setters recompute them, so the two shades can be assigned in either
                // order.
                redShift = select2.R - select1.R;
                greenShift = select2.G - select1.G;
                blueShift = select2.B - select1.B;
            }
        }

        /// <summary>
        /// Set the 2nd shade for glowing color
        /// </summary>
        public Color Select2
        {
            set
            {
                select2 = value;
                redShift = select2.R - select1.R;
                greenShift = select2.G - select1.G;
                blueShift = select2.B - select1.B;
            }
        }

        /// <summary>
        /// Constructor for a MenuItem
        /// </summary>
        /// <param name="Parent">Menu Parent</param>
        public MenuItem(Menu Parent)
        {
            parent = Parent;
            // The first shade is written to the field directly, then Select2 goes through its
            // setter so the shifts are worked out once with both shades in place. With Black and
            // White, every shift is 255.
            select1 = Color.Black;
            Select2 = Color.White;
        }

        /// <summary>
        /// Update function for the MenuItem
        /// </summary>
        /// <param name="gameTime">gameTime Params</param>
        public void Update(GameTime gameTime)
        {
            // Don't do anything if we're not selected
            if (!selected)
                return;

            // Direction 0 glows from select1 toward select2 and direction 1 glows back. The field
            // starts at 0, so the first glow always heads toward select2.
            switch (shiftDirection)
            {
                case 0:
                    // Percent moves 100 per second, so a full sweep takes one second. A 16 ms
                    // frame adds 1.6.
                    percent += (float)gameTime.ElapsedGameTime.TotalMilliseconds * 100 / 1000;

                    // Clamping keeps percent within 0 to 100, so the colour mix never passes
                    // either shade.
                    if (percent >= 100.0f)
                    {
                        percent = 100.0f;
                        shiftDirection = 1;
                        return;
                    }
                    break;
                // While the item is not selected, Update returns early and percent stays where it
                // was. The glow picks up from that point on the next selection.
                case 1:
                    percent -= (float)gameTime.ElapsedGameTime.TotalMilliseconds * 100 / 1000;

                    if (percent <= 0.0f)
                    {
                        percent = 0.0f;
                        shiftDirection = 0;
                    }

                    break;
            }
        }

        /// <summary>
        /// Draw the MenuItem
        /// </summary>
        public void Draw()
        {
            SpriteBatch spriteBatch = ScreenManager.spriteBatch;
            // A new Color starts with every channel at zero, including alpha, so the selected
            // branch must set all four channels.
            Color C = new Color();

            // Check for text-based items or image-based items
            if (text != "")
            {
                // Determine color to display
                if (selected)
                {
                    // The result always lies between the two shades, so the byte cast never wraps,
                    // but the fraction is cut off. For example, 0 + 255 * 50 / 100 = 127.5 becomes
                    // 127.
                    C.R = (byte)(select1.R + (redShift * percent / 100.0f));
                    C.G = (byte)(select1.G + (greenShift * percent / 100.0f));
                    C.B = (byte)(select1.B + (blueShift * percent / 100.0f));
                    // Alpha is fixed to fully opaque. The glow only mixes red, green and blue.
                    C.A = 255;
                }
                else
                    C = nonSelect;

                // Draw the text
                spriteBatch.DrawString(parent.ItemFont, text, new Vector2(x, y), C);
            }
            else
            {
                // Draw the image
                if (image != null)
                    spriteBatch.Draw(image, new Vector2(imageX, imageY), Color.White);
            }
        }
    }
}
