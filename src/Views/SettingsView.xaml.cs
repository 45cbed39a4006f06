/*
 * Settings page whose XAML layout loads at construction; PageExport pairs it with
 * SettingsViewModel.
 */
using MineTra.Controls;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(ViewModels.SettingsViewModel))]
    public partial class SettingsView : ContentPage
    {
        public SettingsView()
        {
            // Builds the controls declared in XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
