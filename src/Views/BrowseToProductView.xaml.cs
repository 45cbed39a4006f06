/*
 * Page code-behind, exported for navigation with BrowseToProductViewModel; it only loads its XAML.
 */
namespace MineTra.Views
{
	using Okra.Navigation;
	using ViewModels;
	
	[PageExport(typeof(BrowseToProductViewModel))]
	public partial class BrowseToProductView
    {
		public BrowseToProductView ()
		{
			InitializeComponent ();
		}
	}
}
