// The app's base for page view models: the title, the navigation context and the
// hooks that the navigation calls (through Okra.Navigation.INavigationTarget).
using System;
using System.Threading.Tasks;
using MineTra.Utilities;
using Okra.Navigation;

namespace MineTra.ViewModels
{
    public class ViewModelBase : NotifyPropertyChangedViewModelBase, INavigationTarget
    {
        private string m_Title;

        public string Title
        {
            get { return m_Title; }
            set { SetProperty(ref m_Title, value); }
        }

        // Given by the navigation before Activate.
        public INavigationContext NavigationContext { get; set; }

        public INavigationBase NavigationManager => NavigationContext?.GetCurrent();

        // Runs once per instance, before the first NavigatedTo; pageInfo carries the navigation argument.
        protected virtual void Activate(PageInfo pageInfo)
        {
        }

        protected virtual void NavigatedTo(PageNavigationMode navigationMode)
        {
        }

        protected virtual void NavigatingFrom(PageNavigationMode navigationMode)
        {
        }

        internal virtual void GoBack()
        {
            // Returns without navigating when the stack is at its root.
            if (!NavigationManager.NavigationStack.CanGoBack)
                return;
            NavigationManager.GoBack();
        }

        protected virtual Task RunOnUIThreadAsync(Action action)
        {
            return ThreadHelper.RunOnUIThreadAsync(action);
        }

        void INavigationTarget.Activate(PageInfo pageInfo) => Activate(pageInfo);

        void INavigationTarget.NavigatedTo(PageNavigationMode navigationMode) => NavigatedTo(navigationMode);

        void INavigationTarget.NavigatingFrom(PageNavigationMode navigationMode) => NavigatingFrom(navigationMode);
    }
}
