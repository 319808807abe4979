using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Net;

namespace Managers
{
    /// <summary>
    /// Static class to manage all the screens that can be viewed at any given time
    /// </summary>
    public static class ScreenManager
    {
        // A list of all the screens
        static List<Screen> Screens;

        // A list of screens to remove as we iterate through the main list
        static List<Screen> ToRemove;

        // Same thing as above only this will add screen that would normally
        // Not be allowed to be added in the middle of an update
        static List<Screen> ToAdd;

        // Input Manager var
        static InputManager inpManager;

        // Graphics Device Class
        static GraphicsDevice graManager;

        // Game Class
        static Game gameClass;

        // SpriteBatch for drawing
        static SpriteBatch spritebatch;

        // Whether or not the Screen Manager is in it's update list (important for dynamic
        // modifications to the Screen list
        static bool InUpdate;

        // Whether or not to allow removals from the Screen List
        static bool allowRemovals;

        /// <summary>
        /// Determine whether or not to allow removals from the Screen List
        /// </summary>
        public static bool AllowRemovals
        {
            get
            {
                return allowRemovals;
            }
            set
            {
                allowRemovals = value;
            }
        }

        /// <summary>
        /// SpriteBatch used by all of the screens
        /// </summary>
        public static SpriteBatch spriteBatch
        {
            get
            {
                return spritebatch;
            }
        }

        /// <summary>
        /// Game class to share with Screens for shutdown/etc
        /// </summary>
        public static Game game
        {
            get
            {
                return gameClass;
            }
        }

        // Holds a Content Manager
        static ContentManager content;

        /// <summary>
        /// Returns a content manager that can be used for loading textures and such
        /// </summary>
        public static ContentManager Content
        {
            get
            {
                return content;
            }
        }

        /// <summary>
        /// Access to the Graphics Device
        /// </summary>
        public static GraphicsDevice graphManager
        {
            get
            {
                return graManager;
            }
        }

        /// <summary>
        /// Access to give to Inheritors the ability to recieve input
        /// </summary>
        public static InputManager inputManager
        {
            get
            {
                return inpManager;
            }
        }

        // A Dictionary of the inactive screens
        static Dictionary<string, Screen> inActive;

        /// <summary>
        /// Initializes the stuff that the Screen Manager needs
        /// </summary>
        /// <param name="graphics">Graphics Device</param>
        /// <param name="manager">Input Manager</param>
        public static void Initialize(GraphicsDevice graphics, InputManager manager, Game game)
        {
            // Set the game class
            graManager = graphics;
            // Must run before any other member. PictureManager and Pointer also use graphManager
            // and game from here.
            inpManager = manager;
            gameClass = game;
            content = game.Content;
            InUpdate = false;

            // Create the lists
            Screens = new List<Screen>();
            ToRemove = new List<Screen>();
            ToAdd = new List<Screen>();
            inActive = new Dictionary<string, Screen>();

            // Create the Sprite Batch
            spritebatch = new SpriteBatch(graphics);

            // Allow removals from the screen list
            allowRemovals = true;
        }

        /// <summary>
        /// Calls Update on all the active screens
        /// </summary>
        /// <param name="gameTime">Game Time variable</param>
        public static void Update(GameTime gameTime)
        {
            // Allow removals to the Screen List
            allowRemovals = true;
            // While InUpdate is set, AddScreen, RemoveScreen and RemoveAll queue their changes,
            // because changing Screens inside the foreach below throws InvalidOperationException.
            InUpdate = true;

            // Process inputs
            foreach (Screen screen in Screens)
                if (screen.IsActive)
                    screen.Update(gameTime);

            // Remove the things we need to remove
            if (ToRemove.Count != 0)
            {
                // Removals are applied before additions, so a screen removed and re-added in one
                // update stays in the list.
                foreach (Screen screen in ToRemove)
                    Screens.Remove(screen);

                ToRemove.Clear();
            }

            // Queued screens join the list only now, so they are first updated next frame.
            InUpdate = false;

            // Add the things that we need to add
            if (ToAdd.Count != 0)
            {
                foreach (Screen screen in ToAdd)
                    Screens.Add(screen);

                ToAdd.Clear();
            }
        }

