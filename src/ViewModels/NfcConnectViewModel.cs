/*
 * Runs the NFC connect screen and drives one transmitter operation, chosen by ConnectDeviceAction:
 * reading or monitoring, writing, resetting to defaults and reading back, changing the password,
 * or starting and stopping a simulation. EnableAsync clears the stored password and calls
 * StartScan. StartScan loops, calling the matching operation until one returns true or the view is
 * disabled. Each operation waits in ConnectAsync with a CancellationTokenSource kept in a shared
 * field, so StopScanAsync and DisableAsync can cancel a pending connect. The State property
 * rebuilds the header and the Run and Cancel commands, and error alerts end a manual scan session
 * first when the NFC service needs manual scanning.
 */
using System;
using System.Threading.Tasks;

namespace MineTra.ViewModels
{
    using System.Threading;
    using MineTra.Data;
    using MineTra.Enums;
    using MineTra.Services;
    using MineTra.Transmitters;
    using Okra.Core;
    using System.ComponentModel;
    using Android.Content;
    using Android.Nfc;
    using Plugin.CurrentActivity;
    using Minetra.Util.Shared;

    /// <summary>
    /// Nfc connect view model
    /// </summary>
    public class NfcConnectViewModel : ConnectViewModelBase
    {
        /// <summary>
        /// Animation interval.
        /// </summary>
        private const int AnimationInterval = 400;

        /// <summary>
        /// Default title.
        /// </summary>
        private const string DefaultTitle = "Scan and connect";

        /// <summary>
        /// NFC connection service.
        /// </summary>
        private readonly INfcConnectionService m_NfcConnectionService;

        /// <summary>
        /// Transmitter factory.
        /// </summary>
        private readonly TransmitterFactory m_TransmitterFactory;

        /// <summary>
        /// Project service.
        /// </summary>
        private readonly IProjectService m_ProjectService;

        /// <summary>
        /// Flags if connecting.
        /// </summary>
        private bool m_IsConnecting;

        /// <summary>
        /// CancellationToken source for scanning.
        /// </summary>
        private CancellationTokenSource m_CancellationTokenSource;

        /// <summary>
        /// Previous device.
        /// </summary>
        private NfcDeviceBase m_PreviousDevice;

        /// <summary>
        /// State.
        /// </summary>
        private NfcConnectViewModelState m_State;

        /// <summary>
        /// Debug purpose
        /// </summary>
        private TaskTimer m_TaskTimer = new TaskTimer();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="nfcConnectionService"></param>
        /// <param name="settingsService"></param>
        /// <param name="transmitterFactory"></param>
        /// <param name="dialogService"></param>
        /// <param name="projectService"></param>
        public NfcConnectViewModel(INfcConnectionService nfcConnectionService, ISettingsService settingsService,
            TransmitterFactory transmitterFactory, IDialogService dialogService, IProjectService projectService)
            : base(settingsService, dialogService)
        {
            m_NfcConnectionService = nfcConnectionService;
            m_ProjectService = projectService;

            m_TransmitterFactory = transmitterFactory;
            // Seeded from the service so that CanScan reflects the adapter state before any
            // PropertyChanged event arrives.
            IsConnectionEnabled = m_NfcConnectionService.IsNfcEnabled;
            // Lets the view react when NFC is switched on or off while the screen is shown.
            m_NfcConnectionService.PropertyChanged += NfcConnectionService_PropertyChanged;

            // CanScan is checked again whenever IsConnecting or IsWorkInProgress changes, because
            // both setters notify the command.
            ScanCommand = new DelegateCommand(Scan, CanScan);

            Title = DefaultTitle;
        }

        /// <summary>
        /// Only IsNfcEnabled changes matter here. The flag is always copied, but scanning is
        /// started or stopped only while the view is active, so an inactive view just keeps the new
        /// flag for its next EnableAsync.
        /// </summary>
        private async void NfcConnectionService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsNfcEnabled")
            {
                IsConnectionEnabled = m_NfcConnectionService.IsNfcEnabled;

                if (IsActive && IsConnectionEnabled)
                {
                    // StartScan cancels any pending connect before it starts a fresh scan loop.
                    StartScan();
                }
                else if (IsActive)
                {
                    await StopScanAsync();
                }
            }
        }

