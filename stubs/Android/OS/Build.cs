// Stand-in for Mono.Android's Android.OS (Android platform): Build (the simulated phone's make and Android version)
// and Bundle (saved state; the simulated phone passes none).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        M = 23,
        Q = 29
    }

    public static class Build
    {
        public static string Manufacturer => "MineTra";
        public static string Model => "Simulated Phone";

        public static class VERSION
        {
            public static string Release => "10";
            public static BuildVersionCodes SdkInt => BuildVersionCodes.Q;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
    }
}
