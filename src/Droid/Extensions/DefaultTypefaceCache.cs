// The typeface cache that TypefaceCache.SharedCache creates: typefaces by key in a
// dictionary.
using System.Collections.Generic;
using Android.Graphics;

namespace MineTra.Droid.Extensions
{
    public class DefaultTypefaceCache : ITypefaceCache
    {
        private readonly Dictionary<string, Typeface> m_Typefaces = new Dictionary<string, Typeface>();

        public void StoreTypeface(string key, Typeface typeface)
        {
            m_Typefaces[key] = typeface;
        }

        public void RemoveTypeface(string key)
        {
            m_Typefaces.Remove(key);
        }

        public Typeface RetrieveTypeface(string key)
        {
            m_Typefaces.TryGetValue(key, out Typeface typeface);
            return typeface;
        }

        public void PurgeCache()
        {
            m_Typefaces.Clear();
        }
    }
}
