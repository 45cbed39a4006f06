// The list of saved configurations: a plain ListView, since each row's
// NavigationButton handles its own taps.
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class ProjectsListView : ListView
    {
    }
}
