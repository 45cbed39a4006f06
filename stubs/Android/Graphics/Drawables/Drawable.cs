// Stand-in for Mono.Android's Android.Graphics.Drawables and .Shapes (Android platform): drawables as plain objects that
// keep their bounds and shader factory; a shape drawn gets its shader for its size, and no pixels.
using Android.Graphics.Drawables.Shapes;

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Rect Bounds { get; } = new Rect();

        public void SetBounds(int left, int top, int right, int bottom)
        {
            Bounds.Left = left;
            Bounds.Top = top;
            Bounds.Right = right;
            Bounds.Bottom = bottom;
        }

        /// <summary>
        /// The filter is ignored in this stub, unlike Android, where it tints what the drawable
        /// draws.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
        }

        public virtual void Draw(Canvas canvas)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
        }
    }

    public class ShapeDrawable : Drawable
    {
        public ShapeDrawable(Shape shape)
        {
        }

        public ShaderFactory Factory { get; private set; }

        public void SetShaderFactory(ShaderFactory factory)
        {
            Factory = factory;
        }

        /// <summary>
        /// Android's ShapeDrawable paints its shape here; this stub only asks the factory for a
        /// shader at the bounds' size and drops it.
        /// </summary>
        public override void Draw(Canvas canvas)
        {
            if (Factory != null)
                Factory.Resize(Bounds.Right - Bounds.Left, Bounds.Bottom - Bounds.Top);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        public abstract class ShaderFactory : Java.Lang.Object
        {
            public abstract Shader Resize(int width, int height);
        }
    }
}

namespace Android.Graphics.Drawables.Shapes
{
    public abstract class Shape : Java.Lang.Object
    {
    }

    public class RectShape : Shape
    {
    }
}
