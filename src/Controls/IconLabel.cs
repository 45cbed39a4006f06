// A Label that shows a glyph of the app's icon font; IconLabelRenderer sets the font.
using MineTra.Enums;
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class IconLabel : Label
    {
        /// <summary>
        /// Where the glyph sits; kept only, nothing reads it.
        /// </summary>
        public ImageOrientation Orientation { get; set; }

        /// <summary>
        /// 0 means unset: the renderer then takes FontSize.
        /// </summary>
        public float IconSize { get; set; }
    }
}
