// Stand-in for Mono.Android's Android.Graphics drawing types (Android platform): Canvas, Paint, Path, Rect, PointF,
// Shader, LinearGradient, PorterDuff and Typeface as plain objects; a canvas has the size of the view that draws on it,
// and nothing is drawn.
using System.IO;
using Android.Content.Res;
using MineTra.Stubs;

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    public class PointF : Java.Lang.Object
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }
        public float Y { get; set; }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas(int width, int height)
        {
            ClipBounds = new Rect(0, 0, width, height);
        }

        public Rect ClipBounds { get; }

        /// <summary>
        /// Nothing is drawn in this stub, unlike Android's Canvas, which renders the path with the
        /// paint.
        /// </summary>
        public void DrawPath(Path path, Paint paint)
        {
        }
    }

    public class Path : Java.Lang.Object
    {
        public enum FillType
        {
            Winding,
            EvenOdd
        }

        /// <summary>
        /// The Path methods here record nothing in this stub, unlike Android, where they build up
        /// the outline that is later drawn.
        /// </summary>
        public void MoveTo(float x, float y)
        {
        }

        public void LineTo(float x, float y)
        {
        }

        public void QuadTo(float x1, float y1, float x2, float y2)
        {
        }

        public void Close()
        {
        }

        public void SetFillType(FillType fillType)
        {
        }
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke
        }

        public float StrokeWidth { get; set; }

        public Typeface Typeface { get; private set; }

        public bool FakeBoldText { get; set; }

        public float TextSkewX { get; set; }

        /// <summary>
        /// Colour and style are not kept by this stub's Paint, unlike Android's.
        /// </summary>
        public void SetARGB(int a, int r, int g, int b)
        {
        }

        public void SetStyle(Style style)
        {
        }

        public Typeface SetTypeface(Typeface typeface)
        {
            Typeface = typeface;
            return typeface;
        }
    }

    public class Shader : Java.Lang.Object
    {
        public enum TileMode
        {
            Clamp,
            Repeat,
            Mirror
        }
    }

    public class LinearGradient : Shader
    {
        /// <summary>
        /// Every argument is ignored in this stub, unlike Android, where they set the gradient's
        /// line, colours and stops.
        /// </summary>
        public LinearGradient(float x0, float y0, float x1, float y1, int[] colors, float[] positions, TileMode tile)
        {
        }
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode
        {
            SrcAtop,
            SrcIn,
            Multiply
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(TypefaceStyle style)
        {
            Style = style;
        }

        public TypefaceStyle Style { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path)
        {
            if (!File.Exists(System.IO.Path.Combine(Phone.AssetsFolder, path)))
                throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(TypefaceStyle.Normal);
        }
    }
}
