/*
 * iOS device reached through the iPhone class's house-arrest service for the app bundle. Every
 * kit-relative path is prefixed with /Documents/. File copies pass the progress and cancel
 * delegates on to iPhone.CopyFile.
 */
using System.IO;
using MobileOS.iOS;

namespace UploadToMobileDevice
{
    public class MobildeDevice_iOS : MobileDevice
    {
        iPhone iPhone { get; set; }
        public MobildeDevice_iOS(iPhone iphone)
        {
            iPhone = iphone;
            // The bundle id is set before ResetService so the restarted house-arrest connection
            // uses it.
            iPhone.HouseArrestBundleIdentifier = "Skyline.TerraExplorerApp";
            iPhone.ResetService(iPhone.ConnectMode.HouseArrest);
        }

        protected override void CreateDirectoryOnDevice(string remoteFolder)
        {
            iPhone.CreateDirectory(ToAbsoluteDevicePath(remoteFolder));
        }

        public override bool HasBasicKit(string name)
        {
            return iPhone.IsDirectory(ToAbsoluteDevicePath(name));
        }

        protected override void CopyFileToDevice(string sourceFile, string deviceFilePath, CopyProgressDelegate copyProgress, CancelDelegate cancelDelegate)
        {
            iPhone.CopyFile(sourceFile, ToAbsoluteDevicePath(deviceFilePath), copyProgress, cancelDelegate);
        }

        string ToAbsoluteDevicePath(string path)
        {
            // For example, "Kit/Sub/a.cpg" becomes "/Documents/Kit/Sub/a.cpg".
            return "/Documents/" + path;
        }

        public override string DeviceName
        {
            get { return iPhone.DeviceName; }
        }

        public override string TargetFolder
        {
            get { return "TerraExplorer Documents"; }
        }

        public override string DeviceId
        {
            // Equality, and with it combo-box removal, depends on this id.
            get { return iPhone.DeviceId; }
        }
    }
}
