// Stand-in for Mono.Android's Android.Content.Res (Android platform): resources with their configuration and display
// metrics, and the asset manager reading the app's assets from Phone.AssetsFolder.
using System.IO;
using Android.Util;
using MineTra.Stubs;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; private set; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; private set; } = new DisplayMetrics();

        public void UpdateConfiguration(Configuration config, DisplayMetrics metrics)
        {
            Configuration = config;
            DisplayMetrics = metrics;
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1.0f;
    }

    public class AssetManager : Java.Lang.Object
    {
        public Stream Open(string fileName)
        {
            return File.OpenRead(Path.Combine(Phone.AssetsFolder, fileName));
        }
    }
}
