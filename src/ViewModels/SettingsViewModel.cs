/*
 * Backs the settings page: temperature unit choice, user sign entry, and commands that open web
 * pages, start email or phone contact, or navigate to the about page. Services arrive through the
 * importing constructor, and all link and contact data comes from the app info service. The
 * selected temperature unit is written through to the settings service and, when one is loaded, to
 * the current project's transmitter, so both stay on the same unit.
 */
using MineTra.Services;
using MineTra.Utilities;
using Okra.Core;
using Okra.Navigation;
using Plugin.Messaging;
using Plugin.Messaging.Abstractions;
using System;
using System.Collections.Generic;
using System.Composition;
using System.Linq;
using System.Windows.Input;

namespace MineTra.ViewModels {
    [ViewModelExport(typeof(SettingsViewModel))]
    public class SettingsViewModel : ViewModelBase {
        private ISettingsService SettingsService { get; set; }
        private IProjectService ProjectService { get; set; }
        private readonly IBrowserService m_BrowserService;
        private readonly IMessageService m_MessageService;
        private readonly IAppInfoService m_AppInfoService;

        [ImportingConstructor]
        public SettingsViewModel(ISettingsService settingsService, IProjectService projectService, IBrowserService browserService, IMessageService messageService, IAppInfoService appInfoService) {
            Title = "Settings";
            SettingsService = settingsService;
            ProjectService = projectService;
            m_BrowserService = browserService;
            m_MessageService = messageService;
            m_AppInfoService = appInfoService;

            TemperatureUnits = new List<TemperatureUnitViewModel>
            {
                new TemperatureUnitViewModel(TemperatureUnit.Celcius),
                new TemperatureUnitViewModel(TemperatureUnit.Fahrenheit),
                new TemperatureUnitViewModel(TemperatureUnit.Kelvin)
            };
            // The transmitter's unit wins when the full project, transmitter view model and
            // transmitter chain exists; otherwise the stored setting is matched by display name.
            // Assigning through the property setter already writes the choice back during
            // construction; if nothing matches, FirstOrDefault gives null, the setter ignores it
            // and the selection stays null.
            if (projectService.CurrentProject != null && projectService.CurrentProject.TransmitterViewModel != null && projectService.CurrentProject.TransmitterViewModel.Transmitter != null) {
                SelectedTemperatureUnit = TemperatureUnits.Where(x => x.Unit == projectService.CurrentProject.TransmitterViewModel.Transmitter.Unit).FirstOrDefault();
            } else {
                SelectedTemperatureUnit = TemperatureUnits.Where(x => x.DisplayName == SettingsService.CurrentTemperatureUnit.DisplayName).FirstOrDefault();
            }

            WebCommand = new DelegateCommand(GoToWeb);
            HelpCommand = new DelegateCommand(GoToHelp);
            ContactCommand = new DelegateCommand(GoToContact);
            AboutCommand = new DelegateCommand(GoToAbout);
            PrivacyPolicyCommand = new DelegateCommand(GoToPrivacy);
            ImprintCommand = new DelegateCommand(GoToImprint);
            SupportCommand = new DelegateCommand(GoToAppSupport);
        }

        public List<TemperatureUnitViewModel> TemperatureUnits { get; private set; }

        public ICommand PrivacyPolicyCommand { get; private set; }
        public ICommand ImprintCommand { get; private set; }

        public ICommand WebCommand { get; private set; }
        public ICommand HelpCommand { get; private set; }
        public ICommand ContactCommand { get; private set; }
        public ICommand AboutCommand { get; private set; }
        public ICommand SupportCommand { get; private set; }
        #region Properties
        public string ImprintUrl { get { return m_AppInfoService.ImprintUrl; } }

        public string PrivacyPolicyUrl { get { return m_AppInfoService.PrivacyPolicyUrl; } }

        public string HomePageUrl { get { return m_AppInfoService.HomePageUrl; } }
        public string HelpUrl { get { return m_AppInfoService.ContactEmail; } }
        public string EmailPhone { get { return string.Format("{0}", m_AppInfoService.ContactPhone); } }

