namespace PdfSharp.Drawing
{
    /// <summary>
    /// Determines whether a value of class XColor represents a RGB, a CMYK, or a Gray Scale color.
    /// </summary>
    public enum XColorSpace
    {
        /// <summary>
        /// The value is a RGB color.
        /// </summary>
        Rgb = 0,

        /// <summary>
        /// The value is a CMYK color.
        /// </summary>
        Cmyk = 1,

        /// <summary>
        /// The value is a gray scale color.
        /// </summary>
        GrayScale = 2,
    }
}
