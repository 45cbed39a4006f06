/*
 * Xamarin.Forms page exported for navigation together with ErrorMonitoringViewModel; its layout
 * comes from the paired XAML.
 */
using Okra.Navigation;
using MineTra.ViewModels;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(ErrorMonitoringViewModel))]
    public partial class ErrorMonitoringView : ContentPage
    {
        public ErrorMonitoringView()
        {
            // Loads the XAML layout, which must happen before any code touches its elements.
            InitializeComponent();
        }
    }
}
