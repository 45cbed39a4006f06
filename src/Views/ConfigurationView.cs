/*
 * Xamarin.Forms page exported for Okra navigation under the ConfigurationViewModel type.
 */
namespace MineTra.Views
{
	using Okra.Navigation;
	using Xamarin.Forms;
	
	[PageExport(typeof(ViewModels.ConfigurationViewModel))]
	public partial class ConfigurationView : ContentPage
	{
		public ConfigurationView ()
		{
			// Builds the controls declared in the page's XAML.
			InitializeComponent ();
		}
	}
}
