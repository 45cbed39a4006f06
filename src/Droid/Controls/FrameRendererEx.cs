/*
 * Paints a FrameEx itself as a rounded rectangle. The shape is filled with the frame's Background
 * colour and, when BorderWidth is positive, outlined in OutlineColor. Every OnDraw clears the
 * native Control background and sets the Forms BackgroundColor to transparent, so only the painted
 * path is visible. OnDraw reads the element stored in OnElementChanged and draws nothing until one
 * has arrived. Changes to the background, outline or Background properties trigger a relayout and
 * a redraw.
 */
using System.ComponentModel;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using MineTra.Controls;

using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(MineTra.Controls.FrameEx), typeof(MineTra.Droid.Controls.FrameRendererEx))]
namespace MineTra.Droid.Controls
{

  public class FrameRendererEx : ViewRenderer<FrameEx, Android.Views.View>
  {

    private FrameEx m_Frame;
    private Paint m_Paint = new Paint();

    public FrameRendererEx(Context context)
        : base(context)
    {
      // View groups skip OnDraw by default; without this call the custom shape would never be
      // painted.
      SetWillNotDraw(false);
    }

    protected override void OnElementChanged(ElementChangedEventArgs<FrameEx> e)
    {
      base.OnElementChanged(e);

      if (e.NewElement != null)
      {
          m_Frame = e.NewElement;
      }
    }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);

            if (e.PropertyName == VisualElement.BackgroundColorProperty.PropertyName ||
                e.PropertyName == Frame.OutlineColorProperty.PropertyName ||
                e.PropertyName == FrameEx.BackgroundProperty.PropertyName)
        {
            RequestLayout();
            // Invalidate schedules a new OnDraw, which repaints with the current colours.
            Invalidate();
        }
    }

        protected override void OnDraw(Canvas canvas)
        {
      if (m_Frame == null)
      {
        return;
      }

            if (this.Control != null)
            {
                Control.Background = null;
            }

            m_Frame.BackgroundColor = Xamarin.Forms.Color.Transparent;


            float height = Height;
      float width = Width;

      // With the default pivot at the view's centre, x and y come out as 0. For example, width 200
      // with PivotX 100 gives x = 0 and x1 = 200.
      float x = PivotX - (width / 2);
      float y = PivotY - (height / 2);

      float x1 = x + Width;
      float y1 = y + height;

      // The corner radius in pixels is CornerRadius times 3.7; for example, 10 gives 37.
      float radius = (float)(m_Frame.CornerRadius * 3.7);
      Path path = new Path();
      // The four straight edges stop radius short of each corner and are joined by quadratic
      // curves whose control point is the corner itself.
      path.MoveTo(x + radius, y);
      path.LineTo(x1 - radius, y);
      path.QuadTo(x1, y, x1, y + radius);

      path.LineTo(x1, y1 - radius);
      path.QuadTo(x1, y1, x1 - radius, y1);

      path.LineTo(x + radius, y1);
      path.QuadTo(x, y1, x, y1 - radius);

      path.LineTo(x, y + radius);
      path.QuadTo(x, y, x + radius, y);

      path.Close();

      var backgroundClr = m_Frame.Background.ToAndroid();
      m_Paint.SetARGB(backgroundClr.A, backgroundClr.R, backgroundClr.G, backgroundClr.B);
      // The stroke width is only used by the border pass below; for example, BorderWidth 2 gives 6
      // px.
      m_Paint.StrokeWidth = (float)(m_Frame.BorderWidth * 3);

      m_Paint.SetStyle(Paint.Style.Fill);
      path.SetFillType(Path.FillType.EvenOdd);
      canvas.DrawPath(path, m_Paint);

      // The border is drawn over the fill with the same path and the same paint, now switched to
      // stroke style.
      if (m_Frame.BorderWidth > 0)
      {
        var clr = m_Frame.OutlineColor.ToAndroid();
        m_Paint.SetARGB(clr.A, clr.R, clr.G, clr.B);

        m_Paint.SetStyle(Paint.Style.Stroke);
        canvas.DrawPath(path, m_Paint);
      }
    }
  }

}
