/*
 * Xamarin.Forms page exported through PageExport, keyed to ConnectViewModel.
 */
using Xamarin.Forms;
using MineTra.ViewModels;
using Okra.Navigation;

namespace MineTra.Views
{
    [PageExport(typeof(ConnectViewModel))]
    public partial class ConnectView : ContentPage
    {
        public ConnectView()
        {
            // Builds the XAML-declared controls; must run before they are used.
            InitializeComponent();
        }
    }
}
