// Stand-in for Xamarin.Forms.Platform.Android's renderer bases (Xamarin.Forms for Android): IVisualElementRenderer,
// VisualElementRenderer<T>, ViewRenderer<TView, TNativeView>, ViewRenderer, LabelRenderer, EntryRenderer,
// ElementChangedEventArgs<T>, ColorExtensions and Platform's renderer helpers. A renderer is a plain native view group:
// SetElement runs OnElementChanged and forwards the element's property changes; a touch given to its DispatchTouchEvent
// reaches OnInterceptTouchEvent and the native control. The Host lays renderers out and draws them.
using System;
using System.ComponentModel;
using Android.Content;
using Android.Views;
using Android.Widget;
using AColor = Android.Graphics.Color;
using AView = Android.Views.View;

namespace Xamarin.Forms.Platform.Android
{
    public interface IVisualElementRenderer
    {
        AView View { get; }

        void SetElement(VisualElement element);
    }

    public class ElementChangedEventArgs<TElement> : EventArgs
        where TElement : Element
    {
        /// <summary>
        /// Carries only the new element in this stub; Xamarin.Forms' own class also carries
        /// OldElement.
        /// </summary>
        public ElementChangedEventArgs(TElement newElement)
        {
            NewElement = newElement;
        }

        public TElement NewElement { get; }
    }

    public abstract class VisualElementRenderer<TElement> : ViewGroup, IVisualElementRenderer
        where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context)
            : base(context)
        {
        }

        public TElement Element { get; private set; }

        public AView View => this;

        void IVisualElementRenderer.SetElement(VisualElement element)
        {
            SetElement((TElement)element);
        }

        public void SetElement(TElement element)
        {
            var oldElement = Element;
            if (oldElement != null)
                oldElement.PropertyChanged -= OnElementPropertyChanged;

            Element = element;
            if (element != null)
                element.PropertyChanged += OnElementPropertyChanged;

            OnElementChanged(new ElementChangedEventArgs<TElement>(element));
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
        {
        }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        // A disabled element's renderer keeps touches from its children.
        public override bool OnInterceptTouchEvent(MotionEvent ev)
        {
            if (Element != null && !Element.IsEnabled)
                return true;

            return base.OnInterceptTouchEvent(ev);
        }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView>
        where TView : View
        where TNativeView : AView
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }

        public TNativeView Control { get; private set; }

        protected virtual TNativeView CreateNativeControl()
        {
            return default(TNativeView);
        }

        // A new element gets the native control of CreateNativeControl while the renderer has none.
        protected override void OnElementChanged(ElementChangedEventArgs<TView> e)
        {
            base.OnElementChanged(e);

            if (e.NewElement != null && Control == null)
            {
                var control = CreateNativeControl();
                if (control != null)
                    SetNativeControl(control);
            }
        }

        protected void SetNativeControl(TNativeView control)
        {
            Control = control;
            AddView(control, -1);
        }
    }

    public abstract class ViewRenderer : ViewRenderer<View, AView>
    {
        protected ViewRenderer(Context context)
            : base(context)
        {
        }
    }

    public class LabelRenderer : ViewRenderer<Label, TextView>
    {
        public LabelRenderer(Context context)
            : base(context)
        {
        }

        protected override TextView CreateNativeControl()
        {
            return new TextView(Context);
        }
    }

    public class EntryRenderer : ViewRenderer<Entry, EditText>
    {
        public EntryRenderer(Context context)
            : base(context)
        {
        }

        protected override EditText CreateNativeControl()
        {
            return new EditText(Context);
        }
    }

    public static class ColorExtensions
    {
        public static AColor ToAndroid(this Color self)
        {
            return new AColor(ToByte(self.R), ToByte(self.G), ToByte(self.B), ToByte(self.A));
        }

        private static byte ToByte(double component)
        {
            return (byte)Math.Round(255 * Math.Max(0, Math.Min(1, component)));
        }
    }

    public static class Platform
    {
        public static readonly BindableProperty RendererProperty =
            BindableProperty.CreateAttached("Renderer", typeof(IVisualElementRenderer), typeof(Platform), null);

        public static IVisualElementRenderer GetRenderer(VisualElement element)
        {
            return (IVisualElementRenderer)element.GetValue(RendererProperty);
        }

        public static void SetRenderer(VisualElement element, IVisualElementRenderer renderer)
        {
            element.SetValue(RendererProperty, renderer);
        }

        // Creates the renderer registered for the element's type (see Forms.GetRendererType) and gives it the element;
        // null when none is registered.
        public static IVisualElementRenderer CreateRendererWithContext(VisualElement element, Context context)
        {
            var type = Forms.GetRendererType(element.GetType());
            // Xamarin.Forms for Android falls back to a default renderer here, while this stub
            // gives null.
            if (type == null)
                return null;

            var renderer = (IVisualElementRenderer)Activator.CreateInstance(type, context);
            renderer.SetElement(element);
            return renderer;
        }
    }
}
