namespace PdfSharp.Drawing
{

    /// <summary>
    /// Specifies the dash style of a XPen.
    /// </summary>
    public enum XDashStyle
    {
        //
        // Summary:
        //     A solid line.
        Solid,
        //
        // Summary:
        //     A line consisting of dashes.
        Dash,
        //
        // Summary:
        //     A line consisting of dots.
        Dot,
        //
        // Summary:
        //     A line consisting of a repeating pattern of dash-dot.
        DashDot,
        //
        // Summary:
        //     A line consisting of a repeating pattern of dash-dot-dot.
        DashDotDot,
        //
        // Summary:
        //     A user-defined dash style.
        Custom,
    }
}
