// Stand-in for EasyStorage (the Xbox 360 save devices), which has no package: files are kept in a
// folder under the user's data folder, one folder a container.
using System;
using System.IO;
using System.Linq;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public class IsolatedStorageSaveDevice
    {
        static readonly string Root = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "EasyStorage");

        static string PathOf(string container, string file)
        {
            return Path.Combine(Root, container, file);
        }

        public bool IsReady { get { return true; } }

        public void CreateDirectory(string container, string directory)
        {
            Directory.CreateDirectory(PathOf(container, directory));
        }

        public void Save(string container, string file, Action<Stream> saveAction)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(PathOf(container, file)));
            using (FileStream stream = File.Create(PathOf(container, file)))
                saveAction(stream);
        }

        public void Load(string container, string file, Action<Stream> loadAction)
        {
            using (FileStream stream = File.OpenRead(PathOf(container, file)))
                loadAction(stream);
        }

        public bool FileExists(string container, string file)
        {
            return File.Exists(PathOf(container, file));
        }

        public string[] GetFiles(string container, string pattern)
        {
            string folder = PathOf(container, Path.GetDirectoryName(pattern));
            if (!Directory.Exists(folder))
                return new string[0];
            return Directory.GetFiles(folder, Path.GetFileName(pattern))
                .Select(f => Path.GetRelativePath(PathOf(container, ""), f)).ToArray();
        }

        public void Delete(string container, string file)
        {
            File.Delete(PathOf(container, file));
        }
    }

    public enum SaveDeviceEventResponse { Nothing, Prompt, Force }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    /// <summary>A player's save device: always ready, on the same folder as IsolatedStorageSaveDevice.</summary>
    public class PlayerSaveDevice : GameComponent
    {
        public PlayerSaveDevice(Game game) : base(game) { }

        public bool IsBusy { get { return false; } }
        /// <summary>
        /// Always true here, with no device to choose, whereas EasyStorage's PlayerSaveDevice is
        /// ready only once a storage device has been selected.
        /// </summary>
        public bool IsReady { get { return true; } }

        public bool FileExists(string container, string file)
        {
            return new IsolatedStorageSaveDevice().FileExists(container, file);
        }

        /// <summary>
        /// This stub never raises these events, whereas EasyStorage raises them when the player
        /// cancels the device selector or the device is removed.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
    }
}
