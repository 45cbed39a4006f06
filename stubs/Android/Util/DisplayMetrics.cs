// Stand-in for Mono.Android's Android.Util.DisplayMetrics (Android platform): the simulated phone's screen.
namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; } = 2.0f;
        public float ScaledDensity { get; set; } = 2.0f;
        public int WidthPixels { get; set; } = 720;
        public int HeightPixels { get; set; } = 1280;
    }
}
