/*
 * Registers this compiled-XAML page with Okra navigation as the view shown for
 * ContactInfoViewModel.
 */
using Okra.Navigation;
using Xamarin.Forms.Xaml;

using MineTra.ViewModels;

namespace MineTra.Views
{
	[PageExport(typeof(ContactInfoViewModel))]
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ContactInfoView
	{
		public ContactInfoView()
		{
			// Builds the controls declared in this page's XAML; named elements stay unset until it
			// runs.
			InitializeComponent();
		}
	}
}
