// Stand-in for the XNA Framework 3.1 storage device: a folder on disk under a root that the
// environment variable XNA_STORAGE_ROOT can point elsewhere (by default XnaStorage in the user's
// local application data). The device is connected while its folder exists.
using System;
using System.IO;

namespace Microsoft.Xna.Framework.Storage
{
    public class StorageContainer : IDisposable
    {
        public string Path { get; private set; }

        internal StorageContainer(string path)
        {
            this.Path = path;
        }

        public void Dispose() { }
    }

    public class StorageDevice
    {
        private readonly string root;

        internal StorageDevice()
        {
            this.root = Environment.GetEnvironmentVariable("XNA_STORAGE_ROOT")
                ?? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "XnaStorage");
            Directory.CreateDirectory(this.root);
        }

        public bool IsConnected
        {
            get { return Directory.Exists(this.root); }
        }

        public StorageContainer OpenContainer(string titleName)
        {
            if (!this.IsConnected)
                throw new IOException("The storage device is not connected.");
            return new StorageContainer(Directory.CreateDirectory(System.IO.Path.Combine(this.root, titleName)).FullName);
        }
    }
}
