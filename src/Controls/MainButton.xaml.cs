/*
 * Button control on ButtonBase whose constructor only loads its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Controls
{
    public partial class MainButton : ButtonBase
    {
        public MainButton()
        {
            InitializeComponent();
        }
    }
}
