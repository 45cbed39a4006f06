/*
 * Xamarin.Forms page code-behind whose XAML is compiled at build time and is tagged through Okra's
 * PageExport with HartViewModel.
 */
using Okra.Navigation;
using MineTra.ViewModels;
using Xamarin.Forms.Xaml;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(HartViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HartView : ContentPage
    {
        public HartView()
        {
            // Builds the controls declared in the XAML; named elements are null until this runs.
            InitializeComponent();
        }
    }
}
