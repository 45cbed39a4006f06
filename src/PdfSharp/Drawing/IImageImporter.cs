using PdfSharp.Pdf;
namespace PdfSharp.Drawing
{
    /// <summary>
    /// Interface to image data.
    /// </summary>
    interface IImageImporter
    {
        /// <summary>
        /// Reads a stream that contains a known format (currently PNG and JPG are supported).
        /// </summary>
        ImportedImage ImportImage(StreamReaderHelper stream, PdfDocument document);

        /// <summary>
        /// Prepares the image data to a format appropriate to be included in a PDF document.
        /// </summary>
        ImageData PrepareImage(ImagePrivateData data);
    }
}
