/*
 * Shows the transmitter that the page was opened with: Activate reads it from the navigation
 * arguments, and NavigatedTo refreshes it when the user comes back to the page.
 */
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels
{
  [ViewModelExport(typeof(RangeViewModel))]
  public class RangeViewModel : ViewModelBase
  {
    private TransmitterViewModel m_TransmitterViewModel;

    public RangeViewModel()
    {
      Title = "Range";
    }

    public TransmitterViewModel TransmitterViewModel
    {
      get => m_TransmitterViewModel;
      set => SetProperty(ref m_TransmitterViewModel, value);
    }

    protected override void Activate(PageInfo pageInfo)
    {
      TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();
      base.Activate(pageInfo);
    }

    protected override void NavigatedTo(PageNavigationMode navigationMode)
    {
      if (navigationMode == PageNavigationMode.Back)
      {
        // Nothing sets the property on Back, so raising this event is what makes bindings read the
        // transmitter's values again.
        OnPropertyChanged(() => TransmitterViewModel);
      }
      base.NavigatedTo(navigationMode);
    }
  }
}
