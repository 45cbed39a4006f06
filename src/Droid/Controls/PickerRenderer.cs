/*
 * Android renderer for BindablePicker. It supplies its own EditText with right-aligned text of
 * size 16, a transparent background and extra right padding. It also recolors the text each time
 * IsEnabled changes.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;
using MineTra.Controls;
using MineTra.Droid.Controls;
using ARelativeLayout = Android.Widget.RelativeLayout;
using Picker = Xamarin.Forms.Picker;
using Color = Android.Graphics.Color;

[assembly: ExportRenderer(typeof(BindablePicker), typeof(MineTra.Droid.Controls.PickerRenderer))]
namespace MineTra.Droid.Controls
{
    public class PickerRenderer : Xamarin.Forms.Platform.Android.AppCompat.PickerRenderer
    {
        private Android.Widget.EditText m_EditText;

        public PickerRenderer(Context context) : base(context)
        {
        }

        protected override Android.Widget.EditText CreateNativeControl()
        {
            m_EditText = new Android.Widget.EditText(Context);
            m_EditText.TextSize = 16;
            m_EditText.Gravity = GravityFlags.Right;
            // Only the right padding is replaced, with 20 pixels; the other sides keep the
            // EditText's own values.
            m_EditText.SetPadding(m_EditText.PaddingLeft, m_EditText.PaddingTop, 20, m_EditText.PaddingBottom);
            m_EditText.SetBackgroundColor(Color.Transparent);
            // The white color filter tints the background drawable set on the line above.
            m_EditText.Background.SetColorFilter(Color.White, PorterDuff.Mode.SrcAtop);

            return m_EditText;
        }

        protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // The property name is compared as a literal string. Any other property change goes
            // only through the base renderer.
            if (e.PropertyName == "IsEnabled")
            {
                if (sender is BindablePicker picker)
                {
                    // An enabled picker shows TextColor and a disabled one shows DisabledColor. A
                    // sender that is not a BindablePicker changes nothing.
                    Android.Graphics.Color textColor = picker.IsEnabled ? picker.TextColor.ToAndroid() : picker.DisabledColor.ToAndroid();
                    m_EditText.SetTextColor(textColor);
                }
            }
        }
    }
}
