/*
 * Backs an About page by exposing the app name, version and device info from an injected app-info
 * service, setting the page title and offering a command that navigates to the licences view
 * model.
 */
using MineTra.Services;
using Okra.Core;
using Okra.Navigation;
using System.Composition;
using System.Windows.Input;

namespace MineTra.ViewModels
{
    [ViewModelExport(typeof(AboutViewModel))]
    public class AboutViewModel : ViewModelBase
    {
        /// <summary>
        /// Set once in the constructor; each property getter below reads the service again, so no
        /// value is stored here.
        /// </summary>
        IAppInfoService m_AppInfoService;

        [ImportingConstructor]
        public AboutViewModel(IAppInfoService appInfoService)
        {
            m_AppInfoService = appInfoService;

            Title = "About";

            // Invoking the command calls GoToLicences.
            LicencesCommand = new DelegateCommand(GoToLicences);
        }
        
        public ICommand LicencesCommand { get; private set; }

        public string Version
        {
            get
            {
                return m_AppInfoService.AppVersion;
            }
        }

        public string Name
        {
            get
            {
                return m_AppInfoService.AppName;
            }
        }

        public string DeviceInfo
        {
            get
            {
                return m_AppInfoService.DeviceInfo;
            }
        }

        private void GoToLicences()
        {
            // The target is given as a view model type, not an instance.
            NavigationManager.NavigateTo(typeof(LicencesViewModel));
        }
    }
}
