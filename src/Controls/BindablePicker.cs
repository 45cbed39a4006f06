// The XF Picker that PickerRenderer draws: it adds the colour shown while disabled,
// and a text size.
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class BindablePicker : Xamarin.Forms.Picker
    {
        public static readonly BindableProperty DisabledColorProperty =
            BindableProperty.Create(nameof(DisabledColor), typeof(Color), typeof(BindablePicker), Color.Default);

        public static readonly BindableProperty TextSizeProperty =
            BindableProperty.Create(nameof(TextSize), typeof(double), typeof(BindablePicker), 16.0);

        public Color DisabledColor
        {
            get { return (Color)GetValue(DisabledColorProperty); }
            set { SetValue(DisabledColorProperty, value); }
        }

        public double TextSize
        {
            get { return (double)GetValue(TextSizeProperty); }
            set { SetValue(TextSizeProperty, value); }
        }
    }
}
