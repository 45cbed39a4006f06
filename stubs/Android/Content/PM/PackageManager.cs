// Stand-in for Mono.Android's Android.Content.PM (Android platform): the package manager of the simulated phone
// (NFC and Bluetooth LE present; the app's version read from the AndroidManifest.xml beside the build) and the enums
// the app uses.
using System;
using System.IO;
using System.Xml.Linq;

namespace Android.Content.PM
{
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureNfc = "android.hardware.nfc";
        public const string FeatureBluetoothLe = "android.hardware.bluetooth_le";

        private static readonly XNamespace AndroidNs = "http://schemas.android.com/apk/res/android";

        private readonly PackageInfo m_PackageInfo = new PackageInfo { PackageName = "MineTra", VersionName = "1.0" };

        public PackageManager()
        {
            var path = Path.Combine(AppContext.BaseDirectory, "AndroidManifest.xml");
            if (File.Exists(path))
            {
                var manifest = XDocument.Load(path).Root;
                m_PackageInfo.PackageName = (string)manifest.Attribute("package") ?? m_PackageInfo.PackageName;
                m_PackageInfo.VersionName = (string)manifest.Attribute(AndroidNs + "versionName") ?? m_PackageInfo.VersionName;
            }
        }

        internal string PackageName => m_PackageInfo.PackageName;

        public bool HasSystemFeature(string name)
        {
            return name == FeatureNfc || name == FeatureBluetoothLe;
        }

        /// <summary>
        /// Package name and flags are ignored in this stub, so any name gives the app's own info,
        /// unlike Android, which throws NameNotFoundException for an unknown package.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            return m_PackageInfo;
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }
        public string VersionName { get; set; }
    }

    [Flags]
    public enum PackageInfoFlags
    {
        MetaData = 0x80
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }
}
