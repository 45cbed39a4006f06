/*
 * Xamarin.Forms page registered with Okra navigation for TransmitterInfoViewModel; its layout
 * comes from XAML.
 */
using MineTra.ViewModels;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(TransmitterInfoViewModel))]
    public partial class TransmitterInfoView : ContentPage
    {
        public TransmitterInfoView()
        {
            // Builds the XAML-declared controls; they stay null until this runs.
            InitializeComponent();
        }
    }
}
