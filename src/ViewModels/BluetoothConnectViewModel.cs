/*
 * Runs the Bluetooth device picker. It scans for a fixed time and lists the scanned devices,
 * marking the connected one. When the user picks a device, it pairs with it and runs the step
 * chosen by ConnectDeviceAction: write, read, monitoring, reset, password change or simulation.
 * Devices mirrors the service's ScannedDevices in two ways: a CollectionChanged handler, and full
 * rebuilds in EnableAsync, CloseCurrentDeviceAsync and the Bluetooth status handler. EnableAsync
 * attaches the event handlers and DisableAsync detaches them and stops scanning. A connect attempt
 * that ends in ConnectionLost closes the device and starts a fresh scan.
 */
using Android.Content;
using MineTra.Data;
using MineTra.Enums;
using Okra.Core;
using Okra.Navigation;
using Plugin.CurrentActivity;
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MineTra.ViewModels
{
    public class BluetoothConnectViewModel : ConnectViewModelBase
    {
        /// <summary>
        /// Scan length in milliseconds. StartScanAsync arms a one-shot timer with this due time and
        /// a Timeout.Infinite period, so each scan stops on its own after 20 000 ms unless it is
        /// stopped earlier.
        /// </summary>
        private const int ScanInterval = 20000; // 20 Sec
        /// <summary>
        /// StopScanAsync and the end of every connect attempt put this title back in place of the
        /// scanning or connecting title.
        /// </summary>
        private const string DefaultTitle = "Scan and connect";

        private readonly Services.IBluetoothConnectionService    m_BluetoothConnectionService;
        private readonly TransmitterFactory          m_TransmitterFactory;
        private readonly Services.IProjectService       m_ProjectService;
        private readonly Services.IPermissionsService   m_PermissionsService;

        /// <summary>
        /// True only while ConnectNewDevice runs. CanConnectDevice and CanScan both read it, so
        /// neither command can start during a connect.
        /// </summary>
        private bool                                             m_IsConnecting;
        private ObservableCollection<BluetoothDeviceViewModel>   m_Devices;
        /// <summary>
        /// Null when no stop is pending. StartScanAsync disposes any previous timer before creating
        /// a new one, so at most one scheduled stop exists at a time.
        /// </summary>
        private Timer                                            m_ScanTimer;
        /// <summary>
        /// Timing aid: BeginTask and EndTask calls with the same name bracket the connect, read and
        /// stop steps.
        /// </summary>
        private Minetra.Util.Shared.TaskTimer                    m_TaskTimer = new Minetra.Util.Shared.TaskTimer();

        public BluetoothConnectViewModel(Services.IBluetoothConnectionService bluetoothConnectionService, Services.ISettingsService settingsService, TransmitterFactory transmitterFactory, Services.IDialogService dialogService, Services.IProjectService projectService, Services.IPermissionsService permissionsService)
            : base(settingsService, dialogService)
        {
            m_BluetoothConnectionService = bluetoothConnectionService;
            m_ProjectService             = projectService;
            m_TransmitterFactory         = transmitterFactory;
            m_PermissionsService         = permissionsService;

            // Commands
            ConnectCommand = new DelegateCommand<BluetoothDeviceViewModel>(device => ConnectNewDevice(device), device => CanConnectDevice(device));
            // CanScan changes with IsWorkInProgress, IsConnecting and IsConnectionEnabled. The
            // first two re-raise NotifyCanExecuteChanged on this command when they change.
            ScanCommand    = new DelegateCommand(Scan, () => CanScan);

            Title  = DefaultTitle;
            Header = "Select Modem";
        }

        public override void ShowSettings()
        {
            // Starts the standard Android Bluetooth settings screen from the current foreground
            // activity.
            CrossCurrentActivity.Current.Activity.StartActivity(new Intent("android.settings.BLUETOOTH_SETTINGS"));
        }

        public Okra.Core.DelegateCommand<BluetoothDeviceViewModel> ConnectCommand { get; private set; }

        public ObservableCollection<BluetoothDeviceViewModel> Devices
        {
            get => m_Devices;
            // Rebuilds assign a new collection here, so bindings get a new instance.
            // OnDevicesChanged always adds into whichever instance is current.
            set => SetProperty(ref m_Devices, value, nameof(Devices));
        }
        
        public bool IsConnecting
        {
            get => m_IsConnecting;
            set
            {
                // SetProperty returns false when the value is unchanged, and then none of the
                // notifications below are raised.
                if (!SetProperty(ref m_IsConnecting, value, nameof(IsConnecting)))
                {
                    return;
                }

                // Both commands' can-execute checks and the CanScan property read IsConnecting, so
                // all three are re-notified.
                ScanCommand.NotifyCanExecuteChanged();
                ConnectCommand.NotifyCanExecuteChanged();
                OnPropertyChanged(() => CanScan);
            }
        }

        /// <summary>
        /// CanScan also depends on IsWorkInProgress, so every change of that flag re-notifies the
        /// commands and CanScan the same way the IsConnecting setter does.
        /// </summary>
        protected override void OnIsWorkInProgressChanged()
        {
            base.OnIsWorkInProgressChanged();
            ScanCommand.NotifyCanExecuteChanged();
            ConnectCommand.NotifyCanExecuteChanged();
            OnPropertyChanged(() => CanScan);
        }

        /// <summary>
        /// Async void because it runs from a command. Every exception is caught below, so
        /// failures reach the user only through the alerts and the result value.
        /// </summary>
        private async void ConnectNewDevice(BluetoothDeviceViewModel deviceViewModel)
        {
            m_TaskTimer.BeginTask("BLE ConnectNewDevice");
            // These flags go up before the scan stop is awaited, so the commands are disabled at
            // once and a second tap can't start another connect.
            IsConnecting = true;
            IsReadOrWriteWorkInProgress = true;
            BluetoothConnectViewModelResult result = BluetoothConnectViewModelResult.Success;

            // Scanning is stopped before pairing or reading, and it runs again only through
            // CloseCurrentDeviceAsync when the result is ConnectionLost. The stop resets the title
            // and the busy flag, so they are set after it.
            await StopScanAsync();
            Title = "Connecting to device...";
            IsWorkInProgress = true;

            try
            {
                m_TaskTimer.BeginTask("BLE Connect Device");
                // Three cases: another device is connected, so it is dropped and the picked one is
                // paired; the picked device is recorded but its link is down, so the attempt
                // alerts and ends as ConnectionLost; the picked device is connected and up, so
                // pairing is skipped.
                var currentlyConnectedDevice = m_BluetoothConnectionService.ConnectedDevice;

                if (currentlyConnectedDevice != null)
                {
                    // The other device's connection is dropped and the local copy set to null, so
                    // the pairing check below runs for the picked device.
                    if (currentlyConnectedDevice != deviceViewModel.Device)
                    {
                        m_BluetoothConnectionService.Disconnect();
                        currentlyConnectedDevice = null;
                    }
                    else
                    if (!currentlyConnectedDevice.IsConnected)
                    {
                        await DialogService.AlertAsync("Connection Lost. Rescanning.", null, null);
                        result = BluetoothConnectViewModelResult.ConnectionLost;
                        // The exception carries no message. It only jumps to the catch, which
                        // finds result already set to ConnectionLost and skips its own alert.
                        throw new Exception();
                    }
                }

                // Pairing runs whenever the picked device isn't the one already connected,
                // including when nothing was connected.
                if (currentlyConnectedDevice != deviceViewModel.Device)
                {
                    if (!await deviceViewModel.Device.PairAsync())
                    {
                        await DialogService.AlertAsync(string.Format("Unable to connect with {0}. Please make sure device is not already connected to anything.", deviceViewModel.Device.PresentationName), null, null);
                        result = BluetoothConnectViewModelResult.ConnectionLost;
                        throw new Exception();
                    }
                }
                m_TaskTimer.EndTask("BLE Connect Device");
                // The picked device is recorded on the service, and its address text is stored in
                // settings, before any action runs.
                m_BluetoothConnectionService.ConnectedDevice = deviceViewModel.Device;
                SettingsService.ConnectedDevice = deviceViewModel.Device.Address.ToString();
                UpdateConnectedDevice();

                // If the service reports no link after pairing, no action runs and the attempt
                // ends in a rescan.
                if (!m_BluetoothConnectionService.IsConnected)
                {
                    result = BluetoothConnectViewModelResult.ConnectionLost;
                }
                else
                if (ConnectDeviceAction == ConnectDeviceAction.Write)
                {
                    result = await WriteConfigurationAsync(m_BluetoothConnectionService.ConnectedDevice);
                }
                else
                if ((ConnectDeviceAction == ConnectDeviceAction.Read) || (ConnectDeviceAction == ConnectDeviceAction.Monitoring))
                {
                    m_TaskTimer.BeginTask("Read BLE Config");
                    result = await ReadConfigurationAsync(deviceViewModel.Device);
                    m_TaskTimer.EndTask("Read BLE Config");
                }
                else
                if (ConnectDeviceAction == ConnectDeviceAction.ResetToDefault)
                {
                    // After a successful reset, the action becomes Read, so ReadConfigurationAsync
                    // then opens the configuration screen for the device. A failed reset returns
                    // its result without reading.
                    result = await ResetToDefaultAsync(m_BluetoothConnectionService.ConnectedDevice);
                    if (result == BluetoothConnectViewModelResult.Success)
                    {
                        ConnectDeviceAction = ConnectDeviceAction.Read;        
                        result = await ReadConfigurationAsync(deviceViewModel.Device);
                    }
                }
                else
                if (ConnectDeviceAction == ConnectDeviceAction.ChangePassword)
                {
                    result = await ChangePasswordAsync(m_BluetoothConnectionService.ConnectedDevice);
                }
                else
                if (ConnectDeviceAction == ConnectDeviceAction.ConfigSimulation)
                {
                    result = await ConfigSimulationAsync(m_BluetoothConnectionService.ConnectedDevice, ConnectDeviceArguments);
                }
            }
            catch (Exception)
            {
                // The deliberate throws above have alerted and set ConnectionLost already; any
                // other exception is alerted here and ends in a rescan too.
                if (result != BluetoothConnectViewModelResult.ConnectionLost)
                {
                    await DialogService.AlertAsync("Connection failed. Rescanning.", null, null);
                    result = BluetoothConnectViewModelResult.ConnectionLost;
                }
            }
            finally
            {
                // Runs after success, failure or any exception. It restores the title and clears
                // all busy flags, and the IsConnecting setter re-enables the commands.
                Title = DefaultTitle;
                IsWorkInProgress = false;
                IsConnecting = false;
                IsReadOrWriteWorkInProgress = false;
            }
            m_TaskTimer.EndTask("BLE ConnectNewDevice");
            // Only ConnectionLost leads to close-and-rescan. A Failure leaves the device recorded
            // as connected and the list unchanged.
            if (result == BluetoothConnectViewModelResult.ConnectionLost)
            {
                await CloseCurrentDeviceAsync();
            }
        }

        /// <summary>
        /// Closes the service's connected device, rebuilds the list, re-marks the connected entry
        /// and starts a new scan. The scan does not start if BLE permissions are refused.
        /// </summary>
        private async Task CloseCurrentDeviceAsync()
        {
            m_BluetoothConnectionService.CloseConnectedDevice();

            // OrderByDescending on a bool puts true before false, so connected devices come first
            // and then names ascend. For example, A, B (connected) and C become B, A, C.
            var sortedDevices = m_BluetoothConnectionService.ScannedDevices.OrderByDescending(device => device.IsConnected).ThenBy(device => device.PresentationName);

            Devices = new ObservableCollection<BluetoothDeviceViewModel>(sortedDevices.Select(device => new BluetoothDeviceViewModel(device)));
            UpdateConnectedDevice();
            await StartScanAsync();
        }
        /// <summary>
        /// Returns ConnectionLost when the link is down, no transmitter is loaded, the device can't
        /// be identified, or a write gets no reply. Returns Failure on a refusal or a mismatch. On
        /// success it leaves the screen.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> WriteConfigurationAsync(BleDeviceBase bleDevice)
        {
            if (!m_BluetoothConnectionService.IsConnected || TransmitterViewModel == null)
            {
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (string.IsNullOrEmpty(bleDevice.ManufactureId))
            {
                await DialogService.AlertAsync("Unable to identify connected transmitter.", null, null);
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            // Compatibility here uses the transmitter metadata's own check, while reset and
            // password change require exact ManufactureId equality.
            if (!TransmitterViewModel.Transmitter.Metadata.IsCompatibleManufactureId(bleDevice.ManufactureId))
            {
                await DialogService.AlertAsync("Incompatible transmitter for configuration", null, null);
                return BluetoothConnectViewModelResult.Failure;
            }

            var responseCode = await bleDevice.WriteConfigurationAsync(TransmitterViewModel.Transmitter.GetBluetoothConfiguration());

            // For a locked or password-protected device, it unlocks with the stored password,
            // prompting on a wrong one, and then retries the write once. A second lock response
            // ends in the failure branch below.
            if ((responseCode == ResponseCode.ModeLocked) || (responseCode == ResponseCode.PasswordProtected))
            {
                BluetoothConnectViewModelResult result = await UnlockDeviceAsync(bleDevice);
                if (result != BluetoothConnectViewModelResult.Success)
                {
                    return result;
                }
                responseCode = await bleDevice.WriteConfigurationAsync(TransmitterViewModel.Transmitter.GetBluetoothConfiguration());
            }

            if (responseCode != ResponseCode.Success)
            {
                // A null response code means no reply and is reported as a lost connection, which
                // leads to a rescan. Any other non-success code is a device-side refusal and
                // returns Failure.
                if (responseCode.HasValue)
                {
                    await DialogService.AlertAsync("Failed to write configuration", null, null);
                }
                else
                {
                    await DialogService.AlertAsync("Connection Lost.", null, null);
                }

                return !responseCode.HasValue ? BluetoothConnectViewModelResult.ConnectionLost : BluetoothConnectViewModelResult.Failure;
            }

            // UserSign from settings is assigned before the identity text is built. The identity
            // write is skipped when that text is null or empty.
            TransmitterViewModel.Transmitter.UserSign = SettingsService.UserSign;
            string identity = TransmitterViewModel.Transmitter.GetBluetoothIdentityConfiguration();
            if (!string.IsNullOrEmpty(identity))
            {
                responseCode = await bleDevice.WriteIdentityAsync(identity);
                if (responseCode != ResponseCode.Success)
                {
                    if (responseCode.HasValue)
                    {
                        await DialogService.AlertAsync("Failed to write configuration", null, null);
                    }
                    else
                    {
                        await DialogService.AlertAsync("Connection Lost.", null, null);
                    }

                    return !responseCode.HasValue ? BluetoothConnectViewModelResult.ConnectionLost : BluetoothConnectViewModelResult.Failure;
                }
            }

            // Holds IsSaving true for a fixed 750 ms, then GoBack leaves this screen.
            IsSaving = true;
            await Task.Delay(750);
            IsSaving = false;

            GoBack();

            return BluetoothConnectViewModelResult.Success;
        }

        /// <summary>
        /// Uses the same checks and unlock-then-retry-once pattern as the write path. It does not
        /// call GoBack, because ConnectNewDevice follows a successful reset with a read and
        /// navigation.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> ResetToDefaultAsync(BleDeviceBase bleDevice)
        {
            if (!m_BluetoothConnectionService.IsConnected || TransmitterViewModel == null)
            {
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (string.IsNullOrEmpty(bleDevice.ManufactureId))
            {
                await DialogService.AlertAsync("Unable to identify connected transmitter.", null, null);
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (bleDevice.ManufactureId != TransmitterViewModel.Transmitter.Metadata.ManufactureId)
            {
                await DialogService.AlertAsync("Incompatible transmitter for reset to default", null, null);
                return BluetoothConnectViewModelResult.Failure;
            }

            var responseCode = await bleDevice.ResetToDefaultAsync();

            if ((responseCode == ResponseCode.ModeLocked) || (responseCode == ResponseCode.PasswordProtected))
            {
                BluetoothConnectViewModelResult result = await UnlockDeviceAsync(bleDevice);
                if (result != BluetoothConnectViewModelResult.Success)
                {
                    return result;
                }

                responseCode = await bleDevice.ResetToDefaultAsync();
            }

            if (responseCode != ResponseCode.Success)
            {
                if (responseCode.HasValue)
                {
                    await DialogService.AlertAsync("Failed to reset to default", null, null);
                }
                else
                {
                    await DialogService.AlertAsync("Connection Lost.", null, null);
                }

                return !responseCode.HasValue ? BluetoothConnectViewModelResult.ConnectionLost : BluetoothConnectViewModelResult.Failure;
            }

            IsSaving = true;
            await Task.Delay(750);
            IsSaving = false;

            return BluetoothConnectViewModelResult.Success;
        }

        /// <summary>
        /// Prompts for the current password, prefilled from settings, and then a new one. A null
        /// result from either prompt counts as cancel: it leaves the screen and returns Failure.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> ChangePasswordAsync(BleDeviceBase bleDevice)
        {
            if (!m_BluetoothConnectionService.IsConnected || TransmitterViewModel == null)
            {
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (string.IsNullOrEmpty(bleDevice.ManufactureId))
            {
                await DialogService.AlertAsync("Unable to identify connected transmitter.", null, null);
                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            if (bleDevice.ManufactureId != TransmitterViewModel.Transmitter.Metadata.ManufactureId)
            {
                await DialogService.AlertAsync("Incompatible transmitter for Change Password", null, null);
                return BluetoothConnectViewModelResult.Failure;
            }

            var currentPassword = await GetPasswordAsync(SettingsService.Password, "Current Password");
            if (currentPassword == null)
            {
                GoBack();
                return BluetoothConnectViewModelResult.Failure;
            }

            var newPassword = await GetPasswordAsync(string.Empty, "New Password");
            if (newPassword == null)
            {
                GoBack();
                return BluetoothConnectViewModelResult.Failure;
            }

            // No unlock retry here; the current password is sent with the request itself. On
            // success the new password replaces the stored one, so later unlocks use it.
            var responseCode = await bleDevice.ChangePasswordAsync(currentPassword, newPassword);
            if (responseCode != ResponseCode.Success)
            {
                if (responseCode.HasValue)
                {
                    await DialogService.AlertAsync("Failed to change password", null, null);
                }

                return !responseCode.HasValue ? BluetoothConnectViewModelResult.ConnectionLost : BluetoothConnectViewModelResult.Failure;
            }

            SettingsService.Password = newPassword;
            IsSaving = true;
            await Task.Delay(750);
            IsSaving = false;

            GoBack();

            return BluetoothConnectViewModelResult.Success;
        }

        /// <summary>
        /// The service does the work, and this method turns its result into UI. ConnectionLost
        /// gives the unidentified-transmitter alert, Failure gives the simulation alert, and
        /// Success gives the saving pause and GoBack.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> ConfigSimulationAsync(BleDeviceBase bleDevice, ConnectDeviceArguments connectDeviceArguments)
        {
            var result = await m_BluetoothConnectionService.ConfigSimulationAsync(bleDevice, connectDeviceArguments);
            if (result == BluetoothConnectViewModelResult.ConnectionLost)
            {
                await DialogService.AlertAsync("Unable to identify connected transmitter.", null, null);
            }

            else if (result == BluetoothConnectViewModelResult.Failure)
            {
                await DialogService.AlertAsync("Failed to start Simulation", null, null);
            }

            if (result == BluetoothConnectViewModelResult.Success)
            {
                IsSaving = true;
                await Task.Delay(750);
                IsSaving = false;
                GoBack();
            }
            
            return result;
        }

        /// <summary>
        /// Reads the identity text, the configuration text and then the device status, builds a
        /// transmitter through the factory, and navigates by action. An empty identity or
        /// configuration returns ConnectionLost even when the link is still up, so ConnectNewDevice
        /// rescans; only the alert wording depends on the link state.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> ReadConfigurationAsync(BleDeviceBase bleDevice)
        {
            if (string.IsNullOrEmpty(bleDevice.ManufactureId))
            {
                if (m_BluetoothConnectionService.IsConnected == false)
                {
                    await DialogService.AlertAsync("Connection Lost.", null, null);
                }
                else
                {
                    await DialogService.AlertAsync("Unable to identify connected transmitter.", null, null);
                }

                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            var deviceInfo = await bleDevice.ReadIdentityAsync();
            if (string.IsNullOrEmpty(deviceInfo))
            {
                if (m_BluetoothConnectionService.IsConnected == false)
                {
                    await DialogService.AlertAsync("Connection Lost.", null, null);
                }
                else
                {
                    await DialogService.AlertAsync("Failed to read configuration. Make sure the device is connected to a Transmitter", null, null);
                }

                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            var configuration = await bleDevice.ReadConfigurationAsync();
            if (string.IsNullOrEmpty(configuration))
            {
                if (m_BluetoothConnectionService.IsConnected == false)
                { 
                    await DialogService.AlertAsync("Connection Lost.", null, null);
                }

                else
                {
                    await DialogService.AlertAsync("Failed to read configuration. Make sure the device is connected to a Transmitter", null, null);
                }

                return BluetoothConnectViewModelResult.ConnectionLost;
            }

            // Status is optional. On null it is fetched once more after an unlock. If it is still
            // null, the transmitter is built without it.
            var deviceStatus = await m_BluetoothConnectionService.GetDeviceStatusAsync(SettingsService.Password, CancellationToken.None);
            if (deviceStatus == null)
            {
                if ((await UnlockDeviceAsync(bleDevice)) == BluetoothConnectViewModelResult.Success)
                {
                    deviceStatus = await m_BluetoothConnectionService.GetDeviceStatusAsync(SettingsService.Password, CancellationToken.None);
                }
            }

            // The device's command interface derives the product id from the identity text. The
            // factory gets it along with the manufacture id and both raw strings, and returns null
            // when it cannot build a transmitter from them.
            var productId = bleDevice.CommandInterface.GetProductId(deviceInfo);
            if (string.IsNullOrEmpty(productId))
            {
                await DialogService.AlertAsync("Failed to read product id", null, null);
                return BluetoothConnectViewModelResult.Failure;
            }

            var manufactureId = bleDevice.CommandInterface.ManufactureId;
            var transmitterViewModel = m_TransmitterFactory.CreateFromBluetoothConfiguration(manufactureId, productId, deviceInfo, configuration);
            if (transmitterViewModel == null)
            {
                await DialogService.AlertAsync("Either the configuration data is corrupt or it contains data not supported by the app.", null, null);
                return BluetoothConnectViewModelResult.Failure;
            }
            
            if (deviceStatus != null)
            {
                transmitterViewModel.Transmitter.UpdateFromDeviceStatus(deviceStatus);
            }

            // Read opens the configuration screen. Monitoring sets the temperature unit from
            // settings and opens monitoring with this service. Any other action navigates nowhere
            // but still returns Success.
            if (ConnectDeviceAction == ConnectDeviceAction.Read)
            {
                NavigationManager.NavigateTo(typeof(ConfigurationViewModel), new ProjectViewModel(transmitterViewModel), true);
            }
            else if (ConnectDeviceAction == ConnectDeviceAction.Monitoring)
            {
                transmitterViewModel.Transmitter.Unit = SettingsService.CurrentTemperatureUnit.Unit;
                var monitoringArgs = new MonitoringViewModelArguments(transmitterViewModel, m_BluetoothConnectionService, false);
                NavigationManager.NavigateTo(typeof(MonitoringViewModel), monitoringArgs, true);
            }

            return BluetoothConnectViewModelResult.Success;
        }

        private bool CanConnectDevice(BluetoothDeviceViewModel deviceViewModel)
        {
            // Both the null check and the connecting check are re-evaluated when IsConnecting
            // changes.
            return !IsConnecting && (deviceViewModel != null);
        }

        /// <summary>
        /// Clears the stored password, so unlocks start with an empty one. It builds the sorted
        /// list before subscribing to CollectionChanged. If a device is recorded but its link is
        /// down, it closes the device and rescans; otherwise it scans only when Bluetooth is on and
        /// the list is empty.
        /// </summary>
        public override async Task EnableAsync()
        {
            IsEnabled = true;
            SettingsService.Password = string.Empty;
            m_BluetoothConnectionService.BluetoothStatusChanged += OnBluetoothStatusChanged;
            IsConnectionEnabled = await m_BluetoothConnectionService.GetBluetoothEnabledAsync();
            var sortedDevices = m_BluetoothConnectionService.ScannedDevices.OrderByDescending(device => device.IsConnected).ThenBy(device => device.PresentationName);

            this.Devices = new ObservableCollection<BluetoothDeviceViewModel>(sortedDevices.Select(device => new BluetoothDeviceViewModel(device)));
            UpdateConnectedDevice();

            m_BluetoothConnectionService.ScannedDevices.CollectionChanged += OnDevicesChanged;
            if ((m_BluetoothConnectionService.ConnectedDevice != null) && (m_BluetoothConnectionService.IsConnected == false))
            {
                await CloseCurrentDeviceAsync();
            }
            else
            if (IsConnectionEnabled && (Devices.Count == 0))
            {
                await this.StartScanAsync();
            }
        }

        /// <summary>
        /// ShouldDisconnectOnSleep is false only for Monitoring, the one action that passes this
        /// service on to the next screen.
        /// </summary>
        public override async Task DisableAsync()
        {
            IsEnabled = false;
            m_BluetoothConnectionService.BluetoothStatusChanged -= OnBluetoothStatusChanged;
            m_BluetoothConnectionService.ScannedDevices.CollectionChanged -= OnDevicesChanged;
            await this.StopScanAsync();
            m_BluetoothConnectionService.ShouldDisconnectOnSleep = (ConnectDeviceAction != ConnectDeviceAction.Monitoring);
            Devices?.Clear();
        }

        /// <summary>
        /// Returns without scanning when BLE permissions aren't granted, leaving the title and
        /// flags untouched. Otherwise it sets the title and busy flag, replaces the stop timer and
        /// starts the service scan.
        /// </summary>
        private async Task StartScanAsync()
        {
            if (!await m_PermissionsService.EnsureBlePermissionsAsync())
            {
                return;
            }
            Title = "Scanning for devices...";
            IsWorkInProgress = true;
            m_ScanTimer?.Dispose();
            m_ScanTimer = new Timer(OnScanTimerTick, null, ScanInterval, Timeout.Infinite);
            IsAnimating = true;
            await m_BluetoothConnectionService.StartScanAsync();
        }

        /// <summary>
        /// Only Add and Reset are mirrored; removals, replacements and moves leave Devices as is.
        /// Added devices go to the end unsorted, then the connected marks are recomputed.
        /// </summary>
        private void OnDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var device in e.NewItems.OfType<BleDeviceBase>())
                    {
                        Devices.Add(new BluetoothDeviceViewModel(device));
                    }

                    UpdateConnectedDevice();
                    break;

                case NotifyCollectionChangedAction.Reset:
                    Devices.Clear();
                    break;
            }
        }

        /// <summary>
        /// Exceptions from the service stop are swallowed, so the timer and flags are still
        /// cleared. After ConfigureAwait(false) the rest may run off the UI thread, so
        /// IsWorkInProgress is set through RunOnUIThreadAsync. The title is set before the await.
        /// </summary>
        private async Task StopScanAsync()
        {
            m_TaskTimer.BeginTask("BLE StopScanAsync");
            Title = DefaultTitle;
            try
            {
                await m_BluetoothConnectionService.StopScanAsync().ConfigureAwait(false);
            }
            catch(Exception)
            {

            }
            m_TaskTimer.EndTask("BLE StopScanAsync");
            if (m_ScanTimer != null)
            {
                m_ScanTimer.Dispose();
                m_ScanTimer = null;
            }

            IsAnimating = false;
            await RunOnUIThreadAsync(() => IsWorkInProgress = false).ConfigureAwait(false);
        }

        /// <summary>
        /// Timer callbacks return void and run on a thread-pool thread, hence async void and the
        /// UI-thread hop inside StopScanAsync.
        /// </summary>
        private async void OnScanTimerTick(object state)
        {
            await this.StopScanAsync().ConfigureAwait(false);
        }

        /// <summary>
        /// Re-reads the Bluetooth state on the UI thread and clears the list when Bluetooth is off.
        /// While this screen is active, it rebuilds the list (unsorted here) and scans when
        /// Bluetooth is on, and stops scanning when it is off.
        /// </summary>
        private async void OnBluetoothStatusChanged(object sender, EventArgs e)
        {
            await RunOnUIThreadAsync(async () =>
            {
                IsConnectionEnabled = await m_BluetoothConnectionService.GetBluetoothEnabledAsync();
                if (!IsConnectionEnabled)
                {
                    Devices?.Clear();
                }

                if (IsActive)
                {
                    if (IsConnectionEnabled)
                    {
                        Devices = new ObservableCollection<BluetoothDeviceViewModel>(m_BluetoothConnectionService.ScannedDevices.Select(device => new BluetoothDeviceViewModel(device)));
                        UpdateConnectedDevice();
                        await this.StartScanAsync();
                    }
                    else
                    {
                        await this.StopScanAsync();
                    }
                }
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Marks the entry whose address equals the connected device's address. With no connected
        /// device, ?. yields null for the comparison.
        /// </summary>
        private void UpdateConnectedDevice()
        {
            foreach (var device in Devices)
            {
                if (device.Device.Address == m_BluetoothConnectionService.ConnectedDevice?.Address)
                {
                    device.IsConnectedDevice = true;
                }
                else
                {
                    device.IsConnectedDevice = false;
                }
            }
        }

        /// <summary>
        /// Loops until a result: Success on unlock, ConnectionLost on no reply, and Failure on any
        /// code other than InvalidPassword. On InvalidPassword it prompts and retries, reading
        /// SettingsService.Password again each pass; a false prompt result returns Failure.
        /// </summary>
        private async Task<BluetoothConnectViewModelResult> UnlockDeviceAsync(BleDeviceBase device)
        {
            var title = "Transmitter is locked";
            while (true)
            {
                var responseCode = await device.UnlockDevice(SettingsService.Password);

                if (responseCode == ResponseCode.Success)
                {
                    return BluetoothConnectViewModelResult.Success;
                }

                if (responseCode == null)
                {
                    return BluetoothConnectViewModelResult.ConnectionLost;
                }

                if (responseCode != ResponseCode.InvalidPassword)
                {
                    return BluetoothConnectViewModelResult.Failure;
                }

                if (!await GetPasswordAsync(title))
                {
                    return BluetoothConnectViewModelResult.Failure;
                }

                // Later prompts use this title instead of "Transmitter is locked".
                title = "Password is wrong";
            }
        }

        /// <summary>
        /// Closes every connection on the service before scanning again.
        /// </summary>
        private async void Scan()
        {
            m_BluetoothConnectionService.CloseAll();
            await StartScanAsync();
        }

        /// <summary>
        /// For example, during a connect IsConnecting is true, so scanning stays disabled even with
        /// Bluetooth on and nothing else busy.
        /// </summary>
        public bool CanScan => !IsWorkInProgress && !IsConnecting && IsConnectionEnabled;
    }

}
