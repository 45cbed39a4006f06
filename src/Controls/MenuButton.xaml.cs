/*
 * Menu button that swaps its background between two colors from the application resources as a
 * touch begins and ends, then hands off to the base control's touch handling.
 */
using MineTra.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace MineTra.Controls 
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MenuButton : ContentViewControl
    {
        private Color m_BackGroundColor;
        private Color m_PressedBackGroundColor;
        
        public MenuButton()
		{
            // Both colors are read once here, so later changes to these resources won't reach an
            // existing button, and both keys must already exist in the application resources.
            m_BackGroundColor = (Color)Application.Current.Resources["MenuButtonColor"];
            m_PressedBackGroundColor = (Color)Application.Current.Resources["MenuButtonPressedColor"];
            InitializeComponent();
        }

        public override void OnTouchDown()
        {
            Background = m_PressedBackGroundColor;
            base.OnTouchDown();
        }

        public override void OnTouchUp(bool isCancelled = false)
        {
            // The normal color comes back on every touch-up, cancelled or not.
            Background = m_BackGroundColor;
            base.OnTouchUp(false);
        }
    }
}