        public string EmailSupport { get { return string.Format("{0}", m_AppInfoService.SupportEmail); } }

        public string About { get { return string.Format("{0} {1}", m_AppInfoService.AppName, m_AppInfoService.AppVersion); } }

        private TemperatureUnitViewModel m_SelectedUnit;
        public object SelectedTemperatureUnit {
            get { return m_SelectedUnit; }
            // Null is ignored, leaving the previous unit, the settings and the transmitter
            // untouched. Any other value is cast with as and stored, then copied to the settings
            // service and, only when the project, transmitter view model and transmitter all
            // exist, to the transmitter's Unit.
            set {
                if (value == null)
                    return;
                SetProperty(ref m_SelectedUnit, value as TemperatureUnitViewModel);
                SettingsService.CurrentTemperatureUnit = m_SelectedUnit;
                if (ProjectService.CurrentProject != null && ProjectService.CurrentProject.TransmitterViewModel != null && ProjectService.CurrentProject.TransmitterViewModel.Transmitter != null) {
                    ProjectService.CurrentProject.TransmitterViewModel.Transmitter.Unit = m_SelectedUnit.Unit;
                }
            }
        }

        public String UserSign {
            get {
                return SettingsService.UserSign;
            }
            // An unchanged value returns without notifying. A value failing IsUserSignValid is not
            // stored, yet the notification still fires, so bound views re-read the getter and show
            // the stored sign instead of the rejected text.
            set {
                if(SettingsService.UserSign == value) {
                    return;
                }
                if(IsUserSignValid(value)) {
                    SettingsService.UserSign = value;              
                }
                OnPropertyChanged("UserSign");
            }
        }
        #endregion Properties


        private void GoToPrivacy() {
            this.m_BrowserService.OpenUri(this.m_AppInfoService.PrivacyPolicyUrl);
        }
        private void GoToImprint() {
            this.m_BrowserService.OpenUri(this.m_AppInfoService.ImprintUrl);
        }
        private void GoToWeb() {
            this.m_BrowserService.OpenUri(this.m_AppInfoService.HomePageUrl);
        }

        /// <summary>
        /// Composes and sends only when the message service reports that email is possible;
        /// otherwise the command does nothing. The subject is the app name followed by "App help
        /// request", sent to the support address.
        /// </summary>
        private async void GoToAppSupport() {
            if(this.m_MessageService.CanSendEmail) {
                IEmailMessage emailMessage = this.m_MessageService.NewEmailMessageBuilder()
                    .Subject($"{this.m_AppInfoService.AppName} App help request")
                    .To(this.m_AppInfoService.SupportEmail).Build();

                await m_MessageService.SendEmailAsync(emailMessage);
            }
        }
        /// <summary>
        /// Same pattern as the support command, but with a contact subject sent to the contact
        /// email.
        /// </summary>
        private async void GoToHelp() {
            if(this.m_MessageService.CanSendEmail) {

                IEmailMessage emailMessage = this.m_MessageService.NewEmailMessageBuilder()
                    .Subject($"{this.m_AppInfoService.AppName} contact")
                    .To(this.m_AppInfoService.ContactEmail).Build();

                await m_MessageService.SendEmailAsync(emailMessage);
            }
        }

        private void GoToContact() {

            this.m_BrowserService.CallPhone(this.m_AppInfoService.ContactPhone);
        }

        private void GoToAbout() {
            NavigationManager.NavigateTo(typeof(AboutViewModel));
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this accepts a null or empty sign, or one of at
        /// most 8 characters that StringUtils.IsAscii accepts; for example "AB12" passes, while any
        /// 9-character sign fails whatever its content.
        /// </summary>
        private Boolean IsUserSignValid(String userSign) {
            if(String.IsNullOrEmpty(userSign) || userSign.Length <= 8 && Minetra.Util.Shared.StringUtils.IsAscii(userSign)) {
                return true;
            }
            return false;
        }
    }
}
