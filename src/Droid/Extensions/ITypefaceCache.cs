/*
 * Contract for storing, removing and retrieving Android typefaces by string key.
 */
using Android.Graphics;
namespace MineTra.Droid.Extensions
{
    public interface ITypefaceCache
    {
        void StoreTypeface (string key, Typeface typeface);
        void RemoveTypeface (string key);
        Typeface RetrieveTypeface (string key);
    }
}
