/*
 * Screen orientation choices, with Unspecified when no orientation is set.
 */
namespace MineTra.Services
{
    public enum AppOrientation
    {
        Portrait,
        Landscape,
        Unspecified
    }
}
