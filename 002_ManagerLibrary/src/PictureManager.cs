using System.Collections.Generic;
using System.Linq;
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
    /// Manager for PNG images of any sort
    /// </summary>
    public static class PictureManager
    {
        /// <summary>
        /// Content Manager from the main class
        /// </summary>
        static ContentManager content;

        /// <summary>
        /// Keyed by the name the caller chooses, not the content path.
        /// </summary>
        static Dictionary<string, Texture2D> pictures;
        /// <summary>
        /// RenderTargets for rendering screens to images
        /// </summary>
        static Dictionary<string, RenderTarget2D> renderTargets;

        /// <summary>
        /// Initialize the Picture Manager
        /// </summary>
        /// <param name="game">The base game class</param>
        public static void Initialize(Game game)
        {
            // Get the Content Manager
            content = game.Content;
            // Initialize must run before any other member; until then the dictionaries are null.
            pictures = new Dictionary<string, Texture2D>();
            renderTargets = new Dictionary<string, RenderTarget2D>();
        }

        /// <summary>
        /// Create a Render Target for a screen to output to
        /// </summary>
        /// <param name="width">Width of the image</param>
        /// <param name="height">Height of the image</param>
        /// <param name="Name">Key to the image, so you can access it later</param>
        public static void CreateRenderTarget(int width, int height, string Name)
        {
            // Needs ScreenManager.Initialize to have run. A name already in use makes Add throw
            // ArgumentException.
            var ourRT = new RenderTarget2D(ScreenManager.graphManager, width, height);
            renderTargets.Add(Name, ourRT);
        }

        /// <summary>
        /// Get the render target based on the key to the dictionary
        /// </summary>
        /// <param name="Name">Key to the image</param>
        /// <returns>The requested render target, or null if it wasn't found</returns>
        public static RenderTarget2D GetTarget(string Name)
        {
            // A missing name gives null rather than the exception the dictionary indexer would
            // throw.
            if (!renderTargets.ContainsKey(Name))
                return null;

            return renderTargets[Name];
        }

        /// <summary>
        /// Adds a Picture to the pictureManage
        /// </summary>
        /// <param name="ContentName">File to Load</param>
        /// <param name="Name">Name to give</param>
        public static bool AddPicture(string ContentName, string Name)
        {
            // Load the Picture
            Texture2D picture = content.Load<Texture2D>(ContentName);

            if (picture == null)
                return false;

            // Add the file with the name to the dictionary
            if (pictures.ContainsKey(Name))
                pictures.Remove(Name);

            pictures.Add(Name, picture);

            // Yay, we did it without exceptions!
            return true;
        }

        /// <summary>
        /// Returns a picture with the given name
        /// </summary>
        /// <param name="Name">Name of the picture to return</param>
        /// <returns>Returns the picture object if found, otherwise NULL.</returns>
        public static Texture2D GetPicture(string Name)
        {
            if (!pictures.ContainsKey(Name))
                return null;
            else
                return pictures[Name];
        }

        /// <summary>
        /// Removes a picture from the manager
        /// </summary>
        /// <param name="Name">Name of the picture to remove</param>
        /// <returns>True on success, False otherwise</returns>
        public static bool RemovePicture(string Name)
        {
            // Returns true whether or not the name existed. Removing the entry doesn't unload the
            // texture from the ContentManager.
            if (!pictures.ContainsKey(Name))
                return true;

            pictures.Remove(Name);
            return true;
        }
    }
}
