/*
 * Navigation button control whose layout comes from compiled XAML. Its behaviour lives in bindable
 * properties: a menu-toggle command with its parameter, a visibility flag, and an image given
 * either as an ImageSource or as a name. Changing ImageSource fires a static callback that keeps
 * HasImageSource in step. All properties bind one-way and start as null or false.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class NavigationButton : ContentViewControl
	{
        /// <summary>
        /// Null by default, and this class never executes it. ToggleMenuCommandParameter holds the
        /// value meant to accompany it.
        /// </summary>
        public static readonly BindableProperty ToggleMenuCommandProperty =
            BindableProperty.Create(
                "ToggleMenuCommand",
                typeof(ICommand),
                typeof(ContentViewControl),
                null,
                defaultBindingMode: BindingMode.OneWay);
        
        /// <summary>
        /// Starts as false until a consumer sets or binds it.
        /// </summary>
        public static readonly BindableProperty IsMenuButtonVisibleProperty =
           BindableProperty.Create(
               "IsMenuButtonVisible",
               typeof(Boolean),
               typeof(ContentViewControl),
               false,
               defaultBindingMode: BindingMode.OneWay);
        
        public static readonly BindableProperty ToggleMenuCommandParameterProperty =
            BindableProperty.Create(
                "ToggleMenuCommandParameter",
                typeof(object),
                typeof(ContentViewControl),
                null,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The propertyChanged callback keeps HasImageSource equal to whether the new source is
        /// non-null.
        /// </summary>
        public static readonly BindableProperty ImageSourceProperty =
            BindableProperty.Create(
                "ImageSource",
                typeof(ImageSource),
                typeof(ContentViewControl),
                default(ImageSource),
                BindingMode.OneWay,
                propertyChanged: OnImageSourceChanged);
        
        public static readonly BindableProperty ImageNameProperty =
            BindableProperty.Create(
                "ImageName",
                typeof(string),
                typeof(ContentViewControl),
                default(string),
                defaultBindingMode: BindingMode.OneWay);
        
        /// <summary>
        /// Derived flag written by OnImageSourceChanged, so a direct set is overwritten on the next
        /// ImageSource change. It ignores ImageName, so a name alone leaves it false.
        /// </summary>
        public static readonly BindableProperty HasImageSourceProperty =
          BindableProperty.Create(
              "HasImageSource",
              typeof(Boolean),
              typeof(ContentViewControl),
              false,
              defaultBindingMode: BindingMode.OneWay);
        
        public NavigationButton()
        {
            // Loads the compiled XAML. It must run before any element defined there is touched.
            InitializeComponent();
        }

        public ICommand ToggleMenuCommand
        {
            get { return (ICommand)GetValue(ToggleMenuCommandProperty); }
            set { SetValue(ToggleMenuCommandProperty, value); }
        }
        
        public bool IsMenuButtonVisible
        {
            get { return (bool)GetValue(IsMenuButtonVisibleProperty); }
            set { SetValue(IsMenuButtonVisibleProperty, value); }
        }

        public object ToggleMenuCommandParameter
        {
            get { return GetValue(ToggleMenuCommandParameterProperty); }
            set { SetValue(ToggleMenuCommandParameterProperty, value); }
        }

        public ImageSource ImageSource
        {
            get { return (ImageSource)GetValue(ImageSourceProperty); }
            set { SetValue(ImageSourceProperty, value); }
        }

        public string ImageName
        {
            // The value is stored as a string. The CachedImage in the XAML binds to this property,
            // and the binding turns it into an ImageSource through the string conversion that
            // ImageSource defines.
            get { return (string)GetValue(ImageNameProperty); }
            set { SetValue(ImageNameProperty, value); }
        }
        
        public bool HasImageSource
        {
            get { return (bool)GetValue(HasImageSourceProperty); }
            set { SetValue(HasImageSourceProperty, value); }
        }
        
        /// <summary>
        /// Static because BindableProperty.Create takes a static delegate, so the instance comes
        /// from casting bindable. Setting a file source gives true, and setting null afterwards
        /// gives false. Because the default is null, HasImageSource starts false from its own
        /// default.
        /// </summary>
        static void OnImageSourceChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((NavigationButton)bindable).HasImageSource = newValue != null;
        }
    }
}
