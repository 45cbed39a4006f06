/*
 * Holds one process-wide ITypefaceCache. A DefaultTypefaceCache is created lazily on the first
 * read. Assigning a new cache first purges the current one if its type is exactly
 * DefaultTypefaceCache.
 */
using Android.Widget;
using FFImageLoading.Work;

namespace MineTra.Droid.Extensions
{
  public static class TypefaceCache
  {
    private static ITypefaceCache sharedCache;

    public static ITypefaceCache SharedCache
    {
      get
      {
        if (sharedCache == null)
        {
          sharedCache = new DefaultTypefaceCache();
        }

        return sharedCache;
      }
      set
      {
        if (sharedCache != null && sharedCache.GetType() == typeof(DefaultTypefaceCache))
        {
          (sharedCache as DefaultTypefaceCache).PurgeCache();
        }

        sharedCache = value;
      }
    }
  }
}
