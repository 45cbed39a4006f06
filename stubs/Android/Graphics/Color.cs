// Stand-in for Mono.Android's Android.Graphics.Color (Android platform): an ARGB colour.
namespace Android.Graphics
{
    public struct Color
    {
        public static readonly Color Transparent = new Color(0);
        public static readonly Color White = new Color(unchecked((int)0xFFFFFFFF));

        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public int ToArgb()
        {
            return (A << 24) | (R << 16) | (G << 8) | B;
        }
    }
}
