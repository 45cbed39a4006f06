/*
 * Code-behind for a Xamarin.Forms page with compiled XAML, tied through PageExport to
 * ErrorCorrectionViewModel.
 */
using MineTra.ViewModels;
using Okra.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Views
{
    [PageExport(typeof(ErrorCorrectionViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ErrorCorrectionView : ContentPage
    {
        public ErrorCorrectionView()
        {
            // Builds the XAML-defined controls; they are unavailable until this runs.
            InitializeComponent();
        }
    }
}
