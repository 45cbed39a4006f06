/*
 * Page view model for error correction that takes a TransmitterViewModel from the navigation
 * arguments and exposes it for binding, re-announcing it when the user comes back to the page.
 */
using Okra.Navigation;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(ErrorCorrectionViewModel))]
    public class ErrorCorrectionViewModel : ViewModelBase
    {
        private TransmitterViewModel m_TransmitterViewModel;

        public ErrorCorrectionViewModel()
        {
            Title = "Error correction";
        }

        public TransmitterViewModel TransmitterViewModel
        {
            get { return m_TransmitterViewModel; }
            set { SetProperty(ref m_TransmitterViewModel, value); }
        }

        protected override void Activate(PageInfo pageInfo)
        {
            // The transmitter is set before the base activation runs, so bindings already see it
            // when the page becomes active.
            TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();

            base.Activate(pageInfo);
        }

        protected override void NavigatedTo(PageNavigationMode navigationMode)
        {
            // Going back does not run Activate again, so the change is raised by hand to make
            // bindings re-read the transmitter's values.
            if(navigationMode == PageNavigationMode.Back)
            {
                OnPropertyChanged(() => TransmitterViewModel);
            }

            base.NavigatedTo(navigationMode);
        }
    }
}
