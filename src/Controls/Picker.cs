// A picker row, laid out like ToggleSwitch: icon, header, a BindablePicker (style
// BindablePickerStyle) showing the items by ToString(), and a separator line.
using System.Collections;
using System.ComponentModel;
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class Picker : ContentViewControl
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(Picker), null,
                propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).ShowItems());

        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(Picker), null, BindingMode.TwoWay,
                propertyChanged: (bindable, oldValue, newValue) => ((Picker)bindable).ShowSelectedItem());

        private readonly BindablePicker m_Picker;
        private bool m_IsShowing;

        public Picker()
        {
            m_Picker = new BindablePicker { VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.FillAndExpand };
            m_Picker.SetDynamicResource(StyleProperty, "BindablePickerStyle");
            m_Picker.SetBinding(Xamarin.Forms.Picker.TitleProperty, new Binding(nameof(Header), source: this));
            m_Picker.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            m_Picker.PropertyChanged += OnPickerPropertyChanged;
            Content = CreateRow(49, 4, m_Picker);
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        /// <summary>
        /// A new list makes the inner picker drop its selection; SelectedItem is then shown again instead of being
        /// cleared.
        /// </summary>
        private void ShowItems()
        {
            m_IsShowing = true;
            m_Picker.ItemsSource = ItemsSource;
            m_Picker.SelectedItem = SelectedItem;
            m_IsShowing = false;
        }

        private void ShowSelectedItem()
        {
            m_IsShowing = true;
            m_Picker.SelectedItem = SelectedItem;
            m_IsShowing = false;
        }

        /// <summary>
        /// An item the user picked becomes SelectedItem.
        /// </summary>
        private void OnPickerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (!m_IsShowing && e.PropertyName == Xamarin.Forms.Picker.SelectedItemProperty.PropertyName)
            {
                SelectedItem = m_Picker.SelectedItem;
            }
        }
    }
}
