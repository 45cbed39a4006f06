/*
 * Page view model that lets the user pick what the transmitter reports on a sensor break and on a
 * sensor short circuit. Each choice is an entry of TransmitterViewModel.ErrorIndications, matched
 * to the transmitter by its ErrorIndication value. The TransmitterViewModel arrives as a
 * navigation argument in Activate. Its setter then re-raises both choice properties, so their
 * getters look up the entries again.
 */
using Okra.Navigation;
using System.Linq;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(ErrorMonitoringViewModel))]
    public class ErrorMonitoringViewModel : ViewModelBase
    {
        private TransmitterViewModel m_TransmitterViewModel;

        public ErrorMonitoringViewModel()
        {
            Title = "Error monitoring";
        }

        public TransmitterViewModel TransmitterViewModel
        {
            get { return m_TransmitterViewModel; }
            set
            {
                // Both choices are derived from the transmitter, so they are only re-announced
                // when the TransmitterViewModel itself changed.
                if (SetProperty(ref m_TransmitterViewModel, value))
                {
                    OnPropertyChanged(() => CurrentSensorBreakValue);
                    OnPropertyChanged(() => CurrentSensorShortCircuitValue);
                }
            }
        }

        protected override void Activate(PageInfo pageInfo)
        {
            TransmitterViewModel = pageInfo.GetArguments<TransmitterViewModel>();
            base.Activate(pageInfo);
        }

        public ErrorIndicationViewModel CurrentSensorBreakValue
        {
            get
            {
                // Without a transmitter there is nothing to look up, so no selection is shown.
                if (TransmitterViewModel != null && TransmitterViewModel.Transmitter != null)
                {
                    // Returns null when the transmitter's SensorBreak value matches none of the
                    // listed indications.
                    return TransmitterViewModel.ErrorIndications.Where(x => x.ErrorIndication == TransmitterViewModel.Transmitter.SensorBreak).FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                // A null selection, such as a cleared selector, leaves the transmitter's value as
                // it is.
                if (value == null)
                {
                    return;
                }

                if (TransmitterViewModel != null && TransmitterViewModel.Transmitter != null)
                {
                    // Only the raw ErrorIndication value is stored; the getter maps it back to a
                    // list entry.
                    TransmitterViewModel.Transmitter.SensorBreak = value.ErrorIndication;
                }
                OnPropertyChanged(() => CurrentSensorBreakValue);
            }
        }

        public ErrorIndicationViewModel CurrentSensorShortCircuitValue
        {
            get
            {
                if (TransmitterViewModel != null && TransmitterViewModel.Transmitter != null)
                {
                    // Same lookup as for sensor break, using the short-circuit value; null when
                    // nothing matches.
                    return TransmitterViewModel.ErrorIndications.Where(x => x.ErrorIndication == TransmitterViewModel.Transmitter.SensorShortCircuit).FirstOrDefault();
                }
                else
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    return;
                }

                if (TransmitterViewModel != null && TransmitterViewModel.Transmitter != null)
                {
                    // The change is raised even when no transmitter was written, so a binding
                    // falls back to the getter's value.
                    TransmitterViewModel.Transmitter.SensorShortCircuit = value.ErrorIndication;
                }
                OnPropertyChanged(() => CurrentSensorShortCircuitValue);
            }
        }
    }
}
