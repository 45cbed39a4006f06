/*
 * HART page view model that offers polling addresses 0 through 63 and a fixed-current-mode switch,
 * both read from and written to the transmitter. The address list is built once in the
 * constructor, and each entry wraps one ushort. Activate takes the TransmitterViewModel from the
 * navigation arguments, then selects the entry matching the transmitter's stored address.
 * Selecting an entry writes its number back to the transmitter.
 */
using Okra.Navigation;
using System.Collections.Generic;
using System.Linq;

namespace MineTra.ViewModels
{
    /// <summary>
    /// List entry for one polling address; ToString gives the plain number for display.
    /// </summary>
    public class HartPollingAddressViewModel
    {
        public ushort Value { get; set; }

        public HartPollingAddressViewModel(ushort value)
        {
            Value = value;
        }

        public override string ToString()
        {
            return Value.ToString();
        }
    }

    [ViewModelExport(typeof(HartViewModel))]
    public class HartViewModel : ViewModelBase
    {
        private TransmitterViewModel m_TransmitterViewModel;
        private List<HartPollingAddressViewModel> m_HartPollingAddresses;

        public HartViewModel()
        {
            Title = "Hart";

            List<HartPollingAddressViewModel> addresses = new List<HartPollingAddressViewModel>();
            // The inclusive bound gives 64 entries, 0 to 63, each at the index equal to its value.
            for (ushort i = 0; i <= 63; i++)
            {
                addresses.Add(new HartPollingAddressViewModel(i));
            }

            HartPollingAddresses = addresses;
        }

        public TransmitterViewModel TransmitterViewModel
        {
            get { return m_TransmitterViewModel; }
            set
            {
                if (SetProperty(ref m_TransmitterViewModel, value))
                {
                    // Both properties read straight from the transmitter, so a new
                    // TransmitterViewModel means new values.
                    OnPropertyChanged(() => IsFixedCurrentMode); 
                    OnPropertyChanged(() => HartPollingAddress);
                }
            }
        }

        protected override void Activate(PageInfo pageInfo)
        {
            TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();

            // A stored address outside 0 to 63, such as 70, finds no entry and falls back to the
            // first entry, 0.
            HartPollingAddressViewModel address = HartPollingAddresses.FirstOrDefault((current) => current.Value == TransmitterViewModel.Transmitter.HartPollingAddress);
            if (address == null)
            {
                address = HartPollingAddresses.First();
            }

            // Assigning the entry through the setter also writes it to the transmitter, so an
            // unmatched address is stored as 0.
            HartPollingAddress = address;

            base.Activate(pageInfo);
        }

        public List<HartPollingAddressViewModel> HartPollingAddresses
        {
            get { return m_HartPollingAddresses; }
            private set { SetProperty(ref m_HartPollingAddresses, value); }
        }

        public HartPollingAddressViewModel HartPollingAddress
        {
            get 
            {
                // With a transmitter present, this returns null if its address is not in the list;
                // without one it shows the first entry, 0.
                if (TransmitterViewModel?.Transmitter != null)
                {
                    return HartPollingAddresses.FirstOrDefault((current) => current.Value == TransmitterViewModel.Transmitter.HartPollingAddress);
                }
                else
                {
                    return m_HartPollingAddresses.First();
                }
            }
            set
            {
                // A null selection or a missing TransmitterViewModel leaves the stored address
                // unchanged.
                if (value == null || TransmitterViewModel == null)
                {
                    return;
                }

                TransmitterViewModel.Transmitter.HartPollingAddress = value.Value;
                OnPropertyChanged(() => HartPollingAddress);
            }
        }

        public bool IsFixedCurrentMode
        {
            get
            {
                // Reads as off while no transmitter is loaded.
                return TransmitterViewModel?.Transmitter?.IsHartFixedCurrentMode ?? false;
            }
            set
            {
                // An unchanged value returns early, so no change notification is raised.
                if (TransmitterViewModel.Transmitter.IsHartFixedCurrentMode == value)
                {
                    return;
                }

                TransmitterViewModel.Transmitter.IsHartFixedCurrentMode = value;

                OnPropertyChanged(() => IsFixedCurrentMode);
            }
        }
    }
}
