// Stand-in for Xamarin.Essentials' Platform and DeviceDisplay (Xamarin.Essentials library): Platform's start-up call,
// and whether the app keeps the screen on.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static void Init(Activity activity, Bundle bundle)
        {
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
