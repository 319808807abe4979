/*
 * Tracks which gamer is signed in on the current controller and keeps an isolated storage device
 * for saves and settings. Initialize reads the sign-in state, sets Name to the gamertag or
 * "Player", creates that player's Saves folder and raises Changed. Update is polled each frame and
 * calls Initialize again when trial mode ends, when the Guide closes after a deferred call, or
 * when a sign-in on the current controller appears or disappears. The read, write, list and delete
 * helpers go through the isolated device, return quietly when it is missing or not ready, and
 * swallow storage exceptions.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using EasyStorage;
using System.Text;
using System.IO;

namespace Element
{
    class Player
    {
        /// <summary>
        /// Callbacks that receive an open reader or writer over a stored file; the using blocks
        /// dispose it after they return.
        /// </summary>
        public delegate void Reader(StreamReader reader);
        public delegate void Writer(StreamWriter writer);
        static List<string> Unlocked = new List<string>(24);
        static List<string> Locked = new List<string>(24);
        static Dictionary<string, int> UnlockLevel = new Dictionary<string, int>(24);
        /// <summary>
        /// Set when Initialize ran while the Guide was showing, so that Update calls it again once
        /// the Guide is hidden.
        /// </summary>
        static bool waitingForGuide = false;
        static IsolatedStorageSaveDevice isd = null;
        static PlayerSaveDevice psd;
        static SignedInGamer signedGamer;
        /// <summary>
        /// Trial state recorded at the last Initialize; Update compares it with the current state
        /// to detect a switch to the full game.
        /// </summary>
        static bool isTrial;
        /// <summary>
        /// Reused buffer holding the current player's folder name, cleared and refilled on each
        /// Initialize.
        /// </summary>
        static StringBuilder name = new StringBuilder(20);

        public static string Name
        {
            get { return name.ToString(); }
        }

        static bool changed = false;
        static bool signedIn = false;

        public static bool CanPurchase
        {
            get
            {
                if (!signedIn) return false;
                if (signedGamer == null) return false;
                return (signedGamer.Privileges.AllowPurchaseContent);
            }
        }

        public static bool IsReady
        {
            get
            {
                // With nobody signed in there is no player save device to wait for, so storage
                // counts as ready.
                if (!signedIn) return true;
                return (psd == null || (!psd.IsBusy && psd.IsReady));
            }
        }

        /// <summary>
        /// Read-and-clear flag: after each Initialize it reads true once, so only the first caller
        /// sees the change.
        /// </summary>
        public static bool Changed
        {
            get
            {
                bool state = changed;
                changed = false;
                return state;
            }
        }

        public static bool SignedIn
        {
            get
            {
                return signedIn;
            }
        }

        public static string PlayerName(PlayerIndex playerIndex)
        {
            if (GetGamer(playerIndex) != null) return GetGamer(playerIndex).Gamertag;
            // Falls back to a one-based label, so PlayerIndex.One gives "Player 1".
            return "Player " + (((int)playerIndex) + 1);
        }

        public static void Update(GameTime gameTime)
        {
            // Leaving trial mode reinitializes everything and skips the rest of this frame.
            if (isTrial && !Guide.IsTrialMode)
            {
                Initialize();
                return;
            }

            if (psd != null)
            {
                // Exceptions from the save device's update are discarded, so they do not stop the
                // game loop.
                try
                {
                    psd.Update(gameTime);
                }
                catch
                {
                }
            }

            if (waitingForGuide && !Guide.IsVisible) Initialize();
            // A change in sign-in state on the current controller, in either direction, triggers
            // Initialize unless a Guide-deferred call is already pending.
            if (signedIn)
            {
                if ((GetGamer(Managers.ScreenManager.inputManager.CurrentPlayer) == null) && (!waitingForGuide))
                {
                    Initialize();
                    return;
                }
            }
            else
            {
                if ((GetGamer(Managers.ScreenManager.inputManager.CurrentPlayer) != null) && (!waitingForGuide))
                {
                    Initialize();
                    return;
                }
            }
        }

        public static void Uninitialize()
        {
            // The device is removed and its handlers detached only if it is registered as a game
            // component; psd and the name are cleared in either case.
            if ((psd != null) && (Managers.ScreenManager.game.Components.Contains(psd)))
            {
                Managers.ScreenManager.game.Components.Remove(psd);
                psd.DeviceSelectorCanceled -= ForceResponse;
                psd.DeviceDisconnected -= ForceResponse;
            }
            psd = null;
            name.Length = 0;
        }

        /// <summary>
        /// Answers the cancelled-selector and disconnect events it is attached to with
        /// EasyStorage's Force response.
        /// </summary>
        static void ForceResponse(object sender, SaveDeviceEventArgs e)
        {
            e.Response = SaveDeviceEventResponse.Force;
        }

        public static void Initialize()
        {
            Initialize(true);
        }

        public static void Initialize(bool showSelector)
        {
            isTrial = Guide.IsTrialMode;

            // While the Guide is visible, only the waiting flag changes; Update calls Initialize
            // again once the Guide is hidden.
            if (Guide.IsVisible)
            {
                waitingForGuide = true;
                return;
            }
            waitingForGuide = false;

            // A new isolated device is created on every call, replacing any earlier one.
            isd = new IsolatedStorageSaveDevice();

            name.Length = 0;
            SignedInGamer newSignIn = GetGamer(Managers.ScreenManager.inputManager.CurrentPlayer);
            changed = true;
            // Without a signed-in gamer the shared name "Player" is used, so all anonymous play
            // saves under Saves/Player.
            if (newSignIn == null)
            {
                signedGamer = null;
                signedIn = false;
                name.Append("Player");
                isd.CreateDirectory("", string.Format("Saves/{0}", Name));
                return;
            }

            signedIn = true;
            signedGamer = newSignIn;
            name.Append(newSignIn.Gamertag);

            isd.CreateDirectory("", string.Format("Saves/{0}", Name));
        }

        public static SignedInGamer GetGamer(PlayerIndex CurrPlayer)
        {
            foreach (SignedInGamer gamer in Gamer.SignedInGamers)
            {
                if (gamer.PlayerIndex == CurrPlayer) return gamer;
            }
            return null;
        }

        public static void ReadIsolated(string file, Reader FileReader)
        {
            if (isd == null) return;
            // Returns without calling FileReader when there is no device, the file is absent or
            // the device is not ready. Load errors are also swallowed, so the caller cannot tell
            // these cases apart.
            if (!IsolatedFileExists(file)) return;
            if (isd.IsReady)
            {
                try
                {
                    isd.Load(GameData.IsolatedContainerName, file, (stream) =>
                    {
                        using (StreamReader reader = new StreamReader(stream))
                            FileReader(reader);
                    }
                        );
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Same guarded load as ReadIsolated, but fixed to the "Adjust" file and
        /// GameGlobals.ReadAdjust.
        /// </summary>
        public static void ReadAdjust()
        {
            if (isd == null) return;
            if (!IsolatedFileExists("Adjust")) return;
            if (isd.IsReady)
            {
                try
                {
                    isd.Load(GameData.IsolatedContainerName, "Adjust", (stream) =>
                    {
                        using (StreamReader reader = new StreamReader(stream))
                            GameGlobals.ReadAdjust(reader);
                    }
                        );
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Unlike the reads, this makes no existence check before saving; a missing or unready
        /// device makes the call do nothing.
        /// </summary>
        public static void WriteIsolated(string file, Writer FileWriter)
        {
            if (isd == null) return;
            if (isd.IsReady)
            {
                try
                {
                    isd.Save(GameData.IsolatedContainerName, file, (stream) =>
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                            FileWriter(writer);
                    }
                        );
                }
                catch
                {
                }
            }
        }

        public static void WriteAdjust()
        {
            if (isd == null) return;
            if (isd.IsReady)
            {
                try
                {
                    isd.Save(GameData.IsolatedContainerName, "Adjust", (stream) =>
                    {
                        using (StreamWriter writer = new StreamWriter(stream))
                            GameGlobals.WriteAdjust(writer);
                    }
                        );
                }
                catch
                {
                }
            }
        }

        public static void Save()
        {
            if (isd == null) return;
        }

        public static void Load(string file)
        {
            if (Guide.IsTrialMode) return;
            if (isd == null) return;
        }

        /// <summary>
        /// Any storage exception is reported as the file not existing.
        /// </summary>
        public static bool IsolatedFileExists(string File)
        {
            if (isd == null) return false;
            try 
            {
                return isd.FileExists(GameData.IsolatedContainerName, File);
            }
            catch 
            {
                return false; 
            }
        }

        /// <summary>
        /// Checks the player save device's container rather than the isolated one, and returns
        /// false whenever nobody is signed in or storage is not ready.
        /// </summary>
        public static bool FileExists(string File)
        {
            if (!signedIn) return false;
            if (!IsReady) return false;
            try
            {
                return psd.FileExists(GameData.ContainerName, File);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Lists the *.Char files in the current player's Saves folder. Null, not an empty array,
        /// signals a missing device or an error.
        /// </summary>
        public static string[] GetSaveList()
        {
            if (isd == null) return null;
            try
            {
                string[] res = isd.GetFiles(GameData.IsolatedContainerName, string.Format("Saves/{0}/*.Char", Name));
                return res;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// File is a name inside the player's Saves folder; returns true only if the delete call
        /// completed without throwing.
        /// </summary>
        public static bool Delete(string File)
        {
            if (isd == null) return false;
            try
            {
                isd.Delete(GameData.IsolatedContainerName, string.Format("Saves/{0}/{1}", Name, File));
            }
            catch
            {
                return false;
            }
            return true;
        }
    }
}
