/*
 * Defines a ButtonBase control that loads its XAML markup on construction, sets itself enabled,
 * and adds a bindable boolean flag that is false by default.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Controls
{
    public partial class ImageButtonEx : ButtonBase
    {
        public ImageButtonEx()
        {
            InitializeComponent();
            IsEnabled = true;
        }

        public bool IsShowTextEnabled
        {
            get => (bool)GetValue(IsShowTextEnabledProperty);
            set => SetValue(IsShowTextEnabledProperty, value);
        }

        /// <summary>
        /// The default mode is TwoWay, so a binding that names no mode also writes changes made
        /// here back to its source.
        /// </summary>
        public static readonly BindableProperty IsShowTextEnabledProperty =
            BindableProperty.Create(nameof(IsShowTextEnabled), typeof(bool),
            typeof(ImageButtonEx), false, BindingMode.TwoWay);
    }
}
