// Stand-in for Okra.Navigation's navigation manager (Okra framework): composes a new page and view model for each
// forward navigation and keeps the pages on one Xamarin.Forms NavigationPage, which becomes Application.MainPage.
// The stack and the view-model hooks change at once; the Xamarin.Forms pushes and pops follow one after another.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Threading.Tasks;
using Okra.Services;
using Xamarin.Forms;

namespace Okra.Navigation
{
    public class NavigationManager : INavigationBase, INavigationContext
    {
        private readonly PageStack m_Stack = new PageStack();
        private readonly Queue<Func<Task>> m_Operations = new Queue<Func<Task>>();
        private bool m_IsRunning;
        private NavigationPage m_NavigationPage;

        // Raised for each new page, after its BindingContext is set and before it is shown.
        public event EventHandler<Page> PageCreated;

        public INavigationStack NavigationStack => m_Stack;

        internal CompositionContext Container { get; set; }

        public INavigationBase GetCurrent() => this;

        public void NavigateTo(string pageName)
        {
            MainThread.Run(() => Navigate(pageName, null, false));
        }

        public void NavigateTo(Type viewModelType) => NavigateTo(viewModelType, null, false);

        public void NavigateTo(Type viewModelType, object arguments) => NavigateTo(viewModelType, arguments, false);

        public void NavigateTo(Type viewModelType, bool completeNavigation) => NavigateTo(viewModelType, null, completeNavigation);

        public void NavigateTo(Type viewModelType, object arguments, bool completeNavigation)
        {
            MainThread.Run(() => Navigate(PageContracts.NameOf(viewModelType), arguments, completeNavigation));
        }

        public void GoBack()
        {
            MainThread.Run(() =>
            {
                if (!m_Stack.CanGoBack)
                    return;
                var entry = m_Stack.Top;
                Leave(entry, PageNavigationMode.Back);
                m_Stack.Remove(entry);
                Enqueue(() => m_NavigationPage.PopAsync());
                Arrive(m_Stack.Top, PageNavigationMode.Back);
            });
        }

        private void Navigate(string pageName, object arguments, bool completeNavigation)
        {
            var page = (Page)Create(PageContracts.Page(pageName), pageName);
            var viewModel = Create(PageContracts.ViewModel(pageName), pageName);
            var entry = new NavigationEntry(new PageInfo(pageName, arguments), page, viewModel as INavigationTarget);
            if (entry.Target != null)
                entry.Target.NavigationContext = this;
            page.BindingContext = viewModel;
            PageCreated?.Invoke(this, page);
            entry.Target?.Activate(entry.Info);

            var previous = m_Stack.Top;
            if (previous != null)
                Leave(previous, PageNavigationMode.New);
            m_Stack.Add(entry);
            if (m_NavigationPage == null)
            {
                m_NavigationPage = new NavigationPage(page);
                m_NavigationPage.Popped += NavigationPage_Popped;
                Application.Current.MainPage = m_NavigationPage;
            }
            else
            {
                Enqueue(() => m_NavigationPage.PushAsync(page));
                if (completeNavigation)
                {
                    m_Stack.Remove(previous);
                    Enqueue(() =>
                    {
                        m_NavigationPage.Navigation.RemovePage(previous.Page);
                        return Task.CompletedTask;
                    });
                }
            }
            Arrive(entry, PageNavigationMode.New);
        }

        private object Create(string contract, string pageName)
        {
            if (!Container.TryGetExport<object>(contract, out var part))
                throw new InvalidOperationException("Nothing is exported for " + contract + " (page \"" + pageName + "\").");
            return part;
        }

        // A pop the manager did not ask for (the back button, the navigation bar's back arrow).
        private void NavigationPage_Popped(object sender, NavigationEventArgs e)
        {
            var entry = m_Stack.Entries.FirstOrDefault(candidate => candidate.Page == e.Page);
            if (entry == null)
                return;
            var isCurrent = entry == m_Stack.Top;
            if (isCurrent)
                Leave(entry, PageNavigationMode.Back);
            m_Stack.Remove(entry);
            if (isCurrent)
                Arrive(m_Stack.Top, PageNavigationMode.Back);
        }

        private void Leave(NavigationEntry entry, PageNavigationMode mode)
        {
            entry.Target?.NavigatingFrom(mode);
            m_Stack.RaiseNavigatingFrom(new PageNavigationEventArgs());
        }

        private void Arrive(NavigationEntry entry, PageNavigationMode mode)
        {
            entry.Target?.NavigatedTo(mode);
            m_Stack.RaiseNavigatedTo(new PageNavigationEventArgs());
        }

        private void Enqueue(Func<Task> operation)
        {
            m_Operations.Enqueue(operation);
            if (!m_IsRunning)
                RunOperations();
        }

        private void RunOperations()
        {
            m_IsRunning = true;
            while (m_Operations.Count > 0)
            {
                var task = m_Operations.Dequeue()();
                if (!task.IsCompleted)
                {
                    // The next push or pop starts on the main thread once this one has finished.
                    task.ContinueWith(_ => Device.BeginInvokeOnMainThread(() =>
                    {
                        m_IsRunning = false;
                        task.GetAwaiter().GetResult();
                        RunOperations();
                    }));
                    return;
                }
                if (task.IsFaulted)
                    m_IsRunning = false;
                task.GetAwaiter().GetResult();
            }
            m_IsRunning = false;
        }

        private sealed class NavigationEntry
        {
            public NavigationEntry(PageInfo info, Page page, INavigationTarget target)
            {
                Info = info;
                Page = page;
                Target = target;
            }

            public PageInfo Info { get; }

            public Page Page { get; }

            public INavigationTarget Target { get; }
        }

        private sealed class PageStack : INavigationStack
        {
            public readonly List<NavigationEntry> Entries = new List<NavigationEntry>();

            public event EventHandler<PageNavigationEventArgs> NavigatedTo;

            public event EventHandler<PageNavigationEventArgs> NavigatingFrom;

            public NavigationEntry Top => Entries.LastOrDefault();

            public int Count => Entries.Count;

            public bool CanGoBack => Entries.Count > 1;

            public PageInfo this[int index] => Entries[index].Info;

            public void Add(NavigationEntry entry) => Entries.Add(entry);

            public void Remove(NavigationEntry entry) => Entries.Remove(entry);

            public void RaiseNavigatedTo(PageNavigationEventArgs e) => NavigatedTo?.Invoke(this, e);

            public void RaiseNavigatingFrom(PageNavigationEventArgs e) => NavigatingFrom?.Invoke(this, e);

            public IEnumerator<PageInfo> GetEnumerator() => Entries.Select(entry => entry.Info).GetEnumerator();

            IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        }
    }
}
