// Stand-in for EasyStorage, the save device library Picbox was written against. A small working
// save device: each container is a folder under the user's local data folder
// (Environment.SpecialFolder.LocalApplicationData, which follows XDG_DATA_HOME on Linux).
using System;
using System.IO;
using System.Threading;
using Microsoft.Xna.Framework;

namespace EasyStorage
{
    public enum Language { English, French, Italian, German, Spanish, Japanese }

    public enum SaveDeviceEventResponse { Force }

    public static class EasyStorageSettings
    {
        public static void SetSupportedLanguages(params Language[] languages)
        {
        }
    }

    public class SaveDeviceEventArgs : EventArgs
    {
        public SaveDeviceEventResponse Response { get; set; }
    }

    public class FileActionCompletedEventArgs : EventArgs
    {
    }

    public delegate void SaveCompletedEventHandler(object sender, FileActionCompletedEventArgs args);

    public interface ISaveDevice
    {
        bool IsReady { get; }
        bool FileExists(string containerName, string fileName);
        void Load(string containerName, string fileName, Action<Stream> loadAction);
    }

    public interface IAsyncSaveDevice : ISaveDevice
    {
        bool IsBusy { get; }
        event SaveCompletedEventHandler SaveCompleted;
        void SaveAsync(string containerName, string fileName, Action<Stream> saveAction);
    }

    public class SharedSaveDevice : IGameComponent, IAsyncSaveDevice
    {
        string root;
        int pendingSaves;
        readonly object fileLock = new object();

        /// <summary>
        /// Neither event is ever raised in this stub, whereas EasyStorage raises them when the
        /// player cancels the device selector or the storage device is removed.
        /// </summary>
        public event EventHandler<SaveDeviceEventArgs> DeviceSelectorCanceled;
        public event EventHandler<SaveDeviceEventArgs> DeviceDisconnected;
        public event SaveCompletedEventHandler SaveCompleted;

        public bool IsReady { get { return root != null; } }
        public bool IsBusy { get { return pendingSaves > 0; } }

        public void Initialize()
        {
        }

        /// <summary>
        /// This stub shows no device selector and only points root at the local application data
        /// folder, while EasyStorage's version asks the player to pick a storage device.
        /// </summary>
        public void PromptForDevice()
        {
            root = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create);
        }

        string pathOf(string containerName, string fileName)
        {
            return Path.Combine(root, containerName, fileName);
        }

        public bool FileExists(string containerName, string fileName)
        {
            return IsReady && File.Exists(pathOf(containerName, fileName));
        }

        public void Load(string containerName, string fileName, Action<Stream> loadAction)
        {
            lock (fileLock)
                using (FileStream stream = File.OpenRead(pathOf(containerName, fileName)))
                    loadAction(stream);
        }

        public void SaveAsync(string containerName, string fileName, Action<Stream> saveAction)
        {
            Interlocked.Increment(ref pendingSaves);
            new Thread(() =>
            {
                try
                {
                    lock (fileLock)
                    {
                        Directory.CreateDirectory(Path.Combine(root, containerName));
                        using (FileStream stream = File.Create(pathOf(containerName, fileName)))
                            saveAction(stream);
                    }
                }
                finally
                {
                    Interlocked.Decrement(ref pendingSaves);
                }
                if (SaveCompleted != null)
                    SaveCompleted(this, new FileActionCompletedEventArgs());
            }) { IsBackground = true }.Start();
        }
    }
}
