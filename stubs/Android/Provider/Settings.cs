// Stand-in for Mono.Android's Android.Provider.Settings (Android platform): the settings screen the app opens.
namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionNfcSettings = "android.settings.NFC_SETTINGS";
    }
}
