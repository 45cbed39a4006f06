/*
 * Numeric constants shared by the PdfSharp code. Deg2Rad turns degrees into radians, so 180 times
 * Deg2Rad gives π.
 */
namespace PdfSharp
{
    internal static class Const
    {
        public const double Deg2Rad = 0.017453292519943295; // = 1/180*π;
        public const double ItalicSkewAngleSinus = 0.3420201433256687;

        public const double BoldEmphasis = 0.02;

        // http://en.wikipedia.org/wiki/%CE%9A
        public const double κ = 0.5522847498307935;
    }
}
