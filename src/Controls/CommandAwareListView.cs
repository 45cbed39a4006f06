// A ListView that runs a command for the tapped item.
using System.Windows.Input;
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class CommandAwareListView : ListView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandAwareListView), null);

        public CommandAwareListView()
        {
            ItemTapped += OnItemTapped;
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        /// <summary>
        /// Runs Command with the tapped item, then clears the selection, so the row is not left highlighted and
        /// the same row can be tapped again.
        /// </summary>
        private void OnItemTapped(object sender, ItemTappedEventArgs e)
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(e.Item))
            {
                command.Execute(e.Item);
            }

            SelectedItem = null;
        }
    }
}
