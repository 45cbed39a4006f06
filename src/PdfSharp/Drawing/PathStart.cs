/*
 * Choices for how the first point of a path is treated.
 */
namespace PdfSharp.Drawing
{
    internal enum PathStart
    {
        MoveTo1st,
        LineTo1st,
        Ignore1st,
    }
}
