// A ContentView with a linear gradient behind its content; GradientContentViewRenderer
// paints it. StartPoint and EndPoint are fractions of the view's size.
using System.Collections.Generic;
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class GradientContentView : ContentView
    {
        public static readonly BindableProperty StartPointProperty =
            BindableProperty.Create(nameof(StartPoint), typeof(Point), typeof(GradientContentView), new Point(0.5, 0));

        public static readonly BindableProperty EndPointProperty =
            BindableProperty.Create(nameof(EndPoint), typeof(Point), typeof(GradientContentView), new Point(0.5, 1));

        /// <summary>
        /// Each view starts with a collection of its own, so stops written as XAML children are added to it.
        /// </summary>
        public static readonly BindableProperty GradientStopsProperty =
            BindableProperty.Create(nameof(GradientStops), typeof(GradientStopCollection), typeof(GradientContentView), null,
                defaultValueCreator: bindable => new GradientStopCollection());

        public Point StartPoint
        {
            get { return (Point)GetValue(StartPointProperty); }
            set { SetValue(StartPointProperty, value); }
        }

        public Point EndPoint
        {
            get { return (Point)GetValue(EndPointProperty); }
            set { SetValue(EndPointProperty, value); }
        }

        public GradientStopCollection GradientStops
        {
            get { return (GradientStopCollection)GetValue(GradientStopsProperty); }
            set { SetValue(GradientStopsProperty, value); }
        }
    }

    /// <summary>
    /// One colour of a gradient at Offset (0 = start point, 1 = end point).
    /// </summary>
    public class GradientStop
    {
        public Color Color { get; set; }

        public float Offset { get; set; }
    }

    public class GradientStopCollection : List<GradientStop>
    {
    }
}
