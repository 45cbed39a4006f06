// The list of saved configurations (missing from the first commit): a plain ListView, since each row's
// NavigationButton handles its own taps.
using Xamarin.Forms;

namespace MineTra.Controls
{
    public class ProjectsListView : ListView
    {
    }
}
