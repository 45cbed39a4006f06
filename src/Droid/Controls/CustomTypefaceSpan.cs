/*
 * A text span that draws and measures text with a given typeface and colour. Where the paint's
 * earlier style asked for bold or italic and the new typeface lacks it, the span fakes that style.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Text.Style;
using Android.Text;
using Android.Views.InputMethods;

namespace MineTra.Droid.Controls
{
  public class CustomTypefaceSpan : TypefaceSpan
  {
    private readonly Typeface m_NewType;
    private readonly Color m_FontColor;

    public CustomTypefaceSpan(string family, Typeface type, Color color)
        : base(family)
    {
      m_NewType = type;
      m_FontColor = color;
    }

    public override void UpdateDrawState(TextPaint ds)
    {
      ApplyCustomTypeFace(ds, m_NewType, m_FontColor);
    }

    public override void UpdateMeasureState(TextPaint paint)
    {
      ApplyCustomTypeFace(paint, m_NewType, m_FontColor);
    }

    private static void ApplyCustomTypeFace(Paint paint, Android.Graphics.Typeface tf, Color color)
    {
      int oldStyle;
      Android.Graphics.Typeface old = paint.Typeface;
      if (old == null)
      {
        oldStyle = 0;
      }
      else
      {
        oldStyle = (int)old.Style;
      }

      // These are the style bits the old paint wanted but the new typeface lacks. For example, old
      // BoldItalic (3) with an Italic (2) typeface gives 3 & ~2 = 1, so only bold is faked and
      // italic comes from the typeface.
      int fake = oldStyle & ~(int)tf.Style;
      if ((fake & (int)TypefaceStyle.Bold) != 0)
      {
        paint.FakeBoldText = true;
      }

      if ((fake & (int)TypefaceStyle.Italic) != 0)
      {
        // A negative horizontal skew slants the glyphs to the right to imitate italic.
        paint.TextSkewX = -0.25f;
      }

      // The colour is also set during measuring, so both passes use the same paint state.
      paint.SetARGB(color.A, color.R, color.G, color.B);

      paint.SetTypeface(tf);
    }
  }
}
