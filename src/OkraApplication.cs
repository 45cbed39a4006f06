// The app's Application base (App.xaml's root): composes the app through its
// bootstrapper, shows "Home" at start and puts the settings menu on the pages.
using MineTra.ViewModels;
using Okra.MEF;
using Xamarin.Forms;

namespace MineTra
{
    public class OkraApplication : Application
    {
        // While set (licence not yet accepted) the settings menu does nothing.
        public static bool m_IgnoreSettingsMenu;

        private readonly OkraBootstrapper m_Bootstrapper;

        // Composes only: pages need the resources that App loads after this constructor.
        protected OkraApplication(OkraBootstrapper bootstrapper)
        {
            m_Bootstrapper = bootstrapper;
            m_Bootstrapper.Initialize();
            m_Bootstrapper.NavigationManager.PageCreated += NavigationManager_PageCreated;
        }

        protected override void OnStart()
        {
            m_Bootstrapper.Activate();
        }

        private void NavigationManager_PageCreated(object sender, Page page)
        {
            if (page.BindingContext is SettingsViewModel)
                return;
            page.ToolbarItems.Add(new ToolbarItem
            {
                Text = "Settings",
                Order = ToolbarItemOrder.Secondary,
                Command = new Command(ShowSettings)
            });
        }

        private void ShowSettings()
        {
            if (!m_IgnoreSettingsMenu)
                m_Bootstrapper.NavigationManager.NavigateTo(typeof(SettingsViewModel));
        }
    }
}
