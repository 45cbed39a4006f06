/*
 * Xamarin.Forms page that Okra navigation associates with LicencesViewModel through its PageExport
 * attribute.
 */
namespace MineTra.Views {
    [global::Okra.Navigation.PageExportAttribute(typeof(global::MineTra.ViewModels.LicencesViewModel))]
    public partial class LicencesView : global::Xamarin.Forms.ContentPage {

        public LicencesView() {
            this.InitializeComponent();
        }
    }
}
