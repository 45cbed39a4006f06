/*
 * Backs the home page: it exposes the values the view binds to (title, logo, license text,
 * background colour) and a set of commands, each of which either navigates to another view model
 * through NavigationManager or calls a service. License acceptance is checked through the settings
 * service against the current app version, and the result also sets the application-wide settings
 * menu flag. When the page is reached by going back while the current project has unsaved changes,
 * it asks the user whether to save and then clears the current project. The Android title bar is
 * hidden while this page is shown and restored when leaving it.
 */
using System;
using System.Windows.Input;
using Acr.UserDialogs;
using MineTra.Enums;
using MineTra.Services;
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.ViewModels
{
    /// <summary>
    /// Registers this view model with Okra navigation under the page name "Home".
    /// </summary>
    [ViewModelExport("Home")]
    public class MainViewModel : ViewModelBase
    {
        /// <summary>
        /// Colours are kept as hex strings to match the string-typed BackgroundColor property.
        /// </summary>
        private const string PrimaryColor = "#FF0065B2";
        private const string NormalBackColor = "#FFFFFF";

        private readonly IProjectService m_ProjectService;
        private readonly IDialogService m_DialogService;
        private readonly IBrowserService m_BrowserService;

        private readonly ISettingsService m_SettingsService;
        private readonly IAppInfoService m_AppInfoService;

        private string m_BackgroundColor;

        /// <summary>
        /// The services are supplied by MEF composition through this constructor rather than
        /// created here.
        /// </summary>
        [System.Composition.ImportingConstructor]
        public MainViewModel(ISettingsService settingsService, IAppInfoService appInfoService, IProjectService projectService, IDialogService dialogService, IBrowserService browserService)
        {
            m_SettingsService = settingsService;
            m_AppInfoService = appInfoService;

            m_ProjectService = projectService;
            m_DialogService = dialogService;
            m_BrowserService = browserService;

            // Each command only forwards to a private method, so the navigation and service logic
            // lives in those methods below.
            ReadCommand = new DelegateCommand(() => { Read(); });
            NewProjectCommand = new DelegateCommand(() => { NewProject(); });
            ProjectsCommand = new DelegateCommand(() => { ShowProjects(); });
            MonitoringCommand = new DelegateCommand(() => { ShowMonitoring(); });
            GoToCompanyHomePageCommand = new DelegateCommand(() => { GoToCompanyHomePage(); });
            ShowSettingsCommand = new DelegateCommand(() => { ShowSettings(); });
            AcceptLicenseCommand = new DelegateCommand(() => { AcceptLicense(); });
            DeclineLicenseCommand = new DelegateCommand(() => { DeclineLicense(); });

            // set default values
            BackgroundColor = PrimaryColor;

            Title = "";

            // The settings menu stays suppressed until the license for the running app version is
            // accepted; AcceptLicense lifts it again.
            OkraApplication.m_IgnoreSettingsMenu = !LicenseAccepted;
        }

        public string Icon => "\uF1D8";

        /// <summary>
        /// Re-reads the embedded license file on every get rather than caching the text.
        /// </summary>
        public string LicenseText => EmbeddedFileHelper.ReadAllText("license_agreement.txt");

        public string Logo => "Logo_White_Jaldeto.png";

        public int LogoHeight => 45;

        public string LicenseTitle => "Scroll down";

        public string BackgroundColor
        {
            get { return m_BackgroundColor; }
            set { SetProperty(ref m_BackgroundColor, value); }
        }

        public ICommand DeclineLicenseCommand { get; private set; }

        public ICommand AcceptLicenseCommand { get; private set; }

        public ICommand ReadCommand { get; private set; }

        public ICommand NewProjectCommand { get; private set; }

        public ICommand ProjectsCommand { get; private set; }

        public ICommand MonitoringCommand { get; private set; }

        public ICommand GoToCompanyHomePageCommand { get; private set; }

        public ICommand ShowSettingsCommand { get; private set; }

        private void AcceptLicense()
        {
            // Lifts the settings menu block first, then stores the acceptance for the current
            // version, then raises PropertyChanged for LicenseAccepted by hand because that
            // property is computed and has no setter to do it.
            OkraApplication.m_IgnoreSettingsMenu = false;
            m_SettingsService.LicenseAccept(m_AppInfoService.AppVersion);
            OnPropertyChanged(() => LicenseAccepted);
        }

        private void DeclineLicense()
        {
            // Only shows a message, and the alert is not awaited; no state changes, so
            // LicenseAccepted keeps its value and the settings menu stays suppressed.
            m_DialogService.AlertAsync("Please Close application", null, null);
        }

        /// <summary>
        /// Queried from the settings service on every read, passing the current AppVersion.
        /// </summary>
        public bool LicenseAccepted => m_SettingsService.IsLicenseAccepted(m_AppInfoService.AppVersion);

        public bool ShouldShowSettingsIcon => false;

        protected override async void NavigatedTo(PageNavigationMode navigationMode)
        {
            Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Never);

            base.NavigatedTo(navigationMode);

            // Removing the handler before adding it keeps a single subscription even though
            // NavigatedTo runs each time this page is shown.
            NavigationManager.NavigationStack.NavigatedTo -= NavigationStack_NavigatedTo;
            NavigationManager.NavigationStack.NavigatedTo += NavigationStack_NavigatedTo;

            NavigationManager.NavigationStack.NavigatingFrom -= NavigationStack_NavigatingFrom;
            NavigationManager.NavigationStack.NavigatingFrom += NavigationStack_NavigatingFrom;

            // The save prompt is offered only on Back navigation with a dirty current project;
            // other navigation modes skip it.
            if (m_ProjectService.CurrentProject != null && m_ProjectService.CurrentProject.IsDirty && navigationMode == PageNavigationMode.Back)
            {
                // The 100 ms timer defers the dialog instead of showing it inside this navigation
                // callback; returning false from the timer callback makes it run only once.
                Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                                                                  {
                                                                      ConfirmConfig confirmConfig = new ConfirmConfig();
                                                                      confirmConfig.UseYesNo();
                                                                      confirmConfig.Title = "Save";
                                                                      confirmConfig.Message = "Save configuration?";
                                                                      // Whether the user answers yes or no, CurrentProject
                                                                      // is cleared afterwards; on yes it is cleared only
                                                                      // once SaveAsync has completed.
                                                                      confirmConfig.OnAction = async result =>
                                                                                               {
                                                                                                   if (result )
                                                                                                   {
                                                                                                       await m_ProjectService.SaveAsync(m_ProjectService.CurrentProject);
                                                                                                   }

                                                                                                   m_ProjectService.CurrentProject = null;
                                                                                               };

                                                                      m_DialogService.Confirm(confirmConfig);
                                                                      return false;
                                                                  });
            }
        }

        private void NavigationStack_NavigatingFrom(object sender, PageNavigationEventArgs e)
        {
            for (var i = NavigationManager.NavigationStack.Count - 1; i >= 0; i--)
            {
            }
        }

        private void NavigationStack_NavigatedTo(object sender, PageNavigationEventArgs e)
        {
            for (var i = NavigationManager.NavigationStack.Count - 1; i >= 0; i--)
            {
            }
        }

        protected override void NavigatingFrom(PageNavigationMode navigationMode)
        {
            // Restores the default title bar that NavigatedTo hid, so the next page shows it
            // again.
            Forms.SetTitleBarVisibility(AndroidTitleBarVisibility.Default);

            base.NavigatingFrom(navigationMode);
        }

        protected override void Activate(PageInfo pageInfo)
        {
            // Clears the current project each time the home page is activated, before the base
            // activation runs.
            m_ProjectService.CurrentProject = null;
            base.Activate(pageInfo);
        }

        private void Read()
        {
            // Read and Monitoring both open ConnectViewModel; only the ConnectDeviceAction
            // argument tells that page which mode to run.
            NavigationManager.NavigateTo(typeof(ConnectViewModel), new ConnectDeviceArguments(ConnectDeviceAction.Read), false);
        }

        private void NewProject()
        {
            NavigationManager.NavigateTo(typeof(SelectTransmitterViewModel), false);
        }


        private void ShowProjects()
        {
            NavigationManager.NavigateTo(typeof(ProjectsViewModel), false);
        }

        private void ShowMonitoring()
        {
            NavigationManager.NavigateTo(typeof(ConnectViewModel), new ConnectDeviceArguments(ConnectDeviceAction.Monitoring), false);
        }

        private void GoToCompanyHomePage()
        {
            // Opens the home page address taken from the app info service in the browser.
            m_BrowserService.OpenUri(m_AppInfoService.HomePageUrl);
        }

        private void ShowSettings()
        {
            NavigationManager.NavigateTo(typeof(SettingsViewModel), false);
        }
    }
}
