/*
 * Xamarin.Forms page built from compiled XAML, exported to Okra navigation as the view for
 * OutputViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Okra.Navigation;

using MineTra.ViewModels;

namespace MineTra.Views
{
    [PageExportAttribute(typeof(OutputViewModel))]
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OutputView : ContentPage
	{
		public OutputView ()
		{
			// Builds the XAML-defined controls; named elements stay null until this call runs.
			InitializeComponent ();
		}
	}
}
