/*
 * Xamarin.Forms page code-behind whose constructor only builds the layout declared in its XAML.
 */
using Xamarin.Forms;

namespace MineTra.Views
{
    public partial class SelectSensorTypeView : ContentPage
    {
        public SelectSensorTypeView()
        {
            InitializeComponent();
        }
    }
}
