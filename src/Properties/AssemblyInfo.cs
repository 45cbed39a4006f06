using Xamarin.Forms.Xaml;

// Every page and control is compiled from its XAML at build time.
[assembly: XamlCompilation(XamlCompilationOptions.Compile)]
