// Stand-in for XLabs.Forms' HyperLinkLabel (XLabs library): a label that runs its NavigateCommand when tapped.
// Compiled into the app's assembly, because the app's XAML names its namespace without an assembly.
using System.Windows.Input;
using Xamarin.Forms;

namespace XLabs.Forms.Controls
{
    public class HyperLinkLabel : Label
    {
        public static readonly BindableProperty SubjectProperty =
            BindableProperty.Create(nameof(Subject), typeof(string), typeof(HyperLinkLabel));

        public static readonly BindableProperty NavigateCommandProperty =
            BindableProperty.Create(nameof(NavigateCommand), typeof(ICommand), typeof(HyperLinkLabel));

        public HyperLinkLabel()
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                var command = NavigateCommand;
                if (command != null && command.CanExecute(null))
                    command.Execute(null);
            };
            GestureRecognizers.Add(tap);
        }

        public string Subject
        {
            get { return (string)GetValue(SubjectProperty); }
            set { SetValue(SubjectProperty, value); }
        }

        public ICommand NavigateCommand
        {
            get { return (ICommand)GetValue(NavigateCommandProperty); }
            set { SetValue(NavigateCommandProperty, value); }
        }
    }
}
