// Stand-in for Mono.Android's Android.Content.Context and ContentResolver (Android platform): the app's package,
// assets (Phone.AssetsFolder), external files (under Phone.DataFolder), resources, and starting activities.
using System;
using System.IO;
using Android.Content.PM;
using Android.Content.Res;
using MineTra.Stubs;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        private static readonly PackageManager m_PackageManager = new PackageManager();
        private static readonly AssetManager m_Assets = new AssetManager();
        private static readonly Resources m_Resources = new Resources();
        private static readonly ContentResolver m_ContentResolver = new ContentResolver();

        public PackageManager PackageManager => m_PackageManager;

        public string PackageName => m_PackageManager.PackageName;

        public AssetManager Assets => m_Assets;

        public Resources Resources => m_Resources;

        public ContentResolver ContentResolver => m_ContentResolver;

        public Java.IO.File GetExternalFilesDir(string type)
        {
            var folder = Path.Combine(Phone.DataFolder, "external", type ?? "");
            Directory.CreateDirectory(folder);
            return new Java.IO.File(folder);
        }

        // An intent naming an activity starts it on the phone; any other (settings, dialler) is recorded by the phone.
        public void StartActivity(Intent intent)
        {
            if (intent.ComponentType != null)
                Android.App.Activity.ActivityStarter(intent.ComponentType, intent);
            else
                Phone.Record("start " + intent.Action + (intent.Data != null ? " " + intent.Data : ""));
        }

        public void StartActivity(Type type)
        {
            StartActivity(new Intent(this, type));
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
        // content:// and file:// URIs both name a file on the simulated phone by their path.
        public Stream OpenInputStream(Android.Net.Uri uri)
        {
            return File.OpenRead(uri.Path);
        }
    }
}
