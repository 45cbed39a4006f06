// Stand-in for Mono.Android's Android.Text and Android.Text.Style (Android platform): TextPaint, the input types an
// EditText takes, and TypefaceSpan.
using System;

namespace Android.Text
{
    public class TextPaint : Android.Graphics.Paint
    {
    }

    [Flags]
    public enum InputTypes
    {
        ClassText = 0x1,
        ClassNumber = 0x2,
        NumberFlagSigned = 0x1000,
        NumberFlagDecimal = 0x2000
    }
}

namespace Android.Text.Style
{
    public class TypefaceSpan : Java.Lang.Object
    {
        public TypefaceSpan(string family)
        {
        }

        public virtual void UpdateDrawState(TextPaint ds)
        {
        }

        public virtual void UpdateMeasureState(TextPaint paint)
        {
        }
    }
}
