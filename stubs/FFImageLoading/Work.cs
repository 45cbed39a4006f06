// Stand-in for the namespace FFImageLoading.Work (FFImageLoading library): the app only imports it
// (src/Droid/Extensions/TypefaceCache.cs) and uses none of its types, so it holds a marker alone.
namespace FFImageLoading.Work
{
    internal static class NamespaceMarker
    {
    }
}
