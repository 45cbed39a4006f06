// Stand-in for Mono.Android's Android.App.Application (Android platform): the application context.
namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private static Application m_Context;

        public static Android.Content.Context Context => m_Context ?? (m_Context = new Application());
    }
}
