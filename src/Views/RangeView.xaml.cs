/*
 * Code-behind for a Xamarin.Forms page, exported through Okra's PageExport attribute for
 * RangeViewModel.
 */
namespace MineTra.Views
{
    [Okra.Navigation.PageExport(typeof(MineTra.ViewModels.RangeViewModel))]
    public partial class RangeView : global::Xamarin.Forms.ContentPage
    {
        public RangeView()
        {
            // Loads the layout declared in the matching XAML file; without it the page stays
            // empty.
            this.InitializeComponent();
        }
    }
}
