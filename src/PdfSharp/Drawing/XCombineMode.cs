namespace PdfSharp.Drawing
{

    /// <summary>
    /// Specifies how the source colors are combined with the backdrop colors. 
    /// </summary>
    public enum XCombineMode
    {
        //
        // Summary:
        //     Specifies that when a color is rendered, it replaces the background color.
        Replace,
        //
        // Summary:
        //     Specifies that when a color is rendered, it is combined with the background
        //     color. The result color is the intersection of the two colors.
        Intersect,
        //
        // Summary:
        //     Specifies that when a color is rendered, it is combined with the background
        //     color. The result color is the union of the two colors.
        Union,
        //
        // Summary:
        //     Specifies that when a color is rendered, it is combined with the background
        //     color. The result color is the union, minus the intersection, of the two colors.
        Xor,
        //
        // Summary:
        //     Specifies that when a color is rendered, it is combined with the background
        //     color. The result color is the background color, minus the source color.
        Exclude,
        //
        // Summary:
        //     Specifies that when a color is rendered, it is not combined with the background
        //     color, and the area of the background color Is unchanged.
        Complement,
    }
}
