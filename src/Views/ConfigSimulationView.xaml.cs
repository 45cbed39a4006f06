/*
 * A XAML-compiled Xamarin.Forms page, marked with a PageExport attribute that names
 * ConfigSimulationViewModel.
 */
using MineTra.ViewModels;
using Okra.Navigation;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(ConfigSimulationViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigSimulationView : ContentPage
    {
        public ConfigSimulationView()
        {
            // Builds the page from its compiled XAML, so controls declared there exist only after
            // this call.
            InitializeComponent();
        }
    }
}