        /// <summary>
        /// State.
        /// </summary>
        private NfcConnectViewModelState State
        {
            get { return m_State; }
            set
            {
                // The return value of SetProperty is ignored, so the commands below are cleared
                // and rebuilt on every assignment, even when the state is unchanged. Only
                // WriteAnother leaves any command set.
                SetProperty(ref m_State, value);

                CancelCommand = null;
                RunCommand = null;

                switch (m_State)
                {
                    case NfcConnectViewModelState.Processing:
                        Header = "Processing. Keep close to Transmitter";

                        break;

                    case NfcConnectViewModelState.WriteAnother:
                        {
                            // Without manual scanning the scan loop is still running and waits for
                            // the next transmitter, so the header tells the user to move the phone
                            // to it.
                            if (m_NfcConnectionService.IsNfcManualScanRequired)
                            {
                                Header = "Write to another one?";
                            }
                            else
                            {
                                Header = "Write to another one? Move to next Transmitter";
                            }
                        }

                        if (m_NfcConnectionService.IsNfcManualScanRequired)
                        {
                            // In manual mode no scan loop is running after a write, so Run is the
                            // way to scan the next transmitter.
                            RunCommand = new DelegateCommand(Scan);
                        }

                        // Cancel in WriteAnother leaves the screen instead of writing again.
                        CancelCommand = new DelegateCommand(GoBack);

                        break;

                    default:
                        Header = "Move close to Transmitter";
                        break;
                }
            }
        }

        public override void ShowSettings()
        {
            // Opens the Android NFC settings screen from the current activity, so the user can
            // turn NFC on; the change then arrives through NfcConnectionService_PropertyChanged.
            var activity = CrossCurrentActivity.Current.Activity;
            Intent intent = new Intent(Android.Provider.Settings.ActionNfcSettings);
            activity.StartActivity(intent);
        }

        /// <summary>
        /// Manually flags if scan is required.
        /// </summary>
        public bool IsManualScanRequired
        {
            // Read straight from the service on each get, with no change notification of its own.
            get { return m_NfcConnectionService.IsNfcManualScanRequired; }
        }

        /// <summary>
        /// Flags if connecting.
        /// </summary>
        public bool IsConnecting
        {
            get { return m_IsConnecting; }
            set
            {
                // SetProperty returns false when the value is unchanged, and then the command is
                // not notified.
                if (!SetProperty(ref m_IsConnecting, value))
                {
                    return;
                }

                // CanScan depends on IsConnecting, so the Scan button is disabled for as long as a
                // scan loop runs.
                ScanCommand.NotifyCanExecuteChanged();
            }
        }

