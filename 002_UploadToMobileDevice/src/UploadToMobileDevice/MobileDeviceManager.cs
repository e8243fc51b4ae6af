/*
 * Static discovery of devices. iOS devices are reported through iPhone events when
 * iOSSupportDetected is Yes. Android devices are polled every second by a one-shot timer restarted
 * after each pass, so passes never overlap and only one thread at a time touches
 * _connectedAndroidDevices. Both paths raise Connected or Disconnected with MobileDevice wrappers
 * on non-UI threads, so handlers must marshal to their own thread.
 */
using MobileOS.iOS;
using MtpSharp;
using System.Collections.Generic;
using System.Timers;

namespace UploadToMobileDevice
{
    public static class MobileDeviceManager
    {
        public enum iOSSupport { Yes, No, Only64Bit }
        public delegate void ConnectedDelegate(MobileDevice device);
        static ConnectedDelegate _connected = delegate { };
        static ConnectedDelegate _disconnected = delegate { };

        public static event ConnectedDelegate Connected
        {
            add { _connected += value; }
            remove { _connected -= value; }
        }

        public static event ConnectedDelegate Disconnected
        {
            add { _disconnected += value; }
            remove { _disconnected -= value; }
        }

        static Timer androidTimer = new Timer(1000);
        static List<MobildeDevice_Android> _connectedAndroidDevices = new List<MobildeDevice_Android>();

        /// <summary>
        /// Call once: each call subscribes the timer handler again.
        /// </summary>
        public static void Connect()
        {
            if (iOSSupportDetected == iOSSupport.Yes)
                ConnectToIPhone();
            androidTimer.Elapsed += androidTimer_Elapsed;
            androidTimer.AutoReset = false;
            androidTimer.Start();
        }

        public static iOSSupport iOSSupportDetected
        {
            get
            {
                // A bitness mismatch takes precedence over the initialization result.
                if (MobileOS.iOS.MobileDevice.BitnessMismatch)
                    return iOSSupport.Only64Bit;
                return MobileOS.iOS.MobileDevice.InitializedSuccesfully ? iOSSupport.Yes : iOSSupport.No;
            }
        }

        static void ConnectToIPhone()
        {
            var ip = new iPhone();
            // Each event wraps the same iPhone in a new MobildeDevice_iOS; receivers match it to
            // earlier wrappers through DeviceId equality.
            ip.Connect += (sender, e) => _connected(new MobildeDevice_iOS(ip));
            ip.Disconnect += (sender, e) => _disconnected(new MobildeDevice_iOS(ip));
        }

        
        static void androidTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                for (int i = 0; i < _connectedAndroidDevices.Count; i++)
                {
                    var device = _connectedAndroidDevices[i];
                    if (device.Disconnected())
                    {
                        _disconnected(device);
                        device.Dispose();
                        _connectedAndroidDevices.RemoveAt(i);
                        // Step back after RemoveAt so the element that moved into slot i is still
                        // checked.
                        i--;
                    }
                }

                using (var android = new DeviceManager())
                {
                    foreach (Device device in android)
                    {
                        var newDevice = new MobildeDevice_Android(device);
                        // Contains uses Equals, so a device already tracked with the same Id and
                        // Name is disposed and skipped instead of being reported again.
                        if (_connectedAndroidDevices.Contains(newDevice))
                        {
                            newDevice.Dispose();
                            continue;
                        }
                        _connected(newDevice);
                        _connectedAndroidDevices.Add(newDevice);
                    }
                }
            }
            finally
            {
                // Restarted in finally so polling continues even when a pass throws.
                androidTimer.Start();
            }
        }
    }
}
