/*
 * Holds two shared, writable storage container names, both set to "Element".
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using EasyStorage;

using Managers;

namespace Element
{
    public static class GameData
    {
        public static string IsolatedContainerName = "Element";
        public static string ContainerName = "Element";
    }
}
