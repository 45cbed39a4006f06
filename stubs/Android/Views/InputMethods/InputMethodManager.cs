// Stand-in for Mono.Android's Android.Views.InputMethods namespace (Android platform): imported by the app, nothing of
// it called.
namespace Android.Views.InputMethods
{
    public sealed class InputMethodManager : Java.Lang.Object
    {
    }
}
