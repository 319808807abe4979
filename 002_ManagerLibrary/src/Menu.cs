using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Managers
{
    /// <summary>
    /// Abstract base class used to make custom menus
    /// </summary>
    public abstract class Menu : Screen
    {
        protected Game game;

        SpriteFont fnt;
        string name;
        string title;
        Vector2 position;
        Color titleColor;
        Color nonSelectColor;
        Color selectColor1;
        Color selectColor2;
        Color bGColor;
        Texture2D bGImage;
        SpriteFont titleFnt;
        protected List<MenuItem> Items;
        MenuItem selectedItem;
        int selectButton, cancelButton;

        /// <summary>
        /// Sets the button that on the controller that will select menu items
        /// </summary>
        public Buttons SelectButton { set { selectButton = (int)value; } }

        /// <summary>
        /// Sets the button that on the controller that will "go back" from conformation menus
        /// </summary>
        public Buttons CancelButton { set { cancelButton = (int)value; } }

        /// <summary>
        /// Called when a menu item has been selected
        /// </summary>
        /// <param name="Selected">Menu item that was selected</param>
        public abstract void ItemSelected(MenuItem Selected);

        /// <summary>
        /// Called when menu has been cancelled
        /// </summary>
        public abstract void MenuCancel();

        /// <summary>
        /// Gets or sets the item that is currently selected in this menu
        /// </summary>
        public MenuItem SelectedItem
        {
            get { return selectedItem; }
            set { selectedItem = value; }
        }

        /// <summary>
        /// Gets or sets the font used for the menu items
        /// </summary>
        public SpriteFont ItemFont
        {
            get { return fnt; }
            set { fnt = value; }
        }

        /// <summary>
        /// Sets the font used for the title of the menu
        /// </summary>
        public SpriteFont TitleFnt { set { titleFnt = value; } }

        /// <summary>
        /// Gets or sets the name of the menu
        /// </summary>
        public String Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Gets or sets the title of the menu
        /// </summary>
        public String Title
        {
            get { return title; }
            set { title = value; }
        }

        /// <summary>
        /// Gets or sets the color of the title of the menu
        /// </summary>
        public Color TitleColor
        {
            get { return titleColor; }
            set { titleColor = value; }
        }

        /// <summary>
        /// Gets or sets the color of non-selected menu 
        /// </summary>
        public Color NonSelectColor
        {
            get { return nonSelectColor; }
            set { nonSelectColor=value; }
        }

        /// <summary>
        /// Gets or sets the color of selected menu items
        /// </summary>
        public Color SelectColor1
        {
            get { return selectColor1; }
            set { selectColor1=value; }
        }

        /// <summary>
        /// Gets or sets the color of selected menu items
        /// </summary>
        public Color SelectColor2
        {
            get { return selectColor2; }
            set { selectColor2 = value; }
        }

        /// <summary>
        /// Gets or sets the background color of the menu
        /// </summary>
        public Color BGColor
        {
            get { return bGColor; }
            set { bGColor = value; }
        }

        /// <summary>
        /// Gets or sets the background image of the menu
        /// </summary>
        public Texture2D BGImage
        {
            get { return bGImage; }
            set { bGImage = value; }
        }

        /// <summary>
        /// Sets the name of the font used for the title of the menu
        /// </summary>
        public string TitleFontName { set { titleFnt = game.Content.Load<SpriteFont>(value); } }

        /// <summary>
        /// Sets the name of the font used for the menu items
        /// </summary>
        public String ItemFontName { set { fnt = game.Content.Load<SpriteFont>(value); } }

        /// <summary>
        /// Sets the font used for the title of the menu
        /// </summary>
        public SpriteFont TitleFont { set { titleFnt = value; } }

        /// <summary>
        /// Sets the font used for the menu items
        /// </summary>
        public SpriteFont Font { set { fnt = value; } }

        /// <summary>
        /// Base constructor for the menu, sets some objects and sets up the items
        /// </summary>
        public Menu()
        {
            // The game is captured once here, so ScreenManager.game must be set before any menu is
            // built. TitleFontName, ItemFontName and CenterTitle all go through it.
            game = ScreenManager.game;
            position = new Vector2(0, 0);
            Items = new List<MenuItem>();
            // -1 means no button is bound, and Update then skips that check. Set SelectButton and
            // CancelButton to make the menu respond to select or cancel.
            selectButton = -1;
            cancelButton = -1;
        }

        /// <summary>
        /// Constructor for the Menu, sets some objects and sets up the items
        /// </summary>
        /// <param name="TitleFontName">Name of the font to be used for the title of the menu</param>
        /// <param name="ItemFontName">Name of the font to be used for menu items</param>
        public Menu(String TitleFontName, String ItemFontName)
        {
            game = ScreenManager.game;
            position = new Vector2(0, 0);

            fnt = game.Content.Load<SpriteFont>(ItemFontName);
            titleFnt = game.Content.Load<SpriteFont>(TitleFontName);

            Items = new List<MenuItem>();
            selectButton = -1;
            cancelButton = -1;
        }

        /// <summary>
        /// Center the title on the screen
        /// </summary>
        /// <param name="Y">Y offset of the current Safe Area</param>
        public void CenterTitle(int Y)
        {
            int x;
            Viewport vp = game.GraphicsDevice.Viewport;
            // Worked example: a 1280-wide viewport and a 200-pixel title give x = 640 - 100 = 540.
            // titleFnt and title must both be set before this call.
            x = (int)((vp.Width / 2) - (titleFnt.MeasureString(title).X / 2));

            // Y is relative to the top of the title-safe area, not to the top of the viewport.
            position = new Vector2(x, Y + game.GraphicsDevice.Viewport.TitleSafeArea.Top);
        }

        /// <summary>
        /// Add a new text item to the menu
        /// </summary>
        /// <param name="name">Name of the menu item</param>
        /// <param name="text">Text to be displayed</param>
        /// <param name="Up">Up menu link</param>
        /// <param name="Down">Down menu link</param>
        /// <param name="Left">Left menu link</param>
        /// <param name="Right">Right menu link</param>
        /// <param name="x">x screen coord of item</param>
        /// <param name="y">y screen coord of item</param>
        public void AddItem(String name, String text, String Up, String Down,
            String Left, String Right, int x, int y)
        {
            MenuItem newItem = new MenuItem(this);
            newItem.Name = name;
            newItem.Text = text;
            newItem.X = x;
            newItem.Y = y;
            newItem.Up = Up;
            newItem.Down = Down;
            newItem.Left = Left;
            newItem.Right = Right;
            // Color is a struct, so the item gets the colours as they are now. Changing the menu
            // colours later does not reach items already added.
            newItem.NonSelect = nonSelectColor;
            newItem.Select1 = selectColor1;
            newItem.Select2 = selectColor2;
            Items.Add(newItem);
        }

        /// <summary>
        /// Add a new graphic item to the menu
        /// </summary>
        /// <param name="name">Name of the menu item</param>
        /// <param name="pic">Image to be displayed</param>
        /// <param name="Up">Up menu link</param>
        /// <param name="Down">Down menu link</param>
        /// <param name="Left">Left menu link</param>
        /// <param name="Right">Right menu link</param>
        /// <param name="x">x screen coord of item</param>
        /// <param name="y">y screen coord of item</param>
        public void AddGraphicItem(string name, Texture2D pic, string Up, string Down,
            string Left, string Right, int x, int y)
        {
            MenuItem newItem = new MenuItem(this);
            newItem.Name = name;
            // Graphic items get no colours and position their image through ImageX and ImageY
            // instead of X and Y.
            newItem.Text = "";
            newItem.Image = pic;
            newItem.ImageX = x;
            newItem.ImageY = y;
            newItem.Up = Up;
            newItem.Down = Down;
            newItem.Left = Left;
            newItem.Right = Right;
            Items.Add(newItem);
        }

        /// <summary>
        /// Sets which item is currently selected
        /// </summary>
        /// <param name="name">Name of menu item to select</param>
        public void SetSelected(string name)
        {
            // An empty link name means there is no neighbour that way, and the selection stays
            // put. A name that matches no item clears every item's Selected flag but leaves
            // selectedItem on its old item. With duplicate names, every match is flagged Selected
            // and the last one becomes selectedItem.
            if (name == "") return;

            foreach (MenuItem mi in Items)
            {
                if (mi.Name == name)
                {
                    mi.Selected = true;
                    selectedItem = mi;
                }
                else
                    mi.Selected = false;
            }
        }

        /// <summary>
        /// Updates the menu based on which item is selected and user input
        /// </summary>
        /// <param name="gameTime">GameTime of the screen</param>
        public override void Update(GameTime gameTime)
        {
            if (!IsActive) return;

            InputManager inpMan = ScreenManager.inputManager;

            // Update reads selectedItem without a null check, so SetSelected must have matched an
            // item before an active menu updates. Each direction moves from the result of the one
            // before it, so Down and Right pressed together in one frame move Down, then Right.
            if (inpMan.GPDown()) SetSelected(selectedItem.Down);
            if (inpMan.GPUp()) SetSelected(selectedItem.Up);
            if (inpMan.GPLeft()) SetSelected(selectedItem.Left);
            if (inpMan.GPRight()) SetSelected(selectedItem.Right);

            // Select and cancel fire before the items run their own Update for this frame.
            if (selectButton != -1)
                if (inpMan.GPPressed((Buttons)selectButton))
                    ItemSelected(selectedItem);
            if (cancelButton != -1)
                if (inpMan.GPPressed((Buttons)cancelButton))
                    MenuCancel();
            foreach (MenuItem mi in Items)
                mi.Update(gameTime);

            base.Update(gameTime);
        }

        /// <summary>
        /// Draws the menu without clearing the screen (for opening menus)
        /// </summary>
        /// <param name="gameTime">GameTime of the Screen</param>
        public void DrawNoClear(GameTime gameTime)
        {
            // Nothing is cleared and no background is drawn, so the title and items are laid over
            // whatever is already on screen.
            if (!DrawScreen) return;
            ScreenManager.spriteBatch.Begin();

            ScreenManager.spriteBatch.DrawString(titleFnt, title, position, titleColor);
            foreach (MenuItem mi in Items)
            {
                mi.Draw();
            }

            ScreenManager.spriteBatch.End();
        }

        /// <summary>
        /// Draws the menu and clears the screen
        /// </summary>
        /// <param name="gameTime">GameTime of the screen</param>
        public override void Draw(GameTime gameTime)
        {
            if (!DrawScreen) return;
           // The clear happens outside the batch. The background image is drawn first and
           // stretched to the full viewport so the title and items paint over it.
           game.GraphicsDevice.Clear(bGColor);

            ScreenManager.spriteBatch.Begin();
            if (bGImage != null)
            {
                ScreenManager.spriteBatch.Draw(bGImage, new Rectangle(0, 0, game.GraphicsDevice.Viewport.Width,
                        game.GraphicsDevice.Viewport.Height),
                    Color.White);
            }

            ScreenManager.spriteBatch.DrawString(titleFnt, title, position, titleColor);
            foreach (MenuItem mi in Items)
            {
                mi.Draw();
            }

            ScreenManager.spriteBatch.End();
        }

        /// <summary>
        /// Neither constructor calls this, so a subclass must call it itself to fill Items.
        /// </summary>
        public abstract void SetUpItems();
    }

}
