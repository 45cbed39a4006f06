namespace PdfSharp
{
    /// <summary>
    /// Portrait is 0 and therefore the default.
    /// </summary>
    public enum PageOrientation
    {
        /// <summary>
        /// Specifies a portrait oriented page.
        /// </summary>
        Portrait,


        /// <summary>
        /// Specifies a landscape oriented page.
        /// </summary>
        Landscape,
    }
}
