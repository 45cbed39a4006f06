/*
 * Xamarin.Forms page exported for ShowLicenceViewModel; its constructor does nothing beyond
 * building the layout declared in XAML.
 */
namespace MineTra.Views {
    [global::Okra.Navigation.PageExportAttribute(typeof(global::MineTra.ViewModels.ShowLicenceViewModel))]
    public partial class ShowLicenceView : global::Xamarin.Forms.ContentPage {

        public ShowLicenceView() {
            this.InitializeComponent();
        }
    }
}
