// A text entry row, laid out like ToggleSwitch: icon, header, the entry with an
// optional unit, and a separator line.
using MineTra.Converters;
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class TextInput : ContentViewControl
    {
        public static readonly BindableProperty NumericInputProperty =
            BindableProperty.Create(nameof(NumericInput), typeof(bool), typeof(TextInput), false,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((TextInput)bindable).m_Entry.Keyboard = (bool)newValue ? Keyboard.Numeric : Keyboard.Default);

        public static readonly BindableProperty UnitProperty =
            BindableProperty.Create(nameof(Unit), typeof(string), typeof(TextInput), null);

        public static readonly BindableProperty InputTextColorProperty =
            BindableProperty.Create(nameof(InputTextColor), typeof(Color), typeof(TextInput), Color.Default);

        private readonly Entry m_Entry;

        public TextInput()
        {
            m_Entry = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HorizontalTextAlignment = TextAlignment.End
            };
            m_Entry.SetBinding(Entry.FontSizeProperty, new Binding(nameof(TextSize), source: this));
            m_Entry.SetBinding(Entry.TextColorProperty, new Binding(nameof(InputTextColor), source: this));
            m_Entry.SetBinding(IsEnabledProperty, new Binding(nameof(IsEnabled), source: this));
            m_Entry.Completed += (sender, e) => Commit();
            m_Entry.Unfocused += (sender, e) => Commit();

            var unit = new Label { VerticalOptions = LayoutOptions.Center };
            unit.SetBinding(Label.TextProperty, new Binding(nameof(Unit), source: this));
            unit.SetBinding(Label.FontSizeProperty, new Binding(nameof(TextSize), source: this));
            unit.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            unit.SetBinding(IsVisibleProperty, new Binding(nameof(Unit), source: this, converter: new StringNullOrEmptyBoolConverter()));

            var input = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Children = { m_Entry, unit }
            };
            Content = CreateRow(59, 8, input);
        }

        /// <summary>
        /// True gives a numeric keyboard (signed decimals).
        /// </summary>
        public bool NumericInput
        {
            get { return (bool)GetValue(NumericInputProperty); }
            set { SetValue(NumericInputProperty, value); }
        }

        public string Unit
        {
            get { return (string)GetValue(UnitProperty); }
            set { SetValue(UnitProperty, value); }
        }

        public Color InputTextColor
        {
            get { return (Color)GetValue(InputTextColorProperty); }
            set { SetValue(InputTextColorProperty, value); }
        }

        /// <summary>
        /// Text shown follows Text; what is typed reaches Text (and its source) only when the entry is completed or
        /// loses focus, so a source that re-formats or rejects the value does not rewrite it while it is typed.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == TextProperty.PropertyName)
            {
                m_Entry.Text = Text;
            }
        }

        private void Commit()
        {
            Text = m_Entry.Text;
        }
    }
}
