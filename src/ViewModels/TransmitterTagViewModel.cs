/*
 * Holds the transmitter view model for the tag and user sign page, taken from the navigation
 * argument on activation.
 */
using MineTra.Transmitters;
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels {
    [ViewModelExport(typeof(TransmitterTagViewModel))]
    public class TransmitterTagViewModel : ViewModelBase {

        private TransmitterViewModel m_TransmitterViewModel;
        public TransmitterTagViewModel() {
            Title = "Tag / User sign";
        }

        public TransmitterViewModel TransmitterViewModel {
            get {
                return m_TransmitterViewModel;
            }
            set {
                SetProperty(ref m_TransmitterViewModel, value);
            }
        }

        protected override void Activate(PageInfo pageInfo) {
            this.TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();
            // Raises a notification named "Activate", which matches no property of this class,
            // before the base activation runs.
            OnPropertyChanged("Activate");
            base.Activate(pageInfo);
        }
    }
}
