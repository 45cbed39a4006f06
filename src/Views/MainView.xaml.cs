/*
 * Xamarin.Forms page registered with Okra navigation as "Home".
 */
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.Views
{
	[PageExport("Home")]
	public partial class MainView : ContentPage
	{
		public MainView()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent();
		}
	}
}
