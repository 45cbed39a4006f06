/*
 * Xamarin.Forms page code-behind that builds its XAML-declared layout on construction and carries
 * Okra's PageExport attribute, keyed by the SelectTransmitterViewModel type.
 */
using MineTra.Controls;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(MineTra.ViewModels.SelectTransmitterViewModel))]
    public partial class SelectTransmitterView : ContentPage
    {
        public SelectTransmitterView()
        {
            InitializeComponent();
        }
    }
}
