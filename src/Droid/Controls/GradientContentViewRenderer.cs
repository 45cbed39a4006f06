/*
 * Draws a linear gradient behind a GradientContentView on Android. The renderer builds a rectangle
 * ShapeDrawable whose shader comes from GradientShaderFactory, and it copies the element's stop
 * colors, stop offsets and relative start and end points into that factory. When a property
 * changes, the factory is updated and the drawable's bounds are reset to zero. The next OnDraw
 * then sets the bounds to the view's size, so the factory builds a new shader. OnDraw expects
 * OnElementChanged to have created the drawable already.
 */
using System.ComponentModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Graphics.Drawables.Shapes;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using MineTra.Controls;
using MineTra.Droid.Controls;
using ARelativeLayout = Android.Widget.RelativeLayout;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(GradientContentView), typeof(GradientContentViewRenderer))]
namespace MineTra.Droid.Controls
{
    class GradientContentViewRenderer : ViewRenderer<GradientContentView, View>
    {
        private GradientShaderFactory m_GradientShaderFactory;
        private ShapeDrawable m_ShapeDrawable;
            
        public GradientContentViewRenderer(Context context) : base(context)
        {
            // Android usually skips OnDraw for a view group, and ViewRenderer is one.
            // SetWillNotDraw(false) makes Android call OnDraw for this view.
            SetWillNotDraw(false);
        }

        private GradientContentView GradientContentView => Element;

        protected override void OnElementChanged(ElementChangedEventArgs<GradientContentView> e)
        {
            base.OnElementChanged(e);

            // The drawable and factory are rebuilt each time a non-null element is attached. When
            // the element is cleared, they are left as they are.
            if (GradientContentView != null)
            {
                m_ShapeDrawable = new ShapeDrawable(new RectShape());
                m_GradientShaderFactory = new GradientShaderFactory();

                // Colors and Offsets come from the same GradientStops sequence in the same order,
                // so entry i of each array describes the same stop when LinearGradient receives
                // both.
                m_GradientShaderFactory.Colors = GradientContentView.GradientStops.Select(stop => stop.Color.ToAndroid().ToArgb()).ToArray();
                m_GradientShaderFactory.Offsets = GradientContentView.GradientStops.Select(stop => stop.Offset).ToArray();
                // Resize multiplies these points by the width and height, so a start of (0,0) and
                // an end of (1,1) run from corner to corner.
                m_GradientShaderFactory.StartPoint = new PointF((float)GradientContentView.StartPoint.X, (float)GradientContentView.StartPoint.Y);
                m_GradientShaderFactory.EndPoint = new PointF((float)GradientContentView.EndPoint.X, (float)GradientContentView.EndPoint.Y);
                m_ShapeDrawable.SetShaderFactory(m_GradientShaderFactory);

                Thickness padding = GradientContentView.Padding;
                // Casting to int drops any fraction, so a padding of 2.7 becomes 2.
                m_ShapeDrawable.SetPadding((int)padding.Left, (int)padding.Top, (int)padding.Right, (int)padding.Bottom);
            }
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            // Changes that arrive before the drawable exists are ignored, because OnElementChanged
            // reads every value when it builds the drawable.
            if (m_ShapeDrawable != null && GradientContentView != null)
            {
                if (e.PropertyName == GradientContentView.GradientStopsProperty.PropertyName)
                {
                    m_GradientShaderFactory.Colors = GradientContentView.GradientStops.Select(stop => stop.Color.ToAndroid().ToArgb()).ToArray();
                    m_GradientShaderFactory.Offsets = GradientContentView.GradientStops.Select(stop => stop.Offset).ToArray();
                    // The drawable builds its shader only when its bounds change, so they are
                    // cleared here and the next draw sets them again.
                    m_ShapeDrawable.SetBounds(0, 0, 0, 0);
                    Invalidate();
                }
                else if (e.PropertyName == Xamarin.Forms.Layout.PaddingProperty.PropertyName)
                {
                    Thickness padding = GradientContentView.Padding;
                    m_ShapeDrawable.SetPadding((int)padding.Left, (int)padding.Top, (int)padding.Right, (int)padding.Bottom);
                }
                else if (e.PropertyName == Xamarin.Forms.VisualElement.WidthProperty.PropertyName ||
                         e.PropertyName == Xamarin.Forms.VisualElement.HeightProperty.PropertyName ||
                         e.PropertyName == GradientContentView.StartPointProperty.PropertyName ||
                         e.PropertyName == GradientContentView.EndPointProperty.PropertyName)
                {
                    m_GradientShaderFactory.StartPoint = new PointF((float)GradientContentView.StartPoint.X, (float)GradientContentView.StartPoint.Y);
                    m_GradientShaderFactory.EndPoint = new PointF((float)GradientContentView.EndPoint.X, (float)GradientContentView.EndPoint.Y);
                    m_ShapeDrawable.SetBounds(0, 0, 0, 0);
                    Invalidate();
                }
            }
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Bounds follow the whole view on every draw, whatever part of it the canvas is clipped to.
            m_ShapeDrawable.SetBounds(0, 0, Width, Height);
            m_ShapeDrawable.Draw(canvas);

            // The gradient is drawn before base.OnDraw, so anything the base class draws lands on
            // top of it.
            base.OnDraw(canvas);
        }
    }

    /// <summary>
    /// Holds the gradient settings and turns them into a shader at the drawable's current size
    /// whenever the drawable asks for one.
    /// </summary>
    public class GradientShaderFactory : ShapeDrawable.ShaderFactory
    {
        public int[] Colors { get; set; }
        public float[] Offsets { get; set; }
        public PointF StartPoint { get; set; }
        public PointF EndPoint { get; set; }
            
        public override Shader Resize(int width, int height)
        {
            // Example: width 200, height 100, StartPoint (0,0) and EndPoint (1,0.5) give a line
            // from (0,0) to (200,50). Clamp extends the end colors past both ends of that line.
            return new LinearGradient(width * StartPoint.X, height * StartPoint.Y, width * EndPoint.X, height * EndPoint.Y, Colors, Offsets, Shader.TileMode.Clamp);
        }
    }
}