        /// <summary>
        /// Calls Draw on all the screens
        /// </summary>
        /// <param name="gameTime">Game Time variable</param>
        public static void Draw(GameTime gameTime)
        {
            // Reset the back buffer
            game.GraphicsDevice.Clear(Color.Black);

            // Deal with the screens being displayed
            Screen d = null;
            // Inactive screens that are drawn go first, in list order. Of the active ones only the
            // last in the list is drawn, after all others, so it ends up on top. Draw does not set
            // InUpdate, so screens must not add or remove screens while drawing.
            foreach (Screen screen in Screens)
                if (screen.DrawScreen)
                    if (screen.IsActive)
                        d = screen;
                    else
                        screen.Draw(gameTime);

            // Draw the current screen
            if (d != null)
                d.Draw(gameTime);
        }

        /// <summary>
        /// Adds an inactive screen to the screenmanager
        /// </summary>
        /// <param name="Name">Unique identifier for the screen</param>
        /// <param name="S">Screen object</param>
        public static void AddInactiveScreen(string Name, Screen S)
        {
            // Check if the name exists, throw an exception if it does
            if (inActive.ContainsKey(Name))
                throw new Exception("Key already exists in Inactive Screen List");

            // Stored by name only; it is not updated or drawn until ActivateScreen adds it. The
            // entry stays here afterwards, so activating the same name twice adds the same
            // instance twice, and ActivateScreen does not set IsActive.
            inActive.Add(Name, S);
        }

        /// <summary>
        /// Switches to an inactive screen
        /// </summary>
        /// <param name="Name">The screen to switch to</param>
        public static void ActivateScreen(string Name)
        {
            // Check if the name exists, throw an exception if it doesn't
            if (!inActive.ContainsKey(Name))
                throw new Exception("The specified Screen Key does not exist");

            // Add the screen and return
            AddScreen(inActive[Name]);
        }

        /// <summary>
        /// During Update the screens are queued and leave when the update ends; otherwise the list
        /// is cleared at once. Screens are not disposed.
        /// </summary>
        public static void RemoveAll()
        {
            // In update, remove them all in update instead, as RemoveScreen does
            if (InUpdate)
            {
                ToRemove.AddRange(Screens);
                return;
            }

            Screens.Clear();
        }

        /// <summary>
        /// Add a new screen to the manager
        /// </summary>
        /// <param name="S">The screen to add</param>
        public static void AddScreen(Screen S)
        {
            // If we're in update and someone wants to add,
            // add it in the update function instead
            if (InUpdate)
            {
                // Queued screens join the list after this update's removals and are first updated
                // next frame.
                ToAdd.Add(S);
                return;
            }

            Screens.Add(S);
        }

        /// <summary>
        /// Remove a screen from the manager
        /// </summary>
        /// <param name="S">The screen to remove</param>
        public static void RemoveScreen(Screen S)
        {
            // If we're in update and someone wants to remove,
            // don't remove it because of our foreach, but rather remove
            // in update
            if (InUpdate)
            {
                ToRemove.Add(S);
                return;
            }

            Screens.Remove(S);
        }

        /// <summary>
        /// Shuts down the screen manager
        /// </summary>
        public static void Shutdown()
        {
            // Set so RemoveScreen queues instead of changing Screens while the loop below
            // enumerates it.
            InUpdate = true;

            // Go through each screen and dispose of it
            foreach (Screen screen in Screens)
            {
                screen.Dispose();
                RemoveScreen(screen);
            }
            // Drops everything queued, including removals queued earlier, then empties the queue.
            Screens.RemoveAll(ToRemove.Contains);
            ToRemove.Clear();

            InUpdate = false;
        }

        /// <summary>
        /// Exact type match, so subclasses don't count. Screens still queued in ToAdd are not
        /// found.
        /// </summary>
        public static Screen GetScreen(Type ScreenType)
        {
            foreach (var s in Screens)
                if (s.GetType() == ScreenType)
                    return s;

            return null;
        }
    }
}
