/*
 * Android renderer for IconLabel that replaces the native TextView's typeface with the font that a
 * TextViewRenderHelper loads from MineTra.ttf.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using MineTra.Controls;
using MineTra.Extensions;
using MineTra.Droid.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(IconLabel), typeof(IconLabelRenderer))]
namespace MineTra.Droid.Controls
{
    public class IconLabelRenderer : LabelRenderer
    {
        private Typeface m_IconFont;
        private IconLabel m_IconLabel;
        private Android.Widget.TextView m_NativeLabel;
        private TextViewRenderHelper m_Helper;
           
        public IconLabelRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control != null)
            {
                if (m_Helper == null)
                {
                    m_Helper = new TextViewRenderHelper(Context);
                }

                // Setup runs only for the first element. A later element leaves the stored label,
                // native view and font as they are.
                if (m_IconLabel == null)
                {
                    m_NativeLabel = Control;
                    m_IconLabel = (IconLabel)e.NewElement;
                    // An IconSize of zero counts as unset and takes the label's FontSize, so 0
                    // with a FontSize of 14 becomes 14.
                    m_IconLabel.IconSize = m_IconLabel.IconSize == 0 ? (float)m_IconLabel.FontSize : m_IconLabel.IconSize;
                    m_IconFont = m_Helper.TrySetFont("MineTra.ttf");
                    m_NativeLabel.Typeface = m_IconFont;
                }
            }
        }
    }
}
