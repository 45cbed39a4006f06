// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity (Xamarin.Forms for Android): the activity that
// hosts a Xamarin.Forms application and passes the activity's lifecycle to it (start, sleep, resume, back).
using Android.App;
using XApplication = Xamarin.Forms.Application;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        private XApplication m_Application;
        private bool m_Started;

        public static int ToolbarResource { get; set; }

        protected void LoadApplication(XApplication application)
        {
            XApplication.Current = application;
            m_Application = application;
        }

        // The first start starts the application; a later one (back from the background) resumes it.
        protected override void OnStart()
        {
            base.OnStart();

            if (!m_Started)
            {
                m_Started = true;
                m_Application?.SendStart();
            }
            else
            {
                m_Application?.SendResume();
            }
        }

        protected override void OnStop()
        {
            base.OnStop();

            m_Application?.SendSleep();
        }

        public override void OnBackPressed()
        {
            if (m_Application?.MainPage?.SendBackButtonPressed() ?? false)
                return;

            base.OnBackPressed();
        }
    }
}
