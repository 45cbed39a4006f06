/*
 * Xamarin.Forms page exported through PageExport under the MonitoringSettingsViewModel type.
 */
using Okra.Navigation;
using Xamarin.Forms;
using MineTra.ViewModels;

namespace MineTra.Views
{
    [PageExport(typeof(MonitoringSettingsViewModel))]
    public partial class MonitoringSettingsView : ContentPage
    {
        public MonitoringSettingsView()
        {
            // Builds the XAML-declared controls, so it must run before any named element is used.
            this.InitializeComponent();
        }
    }
}
