/*
 * Lets the user enter a simulation current, then start or stop a device simulation. The Current
 * text is parsed by a two-decimal validator, and a parsed value from 2 to 20 sets IsCurrentValid,
 * which gates the start command. Both commands build ConnectDeviceArguments and pass them to
 * ConfigSimulation. If the connection service supplied in Activate can send the command at once
 * and the send succeeds, IsSaving is true for 750 ms. Otherwise, the arguments are handed to the
 * connect page by navigation.
 */
using MineTra.Enums;
using MineTra.Services;
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;
using System;
using System.Composition;
using System.Threading.Tasks;
using System.Windows.Input;

namespace MineTra.ViewModels {
    [ViewModelExport(typeof(ConfigSimulationViewModel))]
    public class ConfigSimulationViewModel : ViewModelBase {

        protected IDialogService DialogService { get; private set; }

        /// <summary>
        /// These are inclusive bounds, checked in the Current setter; for example, 2 and 20 are
        /// both valid, while 1.99 is not.
        /// </summary>
        private readonly int minCurrent = 2;
        private readonly int maxCurrent = 20;
        private double m_Current;
        private bool m_IsCurrentValid;

        /// <summary>
        /// This is assigned only in Activate and is null before then, which sends every command to
        /// the connect page instead.
        /// </summary>
        private IConnectionService m_ConnectionService;

        private bool m_IsSaving;

        private FormattedDoubleValidator m_currentValidator;

        [ImportingConstructor]
        public ConfigSimulationViewModel(IDialogService dialogService) {
            // The validator, built with 2, both parses incoming Current text and formats the
            // stored value for reading back.
            m_currentValidator = new FormattedDoubleValidator(2);

            Title = "Configure Simulation";
            // The start command does not exist yet, so the null-conditional in the IsCurrentValid
            // setter skips the notification here and on the next line.
            IsCurrentValid = true;
            Current = "12.00";
            // The can-execute check reads IsCurrentValid, and the setter of that flag re-queries
            // it on each change.
            StartSimulationCommand = new DelegateCommand(this.StartSimulation, () => IsCurrentValid);
            StopSimulationCommand = new DelegateCommand(this.StopSimulation);
            DialogService = dialogService;
        }

        public ICommand StartSimulationCommand { get; private set; }
        public ICommand StopSimulationCommand { get; private set; }

        public bool IsSaving {
            get { return m_IsSaving; }
            set { SetProperty<bool>(ref m_IsSaving, value); }
        }

        private async void StartSimulation() {
            // Returns without action if the last entry was out of range or could not be parsed.
            if (!IsCurrentValid)
                return;

            var connectDeviceArguments = new ConnectDeviceArguments {
                ConnectDeviceAction = ConnectDeviceAction.ConfigSimulation,
                SimulationDoStart = true,
                SimulationCurrent = m_Current
            };

            await ConfigSimulation(connectDeviceArguments);
        }

        private async void StopSimulation() {
            // SimulationCurrent is left at its default of 0 for a stop.
            var connectDeviceArguments = new ConnectDeviceArguments
            {
                ConnectDeviceAction = ConnectDeviceAction.ConfigSimulation,
                SimulationDoStart = false,
            };

            await ConfigSimulation(connectDeviceArguments);
        }

        private async Task ConfigSimulation(ConnectDeviceArguments connectDeviceArguments) {
            if (m_ConnectionService != null && m_ConnectionService.CanSendCommandImmediately(connectDeviceArguments)) {
                if (await m_ConnectionService.SendCommandImmediately(connectDeviceArguments)) {
                    IsSaving = true;
                    // After a successful immediate send, IsSaving stays true for about 750 ms and
                    // is then cleared; nothing is navigated.
                    await Task.Delay(750);
                    IsSaving = false;
                    return;
                }
            }
            // Reached when there is no connection service, when it cannot send at once, or when
            // the send returns false; the connect page receives the same arguments.
            NavigationManager.NavigateTo(typeof(ConnectViewModel), connectDeviceArguments);        }

        public string Current {
            get { return m_currentValidator.ToString(m_Current, true); }
            set {
                // A parsed value is stored even when out of range; for example, "25" stores 25 and
                // sets IsCurrentValid to false. Unparsable text leaves m_Current unchanged and
                // raises no Current change.
                if (m_currentValidator.TryUpdate(value, out double val)) {
                    m_Current = val;
                    if (minCurrent <= val && val <= maxCurrent) {
                        IsCurrentValid = true;
                    }
                    else {
                        IsCurrentValid = false;
                    }
                    OnPropertyChanged("Current");
                } else {
                    IsCurrentValid = false;
                }
            }
        }


        public bool IsCurrentValid {
            get { return m_IsCurrentValid; }
            set {
                // The start command's enable check reads this flag, so it is re-queried on a change.
                if (SetProperty<bool>(ref m_IsCurrentValid, value))
                    (StartSimulationCommand as DelegateCommand)?.NotifyCanExecuteChanged();
            }
        }

        protected override void Activate(PageInfo pageInfo) {
            // The page's navigation argument is read as the connection service used by
            // ConfigSimulation.
            m_ConnectionService = pageInfo.GetArguments<IConnectionService>();
            base.Activate(pageInfo);
        }

    }

    /// <summary>
    /// Carries the action and simulation settings either to the connection service or to the
    /// connect page as navigation arguments.
    /// </summary>
    public class ConnectDeviceArguments
    {
        public ConnectDeviceArguments()
        {
        }

        public ConnectDeviceArguments(ConnectDeviceAction connectDeviceAction) {
            ConnectDeviceAction = connectDeviceAction;
        }

        public ConnectDeviceAction ConnectDeviceAction { get; set; }
        public bool SimulationDoStart { get; set; }
        public double SimulationCurrent { get; set; }
    }
}
