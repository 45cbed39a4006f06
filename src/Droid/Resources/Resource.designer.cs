// The Resource class that Xamarin.Android generates from Resources/, with the ids of
// the resources that the app has: the toolbar layout and the two styles.
namespace MineTra.Droid
{
    public partial class Resource
    {
        public partial class Layout
        {
            public const int toolbar = 0x7f0b0000;
        }

        public partial class Style
        {
            public const int MainTheme = 0x7f100000;
            public const int Theme_Splash = 0x7f100001;
        }
    }
}
