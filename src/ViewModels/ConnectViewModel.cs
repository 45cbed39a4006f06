/*
 * Coordinates a Bluetooth and an optional NFC connection view model on the scan-and-connect page,
 * keeping one of them current at a time. On navigation to the page it picks the starting method
 * from Bluetooth state, NFC state, whether an NFC device is already active and the saved
 * connection type, then enables it; leaving the page disables it. Property changes from the child
 * view models are relayed as changes of the combined header, flags and switch text. They also
 * drive a three-frame scan animation that runs on a one-shot timer, which re-arms itself under a
 * lock. While Bluetooth is current, the first NFC tag read switches to NFC.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using MineTra.Data;
using MineTra.Enums;
using MineTra.Fonts;
using MineTra.Services;
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(ConnectViewModel))]
    public class ConnectViewModel : ProgressViewModelBase
    {
        /// <summary>
        /// Milliseconds between animation frames; used as the timer's due time with no period, so
        /// each tick must re-arm the timer.
        /// </summary>
        private const int AnimationInterval = 400;

        private const string DefaultTitle = "Scan and connect";

        private readonly IConnectionServiceProvider m_ConnectionServiceProvider;

        private readonly ISettingsService m_SettingsService;

        private readonly TransmitterFactory m_TransmitterFactory;

        private readonly IDialogService m_DialogService;

        private readonly IProjectService m_ProjectService;

        /// <summary>
        /// Backing field for CurrentConnectViewModel; null until InitializeConnectionMethodAsync
        /// assigns it during NavigatedTo.
        /// </summary>
        private ConnectViewModelBase m_CurrentConnectViewModel;

        private string m_ScanAnimationImage;

        /// <summary>
        /// Index 0 to 2 into whichever frame array AnimationImages returns; it wraps after 2 on
        /// each tick and is reset to 0 on stop.
        /// </summary>
        private int m_CurrentAnimationImageIndex;

        /// <summary>
        /// One-shot timer, null while the animation is stopped; StartAnimation relies on the null
        /// to avoid creating a second timer.
        /// </summary>
        private Timer m_AnimationTimer;

        // Held while the animation timer is disposed or re-armed, so a tick never re-arms a disposed one.
        private readonly object m_AnimationLock = new object();

        // Store animation images locally.
        private readonly string[] m_EmptyAnimationImages;

        private readonly string[] m_BleAnimationImages;

        private readonly string[] m_NfcAnimationImages;

        private readonly string[] m_BleNfcAnimationImages;

        /// <summary>
        /// Set when NFC became current because a device was already active or a tag was read; while
        /// NFC is current it hides the switch back to Bluetooth unless a manual scan is required.
        /// NavigatedTo clears it.
        /// </summary>
        private bool m_NfcSwitchOnTag;

        [System.Composition.ImportingConstructor]
        public ConnectViewModel(IConnectionServiceProvider connectionServiceProvider,
                                ISettingsService settingsService,
                                TransmitterFactory transmitterFactory,
                                IDialogService dialogService,
                                IProjectService projectService,
                                IPermissionsService permissionsService)
        {
            m_ConnectionServiceProvider = connectionServiceProvider;
            m_ProjectService = projectService;
            m_SettingsService = settingsService;

            m_TransmitterFactory = transmitterFactory;

            m_DialogService = dialogService;

            ShowBluetoothSettingsCommand = new DelegateCommand(ShowBluetoothSettings);

            ShowNfcSettingsCommand = new DelegateCommand(ShowNfcSettings);

            SwitchConnectionTypeCommand = new DelegateCommand(SwitchConnectionType);

            // The Bluetooth child always exists; commands and properties use it without null
            // checks.
            BluetoothConnectViewModel = new BluetoothConnectViewModel(m_ConnectionServiceProvider.BluetoothConnectionService, m_SettingsService, m_TransmitterFactory, m_DialogService, m_ProjectService, permissionsService);

            // The NFC child is created only when the service exists and reports NFC support, so a
            // null NfcConnectViewModel means no NFC here and every NFC-related member checks for
            // it.
            if (m_ConnectionServiceProvider.NfcConnectionService is not null &&
                m_ConnectionServiceProvider.NfcConnectionService.IsNfcSupported)
            {
                NfcConnectViewModel = new NfcConnectViewModel(m_ConnectionServiceProvider.NfcConnectionService, m_SettingsService, m_TransmitterFactory, m_DialogService, m_ProjectService);

                // NFC state can change while Bluetooth is current, so the NFC child's changes are
                // followed here in addition to those of the current child.
                NfcConnectViewModel.PropertyChanged += NfcConnectViewModel_PropertyChanged;
            }

            // Initialize animation image collections.
            m_EmptyAnimationImages = new[]
                {
                    IconFonts.ScanAnimation_1,
                    IconFonts.ScanAnimation_2,
                    IconFonts.ScanAnimation_3
                };

            m_BleAnimationImages = new[]
                {
                    IconFonts.ScanBluetoothAnimation_1,
                    IconFonts.ScanBluetoothAnimation_2,
                    IconFonts.ScanBluetoothAnimation_3
                };

            m_BleNfcAnimationImages = new[]
                {
                    IconFonts.ScanBluetoothNfcAnimation_1,
                    IconFonts.ScanBluetoothNfcAnimation_2,
                    IconFonts.ScanBluetoothNfcAnimation_3
                };

            m_NfcAnimationImages = new[]
                {
                    IconFonts.ScanNfcAnimation_1,
                    IconFonts.ScanNfcAnimation_2,
                    IconFonts.ScanNfcAnimation_3
                };

            Title = DefaultTitle;
        }

        /// <summary>
        /// Relays NFC changes as changes of the combined properties that read NFC state, and starts
        /// or stops the animation to match the current child.
        /// </summary>
        private void NfcConnectViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateAnimation();

            OnPropertyChanged(() => Header);

            OnPropertyChanged(() => IsNfcDisabled);

            OnPropertyChanged(() => SwitchConnectionTypeText);

            OnPropertyChanged(() => IsConnectionTypeSwitchPossible);
        }

        /// <summary>
        /// The setter moves this subscription on each switch, so only the current child's changes
        /// arrive here.
        /// </summary>
        private void CurrentConnectViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Mirrors the current child's busy state onto this page's progress flag.
            IsWorkInProgress = CurrentConnectViewModel.IsWorkInProgress;

            UpdateAnimation();

            OnPropertyChanged(() => Header);

            OnPropertyChanged(() => IsBluetoothActiveAndDisabled);

            OnPropertyChanged(() => IsBluetoothActiveAndEnabled);

            OnPropertyChanged(() => IsBluetoothActive);

            OnPropertyChanged(() => IsNfcManualScanActive);

            OnPropertyChanged(() => IsNfcDisabled);

            OnPropertyChanged(() => SwitchConnectionTypeText);

            OnPropertyChanged(() => IsConnectionTypeSwitchPossible);

            OnPropertyChanged(() => IsSaving);
        }

        /// <summary>
        /// The device/connection setup view model.
        /// </summary>
        public BluetoothConnectViewModel BluetoothConnectViewModel { get; private set; }

        public NfcConnectViewModel NfcConnectViewModel { get; private set; }

        public ConnectDeviceAction ConnectDeviceAction
        {
            get;
            set;
        }

        public ConnectDeviceArguments ConnectDeviceArguments
        {
            get;
            set;
        }

        /// <summary>
        /// Empty when no switch applies. Example: Bluetooth current, NFC enabled and no manual scan
        /// gives an empty string; NFC current gives "Switch to Bluetooth".
        /// </summary>
        public string SwitchConnectionTypeText
        {
            get
            {
                var result = "";

                if (CurrentConnectViewModel == BluetoothConnectViewModel && 
                     NfcConnectViewModel != null &&
                     NfcConnectViewModel.IsConnectionEnabled == false)
                {
                    result = "Switch to NFC";
                }
                else if (CurrentConnectViewModel == NfcConnectViewModel)
                {
                    result = "Switch to Bluetooth";
                }
                else if (CurrentConnectViewModel == BluetoothConnectViewModel && 
                         NfcConnectViewModel != null && 
                         NfcConnectViewModel.IsManualScanRequired)
                {
                    result = "Switch to NFC";
                }

                return result;
            }
        }

        /// <summary>
        /// Checks run in order: no NFC child gives false; a required manual scan gives true
        /// whichever child is current; NFC current gives true unless it was reached by a tag;
        /// otherwise true only while the NFC connection is disabled.
        /// </summary>
        public bool IsConnectionTypeSwitchPossible
        {
            get
            {
                if (NfcConnectViewModel is null)
                {
                    return false;
                }

                if (NfcConnectViewModel.IsManualScanRequired)
                {
                    return true;
                }

                if (CurrentConnectViewModel == NfcConnectViewModel)
                {
                    return !m_NfcSwitchOnTag;
                }

                return NfcConnectViewModel.IsConnectionEnabled == false;
            }
        }

        public ConnectViewModelBase CurrentConnectViewModel
        {
            get => m_CurrentConnectViewModel;

            private set
            {
                // Reassigning the same child returns early, so it is not subscribed twice.
                if (m_CurrentConnectViewModel == value)
                {
                    return;
                }

                // The outgoing child is deactivated and unsubscribed before the new one is
                // attached; its connection is disabled separately by SwitchCurrentViewModelAsync.
                if (m_CurrentConnectViewModel is not null)
                {
                    m_CurrentConnectViewModel.IsActive = false;

                    m_CurrentConnectViewModel.PropertyChanged -= CurrentConnectViewModel_PropertyChanged;
                }

                m_CurrentConnectViewModel = value;

                // The page's action and arguments are handed to each child as it becomes current,
                // so Activate must have set them before the first switch.
                m_CurrentConnectViewModel.ConnectDeviceAction = ConnectDeviceAction;

                m_CurrentConnectViewModel.ConnectDeviceArguments = ConnectDeviceArguments;

                m_CurrentConnectViewModel.IsActive = true;

                m_CurrentConnectViewModel.PropertyChanged += CurrentConnectViewModel_PropertyChanged;

                // Every derived property that depends on which child is current is raised here,
                // since none of them has its own backing field.
                OnPropertyChanged(nameof(CurrentConnectViewModel));

                OnPropertyChanged(() => IsBluetoothActiveAndDisabled);

                OnPropertyChanged(() => IsBluetoothActiveAndEnabled);

                OnPropertyChanged(() => IsBluetoothActive);

                OnPropertyChanged(() => IsNfcManualScanActive);

                OnPropertyChanged(() => IsNfcDisabled);

                OnPropertyChanged(() => SwitchConnectionTypeText);

                OnPropertyChanged(() => IsConnectionTypeSwitchPossible);

                OnPropertyChanged(() => IsSaving);
            }
        }

        public DelegateCommand ShowBluetoothSettingsCommand { get; private set; }

        public DelegateCommand ShowNfcSettingsCommand { get; private set; }

        public ICommand SwitchConnectionTypeCommand { get; private set; }

        /// <summary>
        /// True when settings list more than one connection type, regardless of whether an NFC
        /// child exists.
        /// </summary>
        public bool SupportsMultipleConnectionTypes
        {
            get { return m_SettingsService.SupportedConnectionTypes.Length > 1; }
        }

        public bool IsNfcManualScanActive
        {
            get { return NfcConnectViewModel?.IsManualScanRequired ?? false; }
        }

        public bool IsBluetoothActive
        {
            get { return CurrentConnectViewModel == BluetoothConnectViewModel; }
        }

        public bool IsBluetoothActiveAndDisabled
        {
            // False whenever NFC is current; together with IsBluetoothActive and
            // IsBluetoothActiveAndEnabled it lets the view tell the Bluetooth states apart.
            get { return IsBluetoothActive && BluetoothConnectViewModel.IsConnectionEnabled == false; }
        }

        public bool IsSaving => (CurrentConnectViewModel?.IsSaving ?? false);

        public bool IsBluetoothActiveAndEnabled
        {
            get { return IsBluetoothActive && BluetoothConnectViewModel.IsConnectionEnabled; }
        }

        public bool IsNfcDisabled
        {
            // True only when an NFC child exists, its connection is disabled, and Bluetooth is not
            // both current and enabled; for example NFC off while NFC is current gives true.
            get { return NfcConnectViewModel is not null && NfcConnectViewModel.IsConnectionEnabled == false && IsBluetoothActiveAndEnabled == false; }
        }

        public string Header
        {
            get 
            {
                // Empty before a child is chosen; with Bluetooth current but disabled, NFC's
                // header is shown if NFC is enabled, otherwise a no-method message.
                if (CurrentConnectViewModel is null)
                {
                    return string.Empty;
                }

                if (CurrentConnectViewModel == BluetoothConnectViewModel)
                {
                    if (!BluetoothConnectViewModel.IsConnectionEnabled)
                    {
                        if (NfcConnectViewModel is null ||
                            !NfcConnectViewModel.IsConnectionEnabled)
                        {
                            return "No available connection method";
                        }

                        return NfcConnectViewModel.Header;
                    }

                    return BluetoothConnectViewModel.Header;
                }

                // Reaching here means NFC is current, so NfcConnectViewModel is not null.
                return !NfcConnectViewModel.IsConnectionEnabled ? "NFC not available" : NfcConnectViewModel.Header;
            }
        }

        /// <summary>
        /// The image that is currently shown by the scan animation.
        /// </summary>
        public string ScanAnimationImage
        {
            get { return m_ScanAnimationImage; }
            set { SetProperty(ref m_ScanAnimationImage, value); }
        }

        /// <summary>
        /// Gets the images that are used for the connection animation.
        /// </summary>
        public string[] AnimationImages
        {
            get
            {
                // Bluetooth current and enabled gives the combined frames if NFC is also enabled,
                // else Bluetooth frames; in every other case NFC frames when NFC is enabled, else
                // the empty set.
                if (CurrentConnectViewModel == BluetoothConnectViewModel &&
                    BluetoothConnectViewModel.IsConnectionEnabled)
                {
                    return NfcConnectViewModel?.IsConnectionEnabled == true ? m_BleNfcAnimationImages : m_BleAnimationImages;
                }

                return NfcConnectViewModel?.IsConnectionEnabled == true ? m_NfcAnimationImages : m_EmptyAnimationImages;
            }
        }

        /// <summary>
        /// Runs before NavigatedTo: hands the navigation context to both children and reads the
        /// page arguments, whose action the setter later copies into the current child.
        /// </summary>
        protected override void Activate(PageInfo pageInfo)
        {
            base.Activate(pageInfo);

            BluetoothConnectViewModel.NavigationContext = NavigationContext;

            if (NfcConnectViewModel != null)
            {
                NfcConnectViewModel.NavigationContext = NavigationContext;
            }

            // The result is dereferenced on the next line, so navigation to this page needs
            // ConnectDeviceArguments.
            ConnectDeviceArguments = pageInfo.GetArguments<ConnectDeviceArguments>();

            ConnectDeviceAction = ConnectDeviceArguments.ConnectDeviceAction;

            // The current project's transmitter, or null without a project, goes to both children;
            // the NFC child also gets the action directly because the setter passes it only when
            // NFC becomes current.
            if (m_ProjectService.CurrentProject is not null)
            {
                BluetoothConnectViewModel.TransmitterViewModel = m_ProjectService.CurrentProject.TransmitterViewModel;

                if (NfcConnectViewModel != null)
                {
                    NfcConnectViewModel.TransmitterViewModel = m_ProjectService.CurrentProject.TransmitterViewModel;
                    NfcConnectViewModel.ConnectDeviceAction = ConnectDeviceAction;
                }
            }
            else
            {
                BluetoothConnectViewModel.TransmitterViewModel = null;

                if (NfcConnectViewModel != null)
                {
                    NfcConnectViewModel.TransmitterViewModel = null;
                    NfcConnectViewModel.ConnectDeviceAction = ConnectDeviceAction;
                }
            }
        }

        /// <summary>
        /// The awaits make the base NavigatedTo run only after a connection method is chosen and
        /// enabled.
        /// </summary>
        protected override async void NavigatedTo(PageNavigationMode navigationMode)
        {
            // Cleared so a tag switch from an earlier visit does not hide the switch back to
            // Bluetooth.
            m_NfcSwitchOnTag = false;

            // Initialize connection mode.
            await InitializeConnectionMethodAsync();

            // Shows the first frame of the chosen set right away; the timer itself is started only
            // through UpdateAnimation.
            ScanAnimationImage = AnimationImages[m_CurrentAnimationImageIndex];

            // Enable current connection.
            await CurrentConnectViewModel.EnableAsync();

            base.NavigatedTo(navigationMode);
        }

        /// <summary>
        /// Only the current child needs disabling, since the other was disabled when it was
        /// switched away from; the tag handler is detached as well.
        /// </summary>
        protected override async void NavigatingFrom(PageNavigationMode navigationMode)
        {
            // Disable all connections.
            await CurrentConnectViewModel.DisableAsync();

            if (NfcConnectViewModel != null)
            {
                m_ConnectionServiceProvider.NfcConnectionService.TagReceived -= NfcConnectionService_TagReceived;
            }

            base.NavigatingFrom(navigationMode);
        }

        private void ShowBluetoothSettings()
        {
            BluetoothConnectViewModel.ShowSettings();
        }

        private void ShowNfcSettings()
        {
            NfcConnectViewModel.ShowSettings();
        }

        /// <summary>
        /// The current child is swapped first so bindings and subscriptions follow at once, then
        /// the old connection is disabled before the new one is enabled.
        /// </summary>
        private async Task SwitchCurrentViewModelAsync(ConnectViewModelBase newViewModel)
        {
            if (newViewModel == CurrentConnectViewModel)
            {
                return;
            }

            var oldViewModel = CurrentConnectViewModel;

            CurrentConnectViewModel = newViewModel;

            await oldViewModel.DisableAsync();

            await newViewModel.EnableAsync();
        }

        /// <summary>
        /// Example of the order: with both radios on and NFC saved as the type, Bluetooth wins
        /// because the both-enabled check precedes the saved-NFC check; with neither radio on, NFC
        /// is chosen for manual scanning.
        /// </summary>
        private async Task InitializeConnectionMethodAsync()
        {
            bool isBluetoothEnabled = await m_ConnectionServiceProvider.BluetoothConnectionService.GetBluetoothEnabledAsync();

            if (NfcConnectViewModel is null)
            {
                CurrentConnectViewModel = BluetoothConnectViewModel;
            }
            else
            {
                // The && skips the active-device query when NFC is off.
                bool isDeviceScanned = m_ConnectionServiceProvider.NfcConnectionService.IsNfcEnabled && await m_ConnectionServiceProvider.NfcConnectionService.HasActiveDeviceAsync();

                if (isDeviceScanned)
                {
                    // If the device is already scanned, always choose NFC to establish a connection.
                    CurrentConnectViewModel = NfcConnectViewModel;

                    m_NfcSwitchOnTag = true;
                }
                else if (m_SettingsService.ConnectionType == ConnectionType.Bluetooth && isBluetoothEnabled)
                {
                    // If the connection type is Bluetooth, first choose BLE.
                    CurrentConnectViewModel = BluetoothConnectViewModel;
                }
                else if (isBluetoothEnabled && m_ConnectionServiceProvider.NfcConnectionService.IsNfcEnabled)
                {
                    // If Bluetooth is active, the BLE connection is favored.
                    CurrentConnectViewModel = BluetoothConnectViewModel;
                }
                else if (m_SettingsService.ConnectionType == ConnectionType.Nfc && m_ConnectionServiceProvider.NfcConnectionService.IsNfcEnabled)
                {
                    // If the connection type is NFC, first choose NFC.
                    CurrentConnectViewModel = NfcConnectViewModel;
                }
                else if (m_ConnectionServiceProvider.NfcConnectionService.IsNfcEnabled)
                {
                    // If NFC is possible, the NFC connection is favored.
                    CurrentConnectViewModel = NfcConnectViewModel;
                }
                else if (isBluetoothEnabled)
                {
                    // Otherwise a connection via BT can be tried.
                    CurrentConnectViewModel = BluetoothConnectViewModel;
                }
                else
                {
                    // As last resort, establish connection via NFC (manual scanning mode).
                    CurrentConnectViewModel = NfcConnectViewModel;
                }
            }

            // A tag is listened for only while Bluetooth is current, so reading one switches to
            // NFC.
            if (CurrentConnectViewModel == BluetoothConnectViewModel && NfcConnectViewModel != null)
            {
                m_ConnectionServiceProvider.NfcConnectionService.TagReceived += NfcConnectionService_TagReceived;
            }
        }

        /// <summary>
        /// The chosen type is saved before switching, so the next InitializeConnectionMethodAsync
        /// can prefer it.
        /// </summary>
        private async void SwitchConnectionType()
        {
            if (NfcConnectViewModel == null || BluetoothConnectViewModel == null)
            {
                return;
            }

            if (CurrentConnectViewModel == NfcConnectViewModel)
            {
                m_SettingsService.ConnectionType = ConnectionType.Bluetooth;

                await SwitchCurrentViewModelAsync(BluetoothConnectViewModel);
            }
            else
            {
                m_SettingsService.ConnectionType = ConnectionType.Nfc;

                await SwitchCurrentViewModelAsync(NfcConnectViewModel);
            }
        }

        /// <summary>
        /// Creates a timer only if none exists, so repeated UpdateAnimation calls while animating
        /// keep one timer; the infinite period makes it fire once per arming.
        /// </summary>
        private void StartAnimation()
        {
            if (m_AnimationTimer == null)
            {
                // Initial animation tick should be executed after some time to avoid useless startup overhead.
                m_AnimationTimer = new Timer(OnAnimationTimerTick, null, AnimationInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Disposing and clearing the field under the lock means a tick in progress finds null and
        /// cannot re-arm it; afterwards the first frame is shown again on the UI thread.
        /// </summary>
        private async void StopAnimation()
        {
            lock (m_AnimationLock)
            {
                if (m_AnimationTimer != null)
                {
                    m_AnimationTimer.Dispose();
                    m_AnimationTimer = null;
                }
            }

            m_CurrentAnimationImageIndex = 0;

            await RunOnUIThreadAsync(() => { ScanAnimationImage = AnimationImages[m_CurrentAnimationImageIndex]; }).ConfigureAwait(false);
        }

        /// <summary>
        /// Called on every relayed property change; CurrentConnectViewModel must already be set.
        /// </summary>
        private void UpdateAnimation()
        {
            if (CurrentConnectViewModel.IsAnimating)
            {
                StartAnimation();
            }
            else
            {
                StopAnimation();
            }
        }
        
        /// <summary>
        /// Runs on a thread-pool thread: advances the frame, sets the image on the UI thread, then
        /// re-arms under the lock, skipping the re-arm if StopAnimation cleared the field
        /// meanwhile.
        /// </summary>
        private async void OnAnimationTimerTick(object state)
        {
            ++m_CurrentAnimationImageIndex;

            // Example: index 2 becomes 3 and is reset to 0, giving the cycle 0, 1, 2, 0.
            m_CurrentAnimationImageIndex = m_CurrentAnimationImageIndex > 2 ? 0 : m_CurrentAnimationImageIndex;

            await RunOnUIThreadAsync(() =>
                                     {
                                         ScanAnimationImage = AnimationImages[m_CurrentAnimationImageIndex];
                                     }).ConfigureAwait(false);

            lock (m_AnimationLock)
            {
                m_AnimationTimer?.Change(AnimationInterval, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Unsubscribes first so only the first tag triggers a switch; the flag then hides the
        /// switch back while NFC is current.
        /// </summary>
        private async void NfcConnectionService_TagReceived(object sender, EventArgs e)
        {
            m_ConnectionServiceProvider.NfcConnectionService.TagReceived -= NfcConnectionService_TagReceived;

            if (CurrentConnectViewModel == BluetoothConnectViewModel && NfcConnectViewModel != null)
            {
                m_NfcSwitchOnTag = true;

                await SwitchCurrentViewModelAsync(NfcConnectViewModel);
            }
        }
    }
}
