// Stand-in for FFImageLoading.Forms' CachedImage (FFImageLoading library): an image view; it keeps what is set on
// it (Source, DownsampleToViewSize) and loads nothing itself.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static readonly BindableProperty DownsampleToViewSizeProperty =
            BindableProperty.Create(nameof(DownsampleToViewSize), typeof(bool), typeof(CachedImage), false);

        public bool DownsampleToViewSize
        {
            get { return (bool)GetValue(DownsampleToViewSizeProperty); }
            set { SetValue(DownsampleToViewSizeProperty, value); }
        }
    }
}

namespace FFImageLoading.Forms.Droid
{
    // Stand-in for the Android renderer of CachedImage: only its registration call.
    public static class CachedImageRenderer
    {
        public static void Init()
        {
        }
    }
}
