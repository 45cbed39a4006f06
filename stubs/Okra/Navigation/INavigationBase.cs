// Stand-in for Okra.Navigation's INavigationBase, INavigationStack and INavigationContext (Okra framework): what a view
// model navigates with. INavigationTarget is how the navigation reaches a view model's own hooks.
using System;
using System.Collections.Generic;

namespace Okra.Navigation
{
    public interface INavigationBase
    {
        INavigationStack NavigationStack { get; }

        void NavigateTo(Type viewModelType);

        void NavigateTo(Type viewModelType, object arguments);

        void NavigateTo(Type viewModelType, bool completeNavigation);

        // completeNavigation: the page that navigates leaves the back stack once the new page is shown.
        void NavigateTo(Type viewModelType, object arguments, bool completeNavigation);

        void GoBack();
    }

    // The pages from the root (index 0) up to the current one.
    public interface INavigationStack : IReadOnlyList<PageInfo>
    {
        bool CanGoBack { get; }

        event EventHandler<PageNavigationEventArgs> NavigatedTo;

        event EventHandler<PageNavigationEventArgs> NavigatingFrom;
    }

    public interface INavigationContext
    {
        INavigationBase GetCurrent();
    }

    // Implemented by a view model that takes part in navigation.
    public interface INavigationTarget
    {
        INavigationContext NavigationContext { get; set; }

        void Activate(PageInfo pageInfo);

        void NavigatedTo(PageNavigationMode navigationMode);

        void NavigatingFrom(PageNavigationMode navigationMode);
    }
}
