/*
 * Base for device wrappers that holds the upload algorithm; subclasses only create folders, copy
 * single files and supply names and ids. CopyToDevice enumerates every file below the source and
 * raises InitProgress with the total. It then creates each file's device folder and copies the
 * file, logging failures and continuing, and throws one exception after the loop if any file
 * failed. RequestCancelCopy sets a flag that is checked between files and also passed to
 * subclasses as a CancelDelegate.
 */
using System;
using System.IO;
using System.Linq;

namespace UploadToMobileDevice
{
    public abstract class MobileDevice 
    {
        /// <summary>
        /// Written by RequestCancelCopy from the UI thread while the copy loop reads it.
        /// </summary>
        bool _copyCanceled = false;

        public abstract bool HasBasicKit(string name);
        protected abstract void CreateDirectoryOnDevice(string remoteFolder);
        protected abstract void CopyFileToDevice(string sourceFile, string deviceFile, CopyProgressDelegate copyProgress, CancelDelegate cancelDelegate);
        public abstract string DeviceName { get; }
        public abstract string TargetFolder { get; }
        public abstract string DeviceId { get; }

        /// <summary>
        /// Initialized with empty handlers so raising them never needs a null check.
        /// </summary>
        public event CopyProgressDelegate CopyProgress = delegate { };
        public event CopyProgressDelegate InitProgress = delegate { };

        public void CopyToDevice(string sourceDirectory)
        {
            // Random name in the temp folder; the file is created only by the first failure.
            var failLogFile = Path.Combine(Path.GetTempPath(), Path.ChangeExtension(Path.GetRandomFileName(), ".log"));
            bool failCopy = false;
            _copyCanceled = false;
            
            string rootDirectory = new DirectoryInfo(sourceDirectory).Name;
            // Cut point for relative paths. For "C:\Maps\Kit\" (or "/Maps/Kit/") it is 11 (9), so
            // "C:\Maps\Kit\Sub" leaves "\Sub" (and "/Maps/Kit/Sub" leaves "/Sub").
            int relativeStart = sourceDirectory.TrimEnd('\\', '/').Length;

            var files = Directory.EnumerateFiles(sourceDirectory, "*.*", SearchOption.AllDirectories).ToList();
            long totalBytes = files.Sum(file => new FileInfo(file).Length);
            InitProgress(totalBytes);

            for (int i = 0; i < files.Count; ++i)
            {
                try
                {
                    if (_copyCanceled)
                        break;

                    var hostFile = files[i];

                    // Device paths keep the source folder's own name: "C:\Maps\Kit\Sub\a.cpg"
                    // (or "/Maps/Kit/Sub/a.cpg") gives "Kit/Sub".
                    string deviceFolder = Path.Combine(rootDirectory, Path.GetDirectoryName(hostFile).Substring(relativeStart).TrimStart('\\', '/')).Replace("\\", "/");
                    // Called for each file, so implementations must accept folders that already
                    // exist.
                    CreateDirectoryOnDevice(deviceFolder);

                    string deviceFile = Path.Combine(deviceFolder, Path.GetFileName(hostFile)).Replace("\\", "/");
                    CopyFileToDevice(hostFile, deviceFile, CopyProgress, () => _copyCanceled);
                }
                catch (Exception e)
                {
                    // Failures do not stop the loop; each one appends the path and message to the
                    // log.
                    failCopy = true;
                    File.AppendAllText(failLogFile, files[i] + ": " + e.Message + Environment.NewLine);
                }
            }

            if (failCopy)
                throw new Exception("An error occurred while trying to copy files to mobile device.\r\nYou must copy these files manually to the kit folder.\r\nFor a full list of files see: " + failLogFile);
        }

        public void RequestCancelCopy()
        {
            _copyCanceled = true;
        }

        public override bool Equals(object obj)
        {
            var other = obj as MobileDevice;
            if (other == null)
                return false;

            // Devices match by DeviceId alone, which lets fresh wrappers for the same device
            // compare equal.
            return DeviceId == other.DeviceId;
        }

        public override string ToString()
        {
            return DeviceName;
        }
    }
}
