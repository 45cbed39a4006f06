using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Okra.Navigation;

using MineTra.ViewModels;

namespace MineTra.Views
{
  [PageExport(typeof(SensorTypeViewModel))]
  public partial class SensorTypeView : ContentPage
  {
    #region DefaultConstructor
    /// <summary>
    /// Initializes a new instance of the <see cref="SensorTypeView"/> class. 
    /// </summary>
    public SensorTypeView()
    { 
      // Loads the XAML layout whose sections show or hide by view model flags; PageExport pairs
      // this page with SensorTypeViewModel for navigation.
      InitializeComponent();
    }
    #endregion
  }
}
