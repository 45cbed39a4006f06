// Stand-in for Mono.Android's Android.Widget TextView, EditText and RelativeLayout (Android platform): plain views.
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;

namespace Android.Widget
{
    public class TextView : View
    {
        public TextView(Context context)
            : base(context)
        {
        }

        public float TextSize { get; set; } = 14;

        public Typeface Typeface { get; set; }

        public GravityFlags Gravity { get; set; } = GravityFlags.Left | GravityFlags.Top;

        /// <summary>
        /// The colour is dropped in this stub, unlike Android's TextView, which draws its text in
        /// it.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context)
            : base(context)
        {
            // Stands for the underline background an EditText has by default.
            Background = new Drawable();
        }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public void SetSelectAllOnFocus(bool selectAllOnFocus)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }
    }
}
