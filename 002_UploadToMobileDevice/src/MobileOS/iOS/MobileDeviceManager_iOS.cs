/*
 * Event-argument and interop types for iOS device notifications. ConnectEventArgs copies the
 * message and raw device pointer out of an AMDeviceNotificationCallbackInfo received from native
 * code. DeviceNotificationEventArgs carries a recovery-mode device to handlers inside this
 * assembly.
 */
using System.Runtime.InteropServices;
using System;

namespace MobileOS.iOS
{
    public class DeviceNotificationEventArgs : EventArgs
    {
        AMRecoveryDevice device;

        internal DeviceNotificationEventArgs(AMRecoveryDevice device)
        {
            this.device = device;
        }

        internal AMRecoveryDevice Device
        {
            get
            {
                return device;
            }
        }
    }

    public class ConnectEventArgs : EventArgs
    {
        private unsafe void* device;
        private NotificationMessage message;

        internal unsafe ConnectEventArgs(AMDeviceNotificationCallbackInfo cbi)
        {
            this.message = cbi.msg;
            this.device = cbi.dev;
        }

        public unsafe void* Device
        {
            get
            {
                return device;
            }
        }

        public NotificationMessage Message
        {
            get
            {
                return message;
            }
        }
    }
    
    /// <summary>
    /// Sequential layout with Pack = 1 keeps the declared order with no padding, so the struct must
    /// match the native layout byte for byte: the pointer first, then the message immediately after
    /// it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    internal struct AMDeviceNotificationCallbackInfo
    {
        internal unsafe void* dev_ptr;
        public NotificationMessage msg;
        public unsafe void* dev
        {
            get
            {
                return dev_ptr;
            }
        }
    }
}
