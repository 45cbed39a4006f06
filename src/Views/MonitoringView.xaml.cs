// The page for MonitoringViewModel. It tells the view model whether it is shown in
// landscape, which switches to the numeric display; nothing else sets IsLandscape.
using MineTra.ViewModels;
using Okra.Navigation;
using Xamarin.Forms;

namespace MineTra.Views
{
    [PageExport(typeof(MonitoringViewModel))]
    public partial class MonitoringView : ContentPage
    {
        public MonitoringView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
            UpdateOrientation();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            UpdateOrientation();
        }

        /// <summary>
        /// Landscape when wider than high; nothing before the page has a size.
        /// </summary>
        private void UpdateOrientation()
        {
            if (BindingContext is MonitoringViewModel viewModel && Width > 0 && Height > 0)
            {
                viewModel.IsLandscape = Width > Height;
            }
        }
    }
}
