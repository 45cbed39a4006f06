// Loads a font from the app's assets for a TextView; IconLabelRenderer uses it for
// the icon font MineTra.ttf. Loaded fonts are kept in TypefaceCache.SharedCache.
using System;
using Android.Content;
using Android.Graphics;
using MineTra.Droid.Extensions;

namespace MineTra.Extensions
{
    public class TextViewRenderHelper
    {
        private readonly Context m_Context;

        public TextViewRenderHelper(Context context)
        {
            m_Context = context;
        }

        /// <summary>
        /// The typeface of the asset font, or null (the default font) when it cannot be loaded.
        /// </summary>
        public Typeface TrySetFont(string assetFileName)
        {
            Typeface typeface = TypefaceCache.SharedCache.RetrieveTypeface(assetFileName);
            if (typeface != null)
            {
                return typeface;
            }

            try
            {
                typeface = Typeface.CreateFromAsset(m_Context.Assets, assetFileName);
            }
            catch (Exception)
            {
                return null;
            }

            TypefaceCache.SharedCache.StoreTypeface(assetFileName, typeface);
            return typeface;
        }
    }
}
