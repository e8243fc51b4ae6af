// Stand-in for the outside MtpSharp library, which no registry serves: phones over MTP on folders.
// The folder named by the environment variable MTP_DEVICES holds one folder per connected device
// (its name is the device's Name); a device's folders are its storages, and a storage's files and
// folders are its children. No MTP_DEVICES, no devices.
using System;
using System.Collections;
using System.IO;
using System.Linq;

namespace MtpSharp
{
    public class DeviceManager : IDisposable, IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            var root = Environment.GetEnvironmentVariable("MTP_DEVICES");
            if (string.IsNullOrEmpty(root) || !Directory.Exists(root))
                return Enumerable.Empty<Device>().GetEnumerator();
            return Directory.GetDirectories(root).OrderBy(d => d).Select(d => new Device(d)).GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// A device or a storage: a folder or a file, by its path.
    /// </summary>
    public abstract class FolderEntry : IDisposable
    {
        protected readonly string _path;

        internal FolderEntry(string path)
        {
            _path = path;
        }

        public string Name
        {
            get { return Path.GetFileName(_path); }
        }

        public void Dispose()
        {
        }
    }

    public class Device : FolderEntry, IEnumerable
    {
        internal Device(string path) : base(path)
        {
        }

        /// <summary>
        /// Throws once the device's folder is gone: the device was unplugged.
        /// </summary>
        public string Id
        {
            get
            {
                if (!Directory.Exists(_path))
                    throw new IOException("The device is not connected: " + Name);
                return _path;
            }
        }

        public IEnumerator GetEnumerator()
        {
            return Directory.GetDirectories(Id).OrderBy(d => d).Select(d => new Storage(d)).GetEnumerator();
        }
    }

    public class Storage : FolderEntry, IEnumerable
    {
        internal Storage(string path) : base(path)
        {
        }

        public bool isFolder()
        {
            return Directory.Exists(_path);
        }

        public IEnumerator GetEnumerator()
        {
            return Directory.GetFileSystemEntries(_path).OrderBy(e => e).Select(e => new Storage(e)).GetEnumerator();
        }

        public void CreateFolder(string name)
        {
            Directory.CreateDirectory(Path.Combine(_path, name));
        }

        /// <summary>
        /// Copies the host file in under its own name.
        /// </summary>
        public void InsertFile(string hostPath)
        {
            File.Copy(hostPath, Path.Combine(_path, Path.GetFileName(hostPath)), true);
        }
    }
}
