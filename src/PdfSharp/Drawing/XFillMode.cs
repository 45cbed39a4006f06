namespace PdfSharp.Drawing
{

    /// <summary>
    /// Specifies how the interior of a closed path is filled.
    /// </summary>
    public enum XFillMode
    {
        //
        // Summary:
        //     Specifies the alternate fill mode, in which the interior of the shape is determined
        //     by using the alternate fill rule. For more information, see Remarks.
        Alternate,

        //
        // Summary:
        //     Specifies the winding fill mode, in which the interior of the shape is determined
        //     by using the winding fill rule. For more information, see Remarks.
        Winding,
    }
}
