// Stand-in for Xamarin.Forms.Platform.Android.AppCompat's PickerRenderer (Xamarin.Forms for Android): a picker shown as
// an EditText made by CreateNativeControl.
using Android.Content;
using Android.Widget;

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    public class PickerRenderer : ViewRenderer<Picker, EditText>
    {
        public PickerRenderer(Context context)
            : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }
    }
}
