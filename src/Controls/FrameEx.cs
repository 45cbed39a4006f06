// A Frame that FrameRendererEx draws as a rounded path: fill Background, stroke
// OutlineColor BorderWidth wide.
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class FrameEx : Frame
    {
        /// <summary>
        /// A Color, hiding XF 5's Brush-typed VisualElement.Background; the renderer takes it with ToAndroid().
        /// </summary>
        public static new readonly BindableProperty BackgroundProperty =
            BindableProperty.Create(nameof(Background), typeof(Color), typeof(FrameEx), Color.Default);

        /// <summary>
        /// Frame keeps its border width to itself (IBorderElement), so the renderer reads this one.
        /// </summary>
        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create(nameof(BorderWidth), typeof(double), typeof(FrameEx), 0.0);

        public new Color Background
        {
            get { return (Color)GetValue(BackgroundProperty); }
            set { SetValue(BackgroundProperty, value); }
        }

        public double BorderWidth
        {
            get { return (double)GetValue(BorderWidthProperty); }
            set { SetValue(BorderWidthProperty, value); }
        }
    }
}
