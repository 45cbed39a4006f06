using System;

namespace PdfSharp.Drawing
{
  /// <summary>
  /// Flags are combined with |, so BoldItalic is 3. Underline and Strikeout are separate bits, for
  /// example Bold | Underline is 5.
  /// </summary>
  [Flags]
  public enum XFontStyle
  {
    // Astract: Essential font styles for bold and italic

    //
    // Summary:
    //     Normal text.
    Regular = 0,
    //
    // Summary:
    //     Bold text.
    Bold = 1,
    //
    // Summary:
    //     Italic text.
    Italic = 2,
    //
    // Summary:
    //     Bold and italic text.
    BoldItalic = Bold | Italic,
    //
    // Summary:
    //     Underlined text.
    Underline = 4,
    //
    // Summary:
    //     Text with a line through the middle.
    Strikeout = 8,
  }
}
