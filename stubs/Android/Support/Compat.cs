// Stand-in for the Android Support Library's ContextCompat and ActivityCompat (Xamarin.Android.Support.Compat): the
// simulated phone has granted every permission.
using Android.Content;
using Android.Content.PM;

namespace Android.Support.V4.Content
{
    public static class ContextCompat
    {
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return Permission.Granted;
        }
    }
}

namespace Android.Support.V4.App
{
    // Imported by the app, nothing of it called.
    public static class ActivityCompat
    {
    }
}
