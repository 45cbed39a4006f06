// Stand-in for Okra.Navigation's PageInfo, PageNavigationMode and PageNavigationEventArgs (Okra framework): a page on
// the navigation stack with the argument it was opened with, and how a page is reached or left.
using System;

namespace Okra.Navigation
{
    public sealed class PageInfo
    {
        private readonly object m_Arguments;

        public PageInfo(string pageName, object arguments)
        {
            PageName = pageName;
            m_Arguments = arguments;
        }

        public string PageName { get; }

        // The argument given to NavigateTo, or default when there is none of that type.
        public T GetArguments<T>()
        {
            return m_Arguments is T value ? value : default(T);
        }
    }

    public enum PageNavigationMode
    {
        New,
        Back
    }

    public class PageNavigationEventArgs : EventArgs
    {
    }
}
