// Stand-in for Xamarin.Essentials' Platform and DeviceDisplay (Xamarin.Essentials library): the activity given at start,
// and whether the app keeps the screen on.
using Android.App;
using Android.OS;

namespace Xamarin.Essentials
{
    public static class Platform
    {
        public static Activity CurrentActivity { get; private set; }

        public static void Init(Activity activity, Bundle bundle)
        {
            CurrentActivity = activity;
        }
    }

    public static class DeviceDisplay
    {
        public static bool KeepScreenOn { get; set; }
    }
}
