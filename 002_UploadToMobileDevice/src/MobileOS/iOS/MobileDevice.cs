/*
 * Binds Apple's native device library and CoreFoundation through P/Invoke, and converts between
 * .NET strings and the C and CoreFoundation strings those calls take. The static constructor
 * resolves every import once, so a missing DLL or one built for the other architecture shows up in
 * the two public flags rather than at the first call. AFC paths are passed as NUL-terminated UTF-8
 * arrays from Utf8. Keys and bundle identifiers are passed as CFStrings from CFString, and
 * FromCFString reads returned CFStrings back. iPhone calls these in order: subscribe, then connect
 * and start a session, then start house arrest and open an AFC connection before any file call.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace MobileOS.iOS
{
    /// <summary>
    /// The values must match the codes the native library puts in the callback's msg field; any
    /// other code matches neither branch in iPhone.NotifyCallback and is ignored.
    /// </summary>
    public enum NotificationMessage
    {
        Connected = 1,
        Disconnected = 2,
    }

    /// <summary>
    /// A device in recovery mode, as DeviceNotificationEventArgs carries it.
    /// </summary>
    public class AMRecoveryDevice
    {
    }

    /// <summary>
    /// Cdecl matches how the native library calls back. The delegate instance must stay reachable
    /// for as long as the subscription lasts, which iPhone ensures with a GCHandle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void DeviceNotificationCallback(ref AMDeviceNotificationCallbackInfo callbackInfo);

    /// <summary>
    /// Apple's native device library and the CoreFoundation strings it takes and returns.
    /// </summary>
    public static unsafe class MobileDevice
    {
        const string DeviceLibrary = "iTunesMobileDevice.dll";
        const string CoreFoundation = "CoreFoundation.dll";
        const uint kCFStringEncodingUTF8 = 0x08000100;

        public static readonly bool InitializedSuccesfully;
        /// <summary>
        /// The library is there but built for the other bitness.
        /// </summary>
        public static readonly bool BitnessMismatch;

        static MobileDevice()
        {
            try
            {
                // PrelinkAll resolves every DllImport of this class now. BadImageFormatException
                // means the DLL was found but targets the other architecture; any other failure
                // leaves both flags false.
                Marshal.PrelinkAll(typeof(MobileDevice));
                InitializedSuccesfully = true;
            }
            catch (BadImageFormatException)
            {
                BitnessMismatch = true;
            }
            catch (Exception)
            {
                // No library: iPhones are not supported.
            }
        }

        internal static byte[] Utf8(string text)
        {
            // The appended NUL ends the string for the native side, so "Kit" becomes the four
            // bytes 4B 69 74 00.
            return Encoding.UTF8.GetBytes(text + "\0");
        }

        internal static void* CFString(string text)
        {
            return __CFStringMakeConstantString(Utf8(text));
        }

        internal static string FromCFString(void* cfString)
        {
            // The buffer starts zeroed and fits at most 1023 bytes of text plus the terminator; a
            // longer string makes CFStringGetCString return false, and then the method returns
            // null.
            var buffer = new byte[1024];
            if (cfString == null || !CFStringGetCString(cfString, buffer, new IntPtr(buffer.Length), kCFStringEncodingUTF8))
                return null;
            // Decodes up to the first NUL: "iPhone" fills indexes 0 to 5, and the zero at index 6
            // gives a length of 6.
            return Encoding.UTF8.GetString(buffer, 0, Array.IndexOf(buffer, (byte)0));
        }

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceNotificationSubscribe(DeviceNotificationCallback callback, uint unused1, uint unused2, void* cookie, out void* notification);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceConnect(void* device);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStartSession(void* device);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void* AMDeviceCopyDeviceIdentifier(void* device);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern void* AMDeviceCopyValue(void* device, void* domain, void* key);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AMDeviceStartHouseArrestService(void* device, void* bundleIdentifier, void* options, out void* service, void* unknown);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCConnectionOpen(void* service, uint ioTimeout, out void* connection);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCDirectoryCreate(void* connection, byte[] path);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCDirectoryOpen(void* connection, byte[] path, out void* directory);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCDirectoryClose(void* connection, void* directory);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCFileRefOpen(void* connection, byte[] path, ulong mode, out long file);

        /// <summary>
        /// length counts the bytes of data to send, which can be fewer than the array holds, as
        /// when the last read fills only part of the buffer.
        /// </summary>
        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCFileRefWrite(void* connection, long file, byte[] data, uint length);

        [DllImport(DeviceLibrary, CallingConvention = CallingConvention.Cdecl)]
        internal static extern int AFCFileRefClose(void* connection, long file);

        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        static extern void* __CFStringMakeConstantString(byte[] text);

        /// <summary>
        /// CoreFoundation's Boolean is one byte, so the result is marshalled as U1 rather than the
        /// default four-byte BOOL.
        /// </summary>
        [DllImport(CoreFoundation, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        static extern bool CFStringGetCString(void* cfString, byte[] buffer, IntPtr bufferSize, uint encoding);
    }
}
