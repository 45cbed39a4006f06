/*
 * Supplies fixed app details and live Android runtime values to the rest of the program through
 * one shared MEF export. The name, identifier and contact and legal links are constants.
 * AppVersion and DeviceInfo are not cached: each read asks the Android runtime again.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using System.Composition;

namespace MineTra.Services
{
    [Export(typeof(IAppInfoService))]
    [Shared]
    public class AppInfoService : IAppInfoService
    {
        public string AppVersion => GetPackageVersion();

        public string DeviceInfo => GetDeviceInfo();

        public string AppName => "OPTITEMP Connect";
        public string Id => "jaldeto";

        public string HomePageUrl => "http://www.vendor.example";
        public string ContactEmail => "support@vendor.example";
        public string PrivacyPolicyUrl => "https://www.vendor.example/optitemp-connect-privacy-policy/";
        public string ImprintUrl => "https://www.vendor.example/imprint-app/";
        public string ContactPhone => "+00 00 000 000";
        public string ContactPhoneShort => "+0000000000";
        public string ContactUrl => "https://www.vendor.example/contact-us/";

        public string SupportEmail => "";

        /// <summary>
        /// Reads the versionName of the running package from the PackageManager. Any exception is
        /// caught and returned as an empty string, so reading AppVersion never throws.
        /// </summary>
        private string GetPackageVersion()
        {
            try
            {
                var context = Application.Context;
                return context.PackageManager.GetPackageInfo(context.PackageName, PackageInfoFlags.MetaData).VersionName;
            }
            catch
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Joins the Build values into one line. For manufacturer "X", model "Y" and release "10",
        /// the result is "X Y: Android 10".
        /// </summary>
        private string GetDeviceInfo()
        {
            string manufacturer = Build.Manufacturer;
            string model = Build.Model;
            string androidVersion = Build.VERSION.Release;
            return string.Format("{0} {1}: Android {2}", manufacturer, model, androidVersion);
        }
    }
}
