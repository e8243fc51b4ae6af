/*
 * Android device reached through MtpSharp and navigated as a tree of Storage nodes, matched by
 * name case-insensitively. Every path resolves below the app folder on the device's first storage,
 * which TEStorage looks up again on each access. Directory creation walks one path segment at a
 * time, creating any that are missing. A file copy finds its folder the same way, inserts the
 * file, then reports the file's full size as progress. Identity combines the device Id and Name.
 */
using MtpSharp;
using System;
using System.IO;
using System.Linq;

namespace UploadToMobileDevice
{
    public class MobildeDevice_Android : MobileDevice, IDisposable
    {
        Device Android { get; set; }

        public Storage TEStorage
        {
            get
            {
                // Returns null while the app folder does not exist; First throws if the device
                // exposes no storage at all.
                return FindStorage(Android.Cast<Storage>().First(),
                    "com.skyline.terraexplorer/files");
            }
        }


        public MobildeDevice_Android(Device android)
        {
            Android = android;
        }

        protected override void CreateDirectoryOnDevice(string remoteFolder)
        {
            // Automatic mode skips HasBasicKit, so the app folder may not exist yet.
            CreateTEStorage();
            CreateDirectoryInStorageRecursive(TEStorage, remoteFolder);
        }

        Storage CreateDirectoryInStorage(Storage storage, string name)
        {
            if (!HasFolder(storage, name))
                storage.CreateFolder(name);

            // Searched again after creation to obtain a node for the new folder.
            return FindStorage(storage, name);
        }

        /// <summary>
        /// For "Kit/Sub" it finds or creates Kit under storage, recurses with "Sub", then with "",
        /// which ends the walk.
        /// </summary>
        void CreateDirectoryInStorageRecursive(Storage storage, string directory)
        {
            if (directory == String.Empty)
                return;

            string[] parts = directory.Split(new char[] { '/', '\\' });
            string rootDirectory = parts.FirstOrDefault();
            var nextStorage = storage.Cast<Storage>().FirstOrDefault(s => s.Name.Equals(rootDirectory, StringComparison.OrdinalIgnoreCase));
            if (nextStorage == null)
                nextStorage = CreateDirectoryInStorage(storage, rootDirectory);

            CreateDirectoryInStorageRecursive(nextStorage, string.Join("/", parts.Skip(1)));
        }

        void CreateTEStorage()
        {
            // Creates the app folder first so TEStorage is not null when HasBasicKit or the copy uses it.
            if (TEStorage == null)
                CreateDirectoryInStorageRecursive(Android.Cast<Storage>().First(),
                    "com.skyline.terraexplorer/files");
        }

        public override bool HasBasicKit(string name)
        {
            CreateTEStorage();
            return HasFolder(TEStorage, name);
        }

        bool HasFolder(Storage storage, string name)
        {
            return storage.Cast<Storage>().Any(s => s.Name.Equals(name, StringComparison.OrdinalIgnoreCase) && s.isFolder());
        }

        protected override void CopyFileToDevice(string sourceFile, string deviceFilePath, CopyProgressDelegate copyProgress, CancelDelegate cancelDelegate)
        {
            string deviceFolder = Path.GetDirectoryName(deviceFilePath);

            long fileSize = new FileInfo(sourceFile).Length;
            // A deviceFilePath of "Kit/Sub/a.cpg" gives "Kit\Sub" on Windows, which FindStorage
            // handles because it splits on both separators. The folder node is disposed after the
            // insert.
            using (var targetFolder = FindStorage(TEStorage, deviceFolder))
                if (sourceFile.EndsWith(".cpg", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A .cpg file goes through a temporary copy with eight zero bytes appended.
                    // That copy is deleted in finally, even if the insert fails.
                    string tmpFile = Path.Combine(Path.GetTempPath(), Path.GetFileName(sourceFile));
                    File.Copy(sourceFile, tmpFile, true);
                    using (var f = new FileStream(tmpFile, FileMode.Append))
                        f.Write(new byte[8], 0, 8);

                    try
                    {
                        targetFolder.InsertFile(tmpFile);
                    }
                    finally
                    {
                        File.Delete(tmpFile);
                    }
                }
                else
                {
                    // Any other file of eight bytes or fewer raises an exception, which
                    // CopyToDevice writes to its failure log.
                    if (fileSize <= 8)
                        throw new Exception("File size is invalid");
                    targetFolder.InsertFile(sourceFile);
                }
            // Progress is reported once, with the whole file size, and only after a successful
            // insert.
            copyProgress(fileSize);
        }

        /// <summary>
        /// Walks one segment per level and returns null when a segment has no match, so
        /// "Kit/Missing" yields null rather than Kit.
        /// </summary>
        Storage FindStorage(Storage rootStorage, string directory)
        {
            if (directory == String.Empty)
                return rootStorage;

            string[] parts = directory.Split(new char[] { '/', '\\' });
            string rootDirectory = parts.FirstOrDefault();
            foreach (Storage storage in rootStorage)
            {
                if (storage.Name.Equals(rootDirectory, StringComparison.OrdinalIgnoreCase))
                    return FindStorage(storage, string.Join("/", parts.Skip(1)));

            }
            return null;
        }

        public override string DeviceName
        {
            get { return Android.Name; }
        }

        public override string TargetFolder
        {
            get { return "com.skyline.terraexplorer/files"; }
        }

        string _deviceId;
        public override string DeviceId
        {
            get
            {
                // Computed once and cached; MobileDevice.Equals and the manager's duplicate check
                // compare this value.
                if (_deviceId == null)
                    _deviceId = Android.Id + Android.Name;
                return _deviceId;
            }
        }

        public void Dispose()
        {
            if (Android != null)
            {
                Android.Dispose();
                // Nulling Android makes a second Dispose do nothing and makes Disconnected report
                // true afterwards.
                Android = null;
            }
        }

        public bool Disconnected()
        {
            try
            {
                // Reading Id is the probe: any exception means the device is treated as gone.
                var id = Android.Id;
                return false;
            }
            catch
            {
                return true;
            }
        }
    }
}
