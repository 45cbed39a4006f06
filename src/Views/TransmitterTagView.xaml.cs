/*
 * Xamarin.Forms page that the PageExport attribute links to TransmitterTagViewModel for Okra
 * navigation.
 */
using Okra.Navigation;
using Xamarin.Forms;
using MineTra.ViewModels;

namespace MineTra.Views
{
    [PageExport(typeof(TransmitterTagViewModel))]
    public partial class TransmitterTagView : ContentPage
    {
        public TransmitterTagView()
        {
            // Loads the page's XAML markup so its controls exist before the page is shown.
            InitializeComponent();
        }
    }
}