        protected override void OnIsWorkInProgressChanged()
        {
            base.OnIsWorkInProgressChanged();

            // CanScan also depends on IsWorkInProgress, so the command is notified of that change
            // as well.
            ScanCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Writes the configuration.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> WriteConfigurationAsync()
        {
            // Kept outside the loop because the device of a successful write is remembered after
            // the loop, in m_PreviousDevice.
            Exception exception = null;
            NfcDeviceBase device = null;

            try
            {
                // The user sign is set before the write payload is built, so the payload carries
                // it. The payload is built once and reused on every retry.
                TransmitterViewModel.Transmitter.UserSign = SettingsService.UserSign;
                var nfcConfiguration = TransmitterViewModel.Transmitter.GetNfcConfigurationForWrite();

                var tryAgain = true;

                // Retries after a new password or a lost tag. The loop also stops once
                // DisableAsync clears IsEnabled.
                while (tryAgain && IsEnabled)
                {
                    try
                    {
                        try
                        {
                            // Stored in the field so that StopScanAsync can cancel this wait; it
                            // is cleared once a device has connected.
                            m_CancellationTokenSource = new CancellationTokenSource();
                            device = await m_NfcConnectionService.ConnectAsync(m_CancellationTokenSource.Token);
                            m_CancellationTokenSource = null;

                            // The device just written to is still in range. It is closed, and the
                            // 3 s pause plus a false result make StartScan wait for a different
                            // device instead of writing the same one again.
                            if (device == m_PreviousDevice)
                            {
                                //Write to the same device again
                                device.Close();
                                await Task.Delay(TimeSpan.FromSeconds(3));
                                return false;
                            }

                            m_TaskTimer.BeginTask("NFC WriteConfigurationAsync");
                            State = NfcConnectViewModelState.Processing;
                            INfcCommandProcessor commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);

                            // Refuses to write a configuration meant for another transmitter type.
                            // The processor's manufacture id is checked before any data is sent.
                            if (!TransmitterViewModel.Transmitter.Metadata.IsCompatibleManufactureId(commandProcessor.ManufactureId))
                            {
                                await AlertErrorAsync("Wrong type of Transmitter");
                                return false;
                            }

                            IsReadOrWriteWorkInProgress = true;
                            await commandProcessor.WriteConfigurationAsync(device, nfcConfiguration, SettingsService.Password);
                            tryAgain = false;
                            m_TaskTimer.EndTask("NFC WriteConfigurationAsync");

                            // On success in manual mode the scan session is ended with an empty
                            // message.
                            if (m_NfcConnectionService.IsNfcManualScanRequired)
                            {
                                m_NfcConnectionService.EndManualScan("");
                            }
                        }
                        catch (NfcUnknownTagException ex)
                        {
                            exception = ex;
                        }
                        catch (NfcException ex)
                        {
                            exception = ex;
                        }
                        catch (NfcUserCancelException)
                        {
                            //Unless user press back during processing but has not found any device yet, this will not be called.
                            throw new NfcAbortException();
                        }
                        catch (NfcTimeoutException)
                        {
                            // A user cancel or a timeout becomes NfcAbortException, which the
                            // outer catch turns into true, and that ends the StartScan loop.
                            throw new NfcAbortException();
                        }
                        catch (TagLostException ex)
                        {
                            exception = ex;
                        }

                        // The exception is handled after the inner try, so the device can be
                        // closed and dialogs shown before the finally block runs.
                        if (exception is NfcUnknownTagException ex1)
                        {
                            await AlertErrorAsync("Unknown NFC tag type");
                            return false;
                        }
                        else if (exception is NfcException ex2)
                        {
                            // The device is closed and the busy flag cleared before any prompt, so
                            // no connection stays open while the user types.
                            m_CancellationTokenSource = null;
                            device?.Close();
                            IsReadOrWriteWorkInProgress = false;

                            // A wrong password asks for a new one. If one is given, continue runs
                            // the finally block and then reconnects and writes again with the new
                            // password.
                            if (ex2.Response.ResponseCode == ResponseCode.InvalidPassword)
                            {
                                if (await GetPasswordAsync("Transmitter is locked"))
                                {
                                    exception = null;
                                    continue;
                                }

                                return false;
                            }
                            else if (nfcConfiguration.IsWriteDisabled)
                            {
                                await AlertErrorAsync("NFC write is disabled for this Transmitter!");
                                return false;
                            }
                            else
                            {
                                await AlertErrorAsync(string.Format("Failed to write configuration: {0}", ex2.Message));
                                return false;
                            }
                        }
                        else if (exception is TagLostException ex3)
                        {
                            // A lost tag is not fatal: after the alert the loop reconnects and
                            // tries the same write again.
                            await AlertErrorAsync("Tag Lost. Remember to keep close to Transmitter during processing");
                            exception = null;
                            continue;
                        }
                        exception = null;
                    }
                    finally
                    {
                        // Runs on every pass, including continue and return, so each attempt ends
                        // with the state reset, the token cancelled and the device closed.
                        State = NfcConnectViewModelState.None;
                        m_CancellationTokenSource?.Cancel();
                        m_CancellationTokenSource = null;
                        device?.Close();
                        IsReadOrWriteWorkInProgress = false;
                    }
                }
            }
            catch (NfcAbortException)
            {
                // Aborts end the scan loop without an error dialog.
                return true;
            }
            catch (TaskCanceledException)
            {
                // Unlike ReadConfigurationAsync, a cancelled task here returns true, which ends
                // the scan loop.
                return true;
            }
            catch (Exception ex)
            {
                await AlertErrorAsync("Failed to write configuration");
                return false;
            }

            // Success path: the saving indicator shows for 750 ms and the device is remembered for
            // the same-device check. The WriteAnother prompt stays for 3 s, and false is returned
            // so StartScan keeps looping. In manual mode StartScan then ends the loop itself.
            IsSaving = true;
            await Task.Delay(750);
            IsSaving = false;
            m_PreviousDevice = device;
            State = NfcConnectViewModelState.WriteAnother;
            await Task.Delay(TimeSpan.FromSeconds(3));
            return false;
        }

