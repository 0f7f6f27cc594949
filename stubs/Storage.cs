// Stand-in for XNA Game Studio 3.1: save storage, mapped to a folder (XNA_SAVE_DIR, else SaveData/ beside the program), see README.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageDevice
    {
        internal StorageDevice() { }

        internal static string BaseFolder => Environment.GetEnvironmentVariable("XNA_SAVE_DIR") is string dir && dir.Length > 0 ? dir : Path.Combine(AppContext.BaseDirectory, "SaveData");

        /// <summary>
        /// Always true in this stub; in XNA it turns false once the device is removed.
        /// </summary>
        public bool IsConnected => true;

        public long FreeSpace
        {
            get
            {
                Directory.CreateDirectory(BaseFolder);
                return new DriveInfo(Path.GetFullPath(BaseFolder)).AvailableFreeSpace;
            }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (string.IsNullOrEmpty(titleName))
                throw new ArgumentNullException(nameof(titleName));
            return new StorageContainer(this, titleName);
        }
    }

    public class StorageContainer : IDisposable
    {
        internal StorageContainer(StorageDevice device, string titleName)
        {
            StorageDevice = device;
            TitleName = titleName;
            Path = System.IO.Path.Combine(StorageDevice.BaseFolder, titleName);
            Directory.CreateDirectory(Path);
        }

        public StorageDevice StorageDevice { get; private set; }
        public string TitleName { get; private set; }
        public string Path { get; private set; }
        public bool IsDisposed { get; private set; }

        public void Dispose()
        {
            IsDisposed = true;
        }
    }
}
