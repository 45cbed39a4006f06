/*
 * Xamarin.Forms page that Okra's PageExport attribute pairs with ProjectsViewModel for navigation.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MineTra.ViewModels;
using Okra.Navigation;

namespace MineTra.Views
{
    [PageExport(typeof(ProjectsViewModel))]
    public partial class ProjectsView : ContentPage
    {
        public ProjectsView()
        {
            // Builds the page from its XAML markup.
            this.InitializeComponent();                      
        }
    }
}
