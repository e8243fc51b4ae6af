using System;
using System.IO;
using System.Runtime.InteropServices;
using UploadToMobileDevice;

namespace MobileOS.iOS
{
    /// <summary>
    /// The iPhone that connected last, through Apple's native device library.
    /// </summary>
    public unsafe class iPhone
    {
        public enum ConnectMode { HouseArrest }

        void* _device;
        void* _afc;
        bool _connected;

        public event EventHandler<ConnectEventArgs> Connect = delegate { };
        public event EventHandler<ConnectEventArgs> Disconnect = delegate { };

        public string DeviceId { get; private set; }
        public string DeviceName { get; private set; }
        public string HouseArrestBundleIdentifier { get; set; }

        public iPhone()
        {
            DeviceNotificationCallback callback = NotifyCallback;
            // The library calls back for the life of the program, and nothing else may hold this
            // object: the delegate, and this object with it, must never be collected.
            GCHandle.Alloc(callback);
            void* notification;
            Check(MobileDevice.AMDeviceNotificationSubscribe(callback, 0, 0, null, out notification), "AMDeviceNotificationSubscribe");
        }

        void NotifyCallback(ref AMDeviceNotificationCallbackInfo callbackInfo)
        {
            var args = new ConnectEventArgs(callbackInfo);
            if (callbackInfo.msg == NotificationMessage.Connected)
            {
                if (MobileDevice.AMDeviceConnect(callbackInfo.dev) != 0 || MobileDevice.AMDeviceStartSession(callbackInfo.dev) != 0)
                    return;
                _device = callbackInfo.dev;
                _connected = true;
                DeviceId = MobileDevice.FromCFString(MobileDevice.AMDeviceCopyDeviceIdentifier(_device));
                DeviceName = MobileDevice.FromCFString(MobileDevice.AMDeviceCopyValue(_device, null, MobileDevice.CFString("DeviceName")));
                Connect(this, args);
            }
            else if (callbackInfo.msg == NotificationMessage.Disconnected && callbackInfo.dev == _device)
            {
                // DeviceId keeps the last identifier, so listeners can match the device that went.
                _connected = false;
                Disconnect(this, args);
            }
        }

        /// <summary>
        /// Opens the container of the app named by HouseArrestBundleIdentifier. Does nothing once
        /// the device is gone.
        /// </summary>
        public void ResetService(ConnectMode mode)
        {
            if (!_connected)
                return;
            void* service, afc;
            Check(MobileDevice.AMDeviceStartHouseArrestService(_device, MobileDevice.CFString(HouseArrestBundleIdentifier), null, out service, null), "AMDeviceStartHouseArrestService");
            Check(MobileDevice.AFCConnectionOpen(service, 0, out afc), "AFCConnectionOpen");
            _afc = afc;
        }

        public void CreateDirectory(string path)
        {
            Check(MobileDevice.AFCDirectoryCreate(_afc, MobileDevice.Utf8(path)), "AFCDirectoryCreate");
        }

        /// <summary>
        /// True when the path opens as a directory.
        /// </summary>
        public bool IsDirectory(string path)
        {
            void* directory;
            if (MobileDevice.AFCDirectoryOpen(_afc, MobileDevice.Utf8(path), out directory) != 0)
                return false;
            MobileDevice.AFCDirectoryClose(_afc, directory);
            return true;
        }

        /// <summary>
        /// Writes the file in chunks, reporting each one, and stops when cancel returns true.
        /// </summary>
        public void CopyFile(string sourceFile, string devicePath, CopyProgressDelegate progress, CancelDelegate cancel)
        {
            const ulong writeMode = 3;
            long file;
            Check(MobileDevice.AFCFileRefOpen(_afc, MobileDevice.Utf8(devicePath), writeMode, out file), "AFCFileRefOpen");
            try
            {
                using (var source = File.OpenRead(sourceFile))
                {
                    var buffer = new byte[64 * 1024];
                    int read;
                    while (!cancel() && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        Check(MobileDevice.AFCFileRefWrite(_afc, file, buffer, (uint)read), "AFCFileRefWrite");
                        progress(read);
                    }
                }
            }
            finally
            {
                MobileDevice.AFCFileRefClose(_afc, file);
            }
        }

        static void Check(int result, string call)
        {
            if (result != 0)
                throw new IOException(call + " failed with error " + result);
        }
    }
}
