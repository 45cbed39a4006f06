/*
 * Five placements of an image: left, top, right, bottom or centered.
 */
namespace MineTra.Enums
{
    public enum ImageOrientation
    {
        ImageToLeft,
        ImageOnTop,
        ImageToRight,
        ImageOnBottom,
        ImageCentered
    }
}