        /// <summary>
        /// Reads the configuration.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ReadConfigurationAsync()
        {
            // Monitoring is refused at once when the service needs manual scanning. Returning true
            // after GoBack ends the scan loop.
            if (ConnectDeviceAction == ConnectDeviceAction.Monitoring && m_NfcConnectionService.IsNfcManualScanRequired)
            {
                await AlertAsync("NFC monitoring not supported", "Warning");
                GoBack();
                return true;
            }

            TransmitterViewModel transmitterViewModel;

            try
            {
                Exception exception = null;
                INfcTransmitterConfiguration configuration = null;
                var tryAgain = true;

                // The device and the manufacture id live outside the loop because the transmitter
                // view model is built from the id after the loop.
                MineTra.Data.NfcDeviceBase device = null;
                string manufactureId = "";
                string error;

                while (tryAgain && IsEnabled)
                {
                    try
                    {
                        try
                        {
                            m_CancellationTokenSource = new CancellationTokenSource();
                            // This token is not cleared after connecting; the finally block
                            // cancels and clears it.
                            device = await m_NfcConnectionService.ConnectAsync(m_CancellationTokenSource.Token);

                            {
                                State = NfcConnectViewModelState.Processing;
                            }

                            INfcCommandProcessor commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);
                            manufactureId = commandProcessor.ManufactureId;

                            if (ConnectDeviceAction == ConnectDeviceAction.Monitoring)
                            {
                                // Monitoring needs the transmitter to be online. An offline
                                // transmitter is reported, and false lets the loop wait for
                                // another scan.
                                if (!await commandProcessor.IsOnlineAsync(device))
                                {
                                    await AlertErrorAsync("Monitoring is not possible when offline!");
                                    return false;
                                }
                            }

                            IsReadOrWriteWorkInProgress = true;

                            m_TaskTimer.BeginTask("NFC ReadConfigurationAsync");
                            var result = await commandProcessor.ReadConfigurationAsync(device, SettingsService.Password);

                            // A stale configuration only raises a warning; the read result is
                            // still used.
                            if (!result.IsDataCurrent)
                            {
                                await AlertAsync("Configuration does not reflect what will be used once it gets power!", "Warning");
                            }

                            configuration = result.Configuration;
                            tryAgain = false;

                            if (m_NfcConnectionService.IsNfcManualScanRequired)
                            {
                                m_NfcConnectionService.EndManualScan("");
                            }

                            m_TaskTimer.EndTask("NFC ReadConfigurationAsync");
                        }
                        catch (NfcUserCancelException)
                        {
                            //Unless user press back during processing but has not found any device yet, this will not be called.
                            throw new NfcAbortException();
                        }
                        catch (NfcTimeoutException)
                        {
                            throw new NfcAbortException();
                        }
                        catch (NfcUnknownTagException ex)
                        {
                            exception = ex;
                        }
                        catch (NfcException ex)
                        {
                            exception = ex;
                        }
                        catch (TagLostException ex)
                        {
                            exception = ex;
                        }

                        if (exception is NfcUnknownTagException ex1)
                        {
                            await AlertErrorAsync("Unknown NFC tag type");
                            return false;
                        }
                        else if (exception is NfcException ex2)
                        {
                            m_CancellationTokenSource = null;
                            // Closes only a device that is still connected, since an earlier alert
                            // may already have closed it.
                            if (device?.IsConnected??false) device.Close(); //AlertAsync may have closed the device already.
                            IsReadOrWriteWorkInProgress = false;

                            // As in the write path, a new password leads to a full reconnect and
                            // read.
                            if (ex2.Response.ResponseCode == ResponseCode.InvalidPassword)
                            {
                                if (await GetPasswordAsync("Transmitter is locked"))
                                {
                                    exception = null;
                                    continue;
                                }

                                return false;
                            }
                            else
                            {
                                await AlertErrorAsync("Failed to read configuration");
                                return false;
                            }
                        }
                        else if (exception is TagLostException ex3)
                        {
                            // A lost tag shows an alert, then the loop reconnects and reads again.
                            await AlertErrorAsync("Tag Lost. Remember to keep close to Transmitter during processing!");
                            exception = null;
                            continue;
                        }
                        exception = null;
                    }
                    finally
                    {
                        // Runs on every pass, including continue and return, and leaves no token,
                        // device or busy flag behind.
                        State = NfcConnectViewModelState.None;
                        m_CancellationTokenSource?.Cancel();
                        m_CancellationTokenSource = null;
                        device?.Close();
                        IsReadOrWriteWorkInProgress = false;
                    }
                }

                // The factory turns the raw configuration into a transmitter view model. If the
                // loop ended because the view was disabled before any read, configuration is still
                // null and manufactureId empty when they reach the factory.
                transmitterViewModel = m_TransmitterFactory.CreateFromNfcConfiguration(manufactureId, configuration, out error);
                if (transmitterViewModel == null)
                {
                    await AlertErrorAsync(string.Format("Failed to read configuration: \n{0}", error));
                    return false;
                }
            }
            catch (NfcAbortException)
            {
                return true;
            }
            catch (TaskCanceledException)
            {
                // Unlike the write path, a cancelled task returns false, so StartScan keeps
                // scanning while the view is still enabled.
                return false;
            }
            catch (Exception ex)
            {
                await AlertErrorAsync("Failed to read configuration");
                return false;
            }

