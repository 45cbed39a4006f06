/*
 * Code-behind for a XAML-defined Xamarin.Forms page, exported to Okra navigation with
 * AboutViewModel.
 */
using MineTra.ViewModels;
using Okra.Navigation;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Views
{
    [PageExport(typeof(AboutViewModel))]
    public partial class AboutView : ContentPage
    {
        public AboutView()
        {
            // Loads the page's XAML markup; its controls don't exist until this runs.
            InitializeComponent();
        }
    }
}
