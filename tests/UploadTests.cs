/*
 * Drives the program's upload classes in this process over devices backed by folders. A folder
 * under MTP_DEVICES is an Android phone and one under IOS_DEVICES is an iPhone, each named by its
 * folder. The static constructor points both variables at fresh temp folders before
 * MobileDeviceManager.Connect, and records connected devices by name and disconnected names under
 * one lock. Plug and PlugAndUnplug create or delete folders and poll with WaitFor. The last test
 * runs the built executable in automatic mode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MtpSharp;
using UploadToMobileDevice;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Uploads through the program's own classes over the stand-ins: phones are folders under
    /// MTP_DEVICES (Android) and IOS_DEVICES (iPhone).
    /// </summary>
    public class UploadTests
    {
        /// <summary>
        /// These are static because the manager is subscribed once for all tests; GUID folder names
        /// keep the devices of different tests apart.
        /// </summary>
        static readonly string AndroidDevices = CatalogTests.NewFolder();
        static readonly string IOSDevices = CatalogTests.NewFolder();
        static readonly Dictionary<string, MobileDevice> Connected = new Dictionary<string, MobileDevice>();
        static readonly List<string> Disconnected = new List<string>();

        static UploadTests()
        {
            Environment.SetEnvironmentVariable("MTP_DEVICES", AndroidDevices);
            Environment.SetEnvironmentVariable("IOS_DEVICES", IOSDevices);
            // The lock guards the two collections, since the events can arrive while a test is
            // polling them.
            MobileDeviceManager.Connected += device => { lock (Connected) Connected[device.DeviceName] = device; };
            MobileDeviceManager.Disconnected += device => { lock (Connected) Disconnected.Add(device.DeviceName); };
            MobileDeviceManager.Connect();
        }

        static void WaitFor(Func<bool> condition)
        {
            // Polls up to 100 times, 100 ms apart, for about ten seconds. It then checks once more
            // under the lock, so a device that never shows fails the test instead of hanging it.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            lock (Connected)
                Assert.True(condition());
        }

        /// <summary>
        /// Plugs in a device folder and returns what MobileDeviceManager raised for it.
        /// </summary>
        static MobileDevice Plug(string devices, string name)
        {
            Directory.CreateDirectory(Path.Combine(devices, name));
            // The manager must raise Connected with a DeviceName equal to the folder name.
            WaitFor(() => Connected.ContainsKey(name));
            lock (Connected)
                return Connected[name];
        }

        static void PlugAndUnplug(string devices)
        {
            var name = Guid.NewGuid().ToString();
            Plug(devices, name);
            Directory.Delete(Path.Combine(devices, name), true);
            WaitFor(() => Disconnected.Contains(name));
        }

        /// <summary>
        /// A kit folder named Kit; each file is "relative/path:size".
        /// </summary>
        static string NewKit(params string[] files)
        {
            var kit = Path.Combine(CatalogTests.NewFolder(), "Kit");
            foreach (var file in files)
            {
                var parts = file.Split(':');
                var path = Path.Combine(kit, parts[0]);
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                // Byte i is (i*7) mod 256: 0, 7, 14, and at i=37 the value 259 wraps to 3. The
                // content is therefore not all zeros, and misplaced bytes show in the comparison.
                File.WriteAllBytes(path, Enumerable.Range(0, int.Parse(parts[1])).Select(i => (byte)(i * 7)).ToArray());
            }
            return kit;
        }

        /// <summary>
        /// A new Android phone with one storage, whose app folder HasBasicKit makes.
        /// </summary>
        static MobildeDevice_Android NewAndroid(out string target)
        {
            var name = Guid.NewGuid().ToString();
            var storage = Directory.CreateDirectory(Path.Combine(AndroidDevices, name, "Internal storage")).FullName;
            var device = new MobildeDevice_Android(new DeviceManager().Cast<Device>().Single(d => d.Name == name));
            Assert.False(device.HasBasicKit("Kit"));
            target = Path.Combine(storage, device.TargetFolder, "Kit");
            return device;
        }

        static void AssertSameFile(string expected, string actual)
        {
            Assert.Equal(File.ReadAllBytes(expected), File.ReadAllBytes(actual));
        }

        [Fact]
        public void Android_phone_is_listed_while_plugged()
        {
            PlugAndUnplug(AndroidDevices);
        }

        [Fact]
        public void IPhone_is_listed_while_plugged()
        {
            PlugAndUnplug(IOSDevices);
        }

        static MobileDevice NewIPhone(out string folder)
        {
            var name = Guid.NewGuid().ToString();
            var device = Plug(IOSDevices, name);
            Assert.False(device.HasBasicKit("Kit"));
            folder = Path.Combine(IOSDevices, name);
            return device;
        }

        /// <summary>
        /// The kit lands in Documents of the app's container, the one folder in the device's.
        /// </summary>
        static string KitOnIPhone(string folder)
        {
            // Single also asserts that the device folder holds exactly one folder after the
            // upload.
            return Path.Combine(Directory.GetDirectories(folder).Single(), "Documents", "Kit");
        }

        [Fact]
        public void IPhone_receives_kit_with_subfolders()
        {
            string folder;
            var device = NewIPhone(out folder);
            // At 70000 bytes, a.bin spans more than one 65536-byte chunk.
            var kit = NewKit("a.bin:70000", "Sub/b.bin:50");

            device.CopyToDevice(kit);

            Assert.True(device.HasBasicKit("Kit"));
            var target = KitOnIPhone(folder);
            AssertSameFile(Path.Combine(kit, "a.bin"), Path.Combine(target, "a.bin"));
            AssertSameFile(Path.Combine(kit, "Sub", "b.bin"), Path.Combine(target, "Sub", "b.bin"));
        }

        [Fact]
        public void IPhone_cancel_stops_within_the_file()
        {
            string folder;
            var device = NewIPhone(out folder);
            device.CopyProgress += bytes => device.RequestCancelCopy();

            device.CopyToDevice(NewKit("a.bin:200000", "b.bin:100"));

            // Trace: cancel is requested at the first progress report, after the first 65536 bytes
            // of a.bin. The copy then stops inside a.bin, and b.bin's 100 bytes never arrive, so
            // the sizes sum to 65536.
            Assert.Equal(65536, Directory.GetFiles(KitOnIPhone(folder)).Sum(file => new FileInfo(file).Length));
        }

        [Fact]
        public void Android_receives_kit_with_subfolders()
        {
            string target;
            var device = NewAndroid(out target);
            var kit = NewKit("a.bin:100", "Sub/b.bin:50", "Sub/c.cpg:3");
            long copied = 0;
            device.CopyProgress += bytes => copied += bytes;

            // A trailing separator, as a path may be typed.
            device.CopyToDevice(kit + "/");

            Assert.True(device.HasBasicKit("Kit"));
            AssertSameFile(Path.Combine(kit, "a.bin"), Path.Combine(target, "a.bin"));
            AssertSameFile(Path.Combine(kit, "Sub", "b.bin"), Path.Combine(target, "Sub", "b.bin"));
            // The 3-byte .cpg file is expected on the device as its 3 bytes followed by 8 zero
            // bytes, 11 in all.
            Assert.Equal(File.ReadAllBytes(Path.Combine(kit, "Sub", "c.cpg")).Concat(new byte[8]),
                File.ReadAllBytes(Path.Combine(target, "Sub", "c.cpg")));
            // 100 + 50 + 3 = 153: progress counts the source bytes, not the 8 padding bytes.
            Assert.Equal(153, copied);
        }

        [Fact]
        public void Android_small_file_fails_into_log_and_the_others_copy()
        {
            string target;
            var device = NewAndroid(out target);
            var kit = NewKit("small.txt:8", "big.bin:9");

            // Throws<Exception> demands exactly Exception, not a subclass. The 8-byte small.txt
            // fails while the 9-byte big.bin still copies.
            var error = Assert.Throws<Exception>(() => device.CopyToDevice(kit));

            // The log path is taken as the text after the message's last space.
            var log = File.ReadAllText(error.Message.Substring(error.Message.LastIndexOf(' ') + 1));
            Assert.Contains("small.txt", log);
            Assert.DoesNotContain("big.bin", log);
            Assert.True(File.Exists(Path.Combine(target, "big.bin")));
        }

        [Fact]
        public void Android_cancel_stops_between_files()
        {
            string target;
            var device = NewAndroid(out target);
            device.CopyProgress += bytes => device.RequestCancelCopy();

            device.CopyToDevice(NewKit("a.bin:100", "b.bin:100", "c.bin:100"));

            // A cancel requested after the first file still lets that file finish, so exactly one
            // file lands.
            Assert.Single(Directory.GetFiles(target));
        }

        [Fact]
        public void Automatic_mode_uploads_and_exits()
        {
            // A separate devices folder keeps this phone out of sight of the manager running in
            // this process.
            var devices = CatalogTests.NewFolder();
            // A phone without the app folder: the upload makes it.
            Directory.CreateDirectory(Path.Combine(devices, "Phone", "Storage"));
            // The device is built with null only to read TargetFolder.
            var target = Path.Combine(devices, "Phone", "Storage", new MobildeDevice_Android(null).TargetFolder);
            var kit = NewKit("a.bin:100", "Sub/b.bin:50");
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadToMobileDevice.exe");

            // The child gets MTP_DEVICES set and IOS_DEVICES empty. timeout ends it after 120
            // seconds if it never exits, and xvfb-run -a gives it a virtual X display on a free
            // server number so the Windows Forms program can start without a screen.
            CatalogTests.Run("env", "MTP_DEVICES=" + devices, "IOS_DEVICES=", "timeout", "120", "xvfb-run", "-a", "mono", exe, kit, "auto");

            AssertSameFile(Path.Combine(kit, "a.bin"), Path.Combine(target, "Kit", "a.bin"));
            AssertSameFile(Path.Combine(kit, "Sub", "b.bin"), Path.Combine(target, "Kit", "Sub", "b.bin"));
        }
    }
}