            // For a read, this page is popped first unless the page below it is Home. With a stack
            // [Home, Connect] the page at count-2 is Home, so nothing is popped. With [Home,
            // Project, Connect] the page at count-2 is Project, so GoBack runs before navigating.
            if (ConnectDeviceAction == ConnectDeviceAction.Read)
            {
                var navigationStack = NavigationManager.NavigationStack;
                var count = navigationStack.Count;
                if (count >= 2 && navigationStack[count-2].PageName != "Home")
                    GoBack();

                NavigationManager.NavigateTo(typeof(ConfigurationViewModel), new ProjectViewModel(transmitterViewModel), true);
            }
            else if (ConnectDeviceAction == ConnectDeviceAction.Monitoring)
            {
                // Monitoring uses the current temperature unit and passes the same NFC connection
                // service on to the monitoring page.
                transmitterViewModel.Transmitter.Unit = SettingsService.CurrentTemperatureUnit.Unit;
                var args = new MonitoringViewModelArguments(transmitterViewModel, m_NfcConnectionService);
                NavigationManager.NavigateTo(typeof(MonitoringViewModel), args, true);
            }

            return true;
        }

        /// <inheritdoc />
        public override Task EnableAsync()
        {
            // A second call while enabled does nothing, so an already running scan is not
            // restarted.
            if (IsEnabled)
            {
                return Task.CompletedTask;
            }

            // The stored password is cleared so each session starts without one; a locked
            // transmitter then asks for it.
            SettingsService.Password = string.Empty;
            IsEnabled = true;
            IsConnectionEnabled = m_NfcConnectionService.IsNfcEnabled;
            State = NfcConnectViewModelState.None;
            // StartScan is async void, so the returned task completes while scanning goes on in
            // the background.
            StartScan();

            return Task.CompletedTask;
        }

        /// <inheritdoc />
        public override async Task DisableAsync()
        {
            // IsEnabled is cleared first so that every operation loop and the StartScan loop stop
            // at their next check. Then the pending connect is cancelled.
            IsEnabled = false;

            await StopScanAsync();
        }

        /// <summary>
        /// Starts the scan.
        /// </summary>
        /// <param name="stopScan"></param>
        private async void StartScan(bool stopScan = true)
        {
            // Does nothing while NFC is off; scanning starts later from the PropertyChanged
            // handler.
            if (!IsConnectionEnabled)
            {
                return;
            }

            Title = "Scanning for devices...";

            // Every call in this class uses the default, so any earlier pending connect is always
            // cancelled first.
            if (stopScan)
            {
                await StopScanAsync();
            }

            IsAnimating = true;
            IsWorkInProgress = true;
            // Setting IsConnecting disables the Scan command until the finally block clears it.
            IsConnecting = true;
            bool isCompleted = false;

            try
            {
                // Each operation returns true to end the loop or false to try again. The loop also
                // ends once IsEnabled turns false.
                while (!isCompleted && IsEnabled)
                {
                    if (ConnectDeviceAction == ConnectDeviceAction.ChangePassword)
                    {
                        isCompleted = await ChangePasswordAsync();
                        continue;
                    }

                    if (ConnectDeviceAction == ConnectDeviceAction.ConfigSimulation)
                    {
                        isCompleted = await ConfigSimulationAsync();
                        continue;
                    }

                    // After a successful reset the action becomes Read, so the configuration is
                    // read back. If that read returns false, the next pass takes the Read branch
                    // and does not reset again. An abort from the reset goes back.
                    if (ConnectDeviceAction == ConnectDeviceAction.ResetToDefault)
                    {
                        try
                        {
                            isCompleted = await ResetToDefaultAsync();

                            if (isCompleted)
                            {
                                ConnectDeviceAction = ConnectDeviceAction.Read;
                                isCompleted = await ReadConfigurationAsync();
                            }
                        }
                        catch (NfcAbortException)
                        {
                            GoBack();
                            isCompleted = true;
                        }
                        continue;
                    }

                    if (ConnectDeviceAction == ConnectDeviceAction.Read || ConnectDeviceAction == ConnectDeviceAction.Monitoring)
                    {
                        isCompleted = await ReadConfigurationAsync();
                        continue;
                    }

                    if (ConnectDeviceAction == ConnectDeviceAction.Write)
                    {
                        isCompleted = await WriteConfigurationAsync();

                        // In manual mode the loop always ends after a write attempt and the
                        // WriteAnother prompt is shown. Without manual scanning only an abort or a
                        // cancel ends it.
                        if (m_NfcConnectionService.IsNfcManualScanRequired)
                        {
                            //Manual mode always asks to write another. Automode will not
                            isCompleted = true;
                            State = NfcConnectViewModelState.WriteAnother;
                        }

                        continue;
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                // Whatever ends the loop, including the exceptions swallowed above, the title,
                // token and flags are restored and any manual scan session still open is closed.
                Title = DefaultTitle;
                m_CancellationTokenSource?.Cancel();
                m_CancellationTokenSource = null;
                IsWorkInProgress = false;
                IsConnecting = false;
                IsReadOrWriteWorkInProgress = false;

                if (m_NfcConnectionService.IsNfcManualScanRequired && m_NfcConnectionService.IsNfcManualScanActive)
                {
                    m_NfcConnectionService.EndManualScan("");
                }

                await StopScanAsync();
            }
        }

        /// <summary>
        /// Resets the device to defaults. True means it succeeded. False means it failed or was
        /// cancelled, and StartScan scans again. NfcAbortException is passed up to the caller.
        /// </summary>
        private async Task<bool> ResetToDefaultAsync()
        {
            try
            {
                Exception exception = null;
                var tryAgain = true;

                MineTra.Data.NfcDeviceBase device = null;

                while (tryAgain && IsEnabled)
                {
                    try
                    {
                        try
                        {
                            // Stored so StopScanAsync can cancel the wait for a device.
                            m_CancellationTokenSource = new CancellationTokenSource();
                            device = await m_NfcConnectionService.ConnectAsync(m_CancellationTokenSource.Token);
                            State = NfcConnectViewModelState.Processing;

                            INfcCommandProcessor commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);
                            IsReadOrWriteWorkInProgress = true;
                            // Uses the stored password. A wrong password leads to a prompt and a
                            // retry below.
                            await commandProcessor.ResetToDefaultAsync(device, SettingsService.Password);
                            tryAgain = false;

                            // The saving indicator shows for 750 ms only after the reset succeeds.
                            IsSaving = true;
                            await Task.Delay(750);
                            IsSaving = false;
                        }
                        catch (TaskCanceledException)
                        {
                            //Exception will be thrown if task is cancelled in connecting
                            //Cancelling can be cause by NavigateToBefore or NavigateBack
                            return false;
                        }
                        catch (NfcUserCancelException)
                        {
                            //Unless user press back during processing but has not found any device yet, this will not be called.
                            throw new NfcAbortException();
                        }
                        catch (NfcTimeoutException)
                        {
                            throw new NfcAbortException();
                        }
                        catch (NfcUnknownTagException ex)
                        {
                            exception = ex;
                        }
                        catch (NfcException ex)
                        {
                            exception = ex;
                        }
                        catch (TagLostException ex)
                        {
                            exception = ex;
                        }

                        // Unknown tags and failures other than a wrong password end with false, so
                        // StartScan scans again for the reset.
                        if (exception is NfcUnknownTagException ex1)
                        {
                            await AlertErrorAsync("Unknown NFC tag type");
                            return false;
                        }
                        else if (exception is NfcException ex2)
                        {
                            // The device is closed before the password prompt so no connection
                            // stays open meanwhile.
                            m_CancellationTokenSource = null;
                            device?.Close();
                            IsReadOrWriteWorkInProgress = false;

                            if (ex2.Response.ResponseCode == ResponseCode.InvalidPassword)
                            {
                                if (await GetPasswordAsync("Transmitter is locked"))
                                {
                                    exception = null;
                                    continue;
                                }

                                return false;
                            }
                            else
                            {
                                await AlertErrorAsync("Failed to reset the configuration");
                                return false;
                            }
                        }
                        else if (exception is TagLostException ex3)
                        {
                            // After a lost tag the loop reconnects and resets again.
                            await AlertErrorAsync("Tag Lost. Remember to keep close to Transmitter during processing");
                            exception = null;
                            continue;
                        }
                        exception = null;
                    }
                    finally
                    {
                        // Runs on every pass, including continue and return, so each attempt
                        // leaves no token, device or busy flag behind.
                        State = NfcConnectViewModelState.None;
                        m_CancellationTokenSource?.Cancel();
                        m_CancellationTokenSource = null;
                        device?.Close();
                        IsReadOrWriteWorkInProgress = false;
                    }
                }
            }
            catch (NfcAbortException)
            {
                //Need to tell calling function to cancel command.
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure is reported and returns false, so StartScan asks for the reset
                // again.
                await AlertErrorAsync("Failed to reset the configuration");
                return false;
            }

            // Also reached when the loop ends because the view was disabled before the reset
            // finished.
            return true;
        }

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ChangePasswordAsync()
        {
            bool tryAgain = true;
            MineTra.Data.NfcDeviceBase device = null;

            while (tryAgain && IsEnabled)
            {
                try
                {
                    // Both passwords are asked for inside the loop, so every retry, including one
                    // after a lost tag, asks for them again. The current password field is
                    // prefilled with the stored password.
                    State = NfcConnectViewModelState.None;
                    var currentPassword = await GetPasswordAsync(SettingsService.Password, "Current Password");

                    // A null answer means the prompt was cancelled. The page goes back and true
                    // ends the scan loop.
                    if (currentPassword == null)
                    {
                        GoBack();
                        return true;
                    }

                    var newPassword = await GetPasswordAsync("", "New Password");

                    if (newPassword == null)
                    {
                        GoBack();
                        return true;
                    }

                    // Unlike the other operations, the busy flag is set before waiting for a
                    // device.
                    IsReadOrWriteWorkInProgress = true;

                    m_CancellationTokenSource = new CancellationTokenSource();
                    device = await m_NfcConnectionService.ConnectAsync(m_CancellationTokenSource.Token);
                    State = NfcConnectViewModelState.Processing;
                    INfcCommandProcessor commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);
                    await commandProcessor.ChangePasswordAsync(device, currentPassword, newPassword);
                    // The stored password is replaced only after the device has accepted the
                    // change.
                    SettingsService.Password = newPassword;

                    tryAgain = false;

                    IsSaving = true;
                    await Task.Delay(750);
                    IsSaving = false;
                }
                catch (NotImplementedException)
                {
                    // The command processor throws this when the change is not supported. The loop
                    // then asks for the passwords again.
                    await AlertErrorAsync("Change Password not supported offline");
                }
                catch (NfcUnknownTagException)
                {
                    await AlertErrorAsync("Unknown NFC tag type");
                    GoBack();
                    return true;
                }
                catch (NfcUserCancelException)
                {
                    // A cancel or a timeout leaves the page. Every exit of this method returns
                    // true, so one change-password pass always ends the scan loop.
                    GoBack();
                    return true;
                }
                catch (NfcTimeoutException)
                {
                    GoBack();
                    return true;
                }
                catch (TagLostException ex)
                {
                    // After a lost tag the loop goes round again and asks for both passwords.
                    await AlertErrorAsync("Tag Lost. Remember to keep close to Transmitter during processing!");
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other failure closes the device, reports the error and loops back to the
                    // password prompts.
                    m_CancellationTokenSource = null;
                    device?.Close();
                    IsReadOrWriteWorkInProgress = false;
                    await AlertErrorAsync("Failed to change password");
                }
                finally
                {
                    // Runs on every pass, including continue and return, so each attempt leaves no
                    // token, device or busy flag behind.
                    State = NfcConnectViewModelState.None;
                    m_CancellationTokenSource?.Cancel();
                    m_CancellationTokenSource = null;
                    device?.Close();
                    IsReadOrWriteWorkInProgress = false;
                }
            }

            // After a success the page goes back, unless the view was disabled meanwhile.
            if (IsEnabled)
            {
                GoBack();
            }

            return true;
        }

        /// <summary>
        /// Start simulation.
        /// </summary>
        /// <returns></returns>
        private async Task<bool> ConfigSimulationAsync()
        {
            MineTra.Data.NfcDeviceBase device = null;

            bool tryAgain = true;

            // When a manual scan session is already running, nothing is done and true ends the
            // scan loop.
            if (m_NfcConnectionService.IsNfcManualScanActive)
            {
                return true;
            }

            while (tryAgain && IsEnabled)
            {
                try
                {
                    State = NfcConnectViewModelState.None;

                    IsReadOrWriteWorkInProgress = true;

                    m_CancellationTokenSource = new CancellationTokenSource();
                    device = await m_NfcConnectionService.ConnectAsync(m_CancellationTokenSource.Token);
                    State = NfcConnectViewModelState.Processing;
                    INfcCommandProcessor commandProcessor = await NfcCommandProcessorFactory.CreateAsync(device);

                    // The arguments pick start, with the requested current, or stop.
                    if (ConnectDeviceArguments.SimulationDoStart)
                    {
                        await commandProcessor.StartSimulationAsync(device, ConnectDeviceArguments.SimulationCurrent);
                    }
                    else
                    {
                        //It seems no password check on stop. Just make sure to disable when simulation is disabled.
                        await commandProcessor.StopSimulationAsync(device);
                    }

                    tryAgain = false;

                    IsSaving = true;
                    // The saving indicator stays for 2500 ms in manual mode and 750 ms otherwise.
                    await Task.Delay(m_NfcConnectionService.IsNfcManualScanRequired ? 2500 : 750);
                    IsSaving = false;
                }
                catch (NotImplementedException ex)
                {
                    // The processor's own message is shown, and the loop waits for the device
                    // again.
                    await AlertErrorAsync(ex.Message);
                }
                catch (NfcUserCancelException)
                {
                    // A cancel, an unknown tag or a timeout leaves the page. Every exit here
                    // returns true, so the scan loop always ends after this method.
                    GoBack();
                    return true;
                }
                catch (NfcUnknownTagException)
                {
                    await AlertErrorAsync("Unknown NFC tag type");
                    GoBack();
                    return true;
                }

                catch (NfcTimeoutException)
                {
                    GoBack();
                    return true;
                }
                catch (TagLostException ex)
                {
                    // After a lost tag the loop reconnects and tries the same simulation command
                    // again.
                    await AlertErrorAsync("Tag Lost. Remember to keep close to Transmitter during processing!");
                    continue;
                }
                catch (Exception ex)
                {
                    // Any other failure closes the device, reports the error and tries again.
                    m_CancellationTokenSource = null;
                    device?.Close();
                    IsReadOrWriteWorkInProgress = false;
                    await AlertErrorAsync("Failed to start simulation");
                }
                finally
                {
                    // Runs on every pass, including continue and return, so each attempt leaves no
                    // token, device or busy flag behind.
                    State = NfcConnectViewModelState.None;
                    m_CancellationTokenSource?.Cancel();
                    m_CancellationTokenSource = null;
                    device?.Close();
                    IsReadOrWriteWorkInProgress = false;
                }
            }

            // After a success the page goes back, unless the view was disabled meanwhile.
            if (IsEnabled)
            {
                GoBack();
            }
            return true;
        }

        /// <summary>
        /// Stops the scan.
        /// </summary>
        private async Task StopScanAsync()
        {
            // Cancelling the token makes any pending ConnectAsync stop. IsConnecting is left
            // alone; only the finally block of StartScan clears it.
            Title = DefaultTitle;
            m_CancellationTokenSource?.Cancel();
            m_CancellationTokenSource = null;
            IsAnimating = false;

            // IsWorkInProgress is set on the UI thread, and the continuation does not need to come
            // back to the calling context.
            await RunOnUIThreadAsync(() => IsWorkInProgress = false).ConfigureAwait(false);
        }

        /// <summary>
        /// Scans this instance.
        /// </summary>
        private async void Scan()
        {
            // Entry point for both ScanCommand and the WriteAnother Run command.
            StartScan();
        }

        /// <summary>
        /// Determines whether this instance can scan.
        /// Used by scan command.
        /// </summary>
        /// <returns></returns>
        private bool CanScan()
        {
            // A scan may start only when nothing is running, no scan loop is active and NFC is on.
            return !IsWorkInProgress && !IsConnecting && IsConnectionEnabled;
        }

        private async Task AlertErrorAsync(string message)
        {
            // In manual mode the scan session is ended with the message before the error dialog is
            // shown. Otherwise only the dialog is shown.
            if (m_NfcConnectionService.IsNfcManualScanRequired)
            {
                Console.WriteLine($@"NfcConnectViewModel AlertErrorAsync: {message}");
                m_NfcConnectionService.EndManualScan(message);
                await DialogService.AlertAsync(message, title: "Error");
            }
            else
            {
                await DialogService.AlertAsync(message, "Error");
            }
        }

        private async Task AlertAsync(string message, string title = "")
        {
            // While a manual scan session is active, the message ends the session and no dialog is
            // shown. Otherwise a dialog is shown, with a title only if one was given.
            if (m_NfcConnectionService.IsNfcManualScanRequired && m_NfcConnectionService.IsNfcManualScanActive)
            {
                Console.WriteLine($@"NfcConnectViewModel Alert: {message}");
                m_NfcConnectionService.EndManualScan(message);
            }
            else if (title == "")
            {
                await DialogService.AlertAsync(message);
            }
            else
            {
                await DialogService.AlertAsync(message, title);
            }
        }
    }
}
