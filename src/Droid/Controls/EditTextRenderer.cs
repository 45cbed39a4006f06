/*
 * Replaces the renderer of every Forms Entry on Android and restyles its native EditText. It tints
 * and then clears the background, widens numeric input to allow decimals and a sign, and selects
 * all existing text when the field gains focus.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(Xamarin.Forms.Entry), typeof(MineTra.Droid.Controls.EditTextRenderer))]
namespace MineTra.Droid.Controls
{
  public class EditTextRenderer : EntryRenderer
  {
    public EditTextRenderer(Context context)
        : base(context)
    {
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Entry> e)
    {
      base.OnElementChanged(e);

      if (e.NewElement != null && Control != null)
      {
        var editText = Control;

        // What colour do you want the underline to be?
        editText.Background.SetColorFilter(Android.Graphics.Color.White, PorterDuff.Mode.SrcAtop);
        editText.SetBackgroundColor(Android.Graphics.Color.Transparent);

        if (e.NewElement.Keyboard == Keyboard.Numeric)
        {
          // Without the decimal and signed flags, the number class alone would refuse input such
          // as -2.5.
          editText.InputType = InputTypes.ClassNumber | InputTypes.NumberFlagDecimal | InputTypes.NumberFlagSigned;
        }

        // Selecting everything on focus means the first keystroke replaces the old value instead
        // of appending to it.
        editText.SetSelectAllOnFocus(true);
      }

    }

  }

}
