/*
 * A compiled-XAML content view that exposes one bindable boolean, IsChecked, which reads and
 * writes through IsCheckedProperty so that bindings see each change.
 */
using MineTra.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ToggleSwitch : ContentViewControl {

	    public ToggleSwitch () {
            InitializeComponent ();
        }

        /// <summary>
        /// Defaults to false, and one-way binding carries a source value into the control but not
        /// back out.
        /// </summary>
        public static readonly BindableProperty IsCheckedProperty =
            BindableProperty.Create(nameof(IsChecked), typeof(bool), typeof(ToggleSwitch), false, BindingMode.OneWay);

        public bool IsChecked {
            get { return (bool) GetValue(IsCheckedProperty); }
            set { SetValue(IsCheckedProperty, value); }
        }


    }

}
