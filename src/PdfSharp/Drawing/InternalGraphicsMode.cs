using System;

namespace PdfSharp.Drawing
{
    /// <summary>
    /// Describes what the XGraphics is used for.
    /// </summary>    
    [Flags]
    internal enum InternalGraphicsMode
    {
        /// <summary>
        /// The graphics context is used for GDI or WPF graphics.
        /// </summary>
        DrawingGdiGraphics = 0,

        /// <summary>
        /// The graphics context is used for PDF rendering.
        /// </summary>
        DrawingPdfContent = 1,

        /// <summary>
        /// The graphics context is used for bitmap rendering.
        /// </summary>
        DrawingBitmap = 2,
    }
}
