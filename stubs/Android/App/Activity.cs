// Stand-in for Mono.Android's Android.App.Activity (Android platform): the lifecycle methods the app overrides, driven by
// the phone (the Host) through the Perform* methods, and the activity services the app calls. No screen.
using System;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using MineTra.Stubs;

namespace Android.App
{
    public class Activity : Context
    {
        // How the phone starts an activity by its type; by default it is launched on the main thread. The Host may
        // replace it.
        public static Action<Type, Intent> ActivityStarter = (type, intent) => Phone.Post(() => Launch(type, intent));

        private static Activity m_Front;

        private Intent m_Intent;

        // Creates the activity and runs it to the resumed state, as the phone does for a started activity. One that
        // starts another activity from OnCreate (the splash) goes no further.
        public static Activity Launch(Type type, Intent intent)
        {
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            m_Front = activity;
            activity.PerformCreate(null);
            if (m_Front == activity)
            {
                activity.PerformStart();
                activity.PerformResume();
            }

            return activity;
        }

        public Intent Intent
        {
            get { return m_Intent ?? (m_Intent = new Intent(Intent.ActionMain)); }
            set { m_Intent = value; }
        }

        public Context BaseContext => Application.Context;

        public IWindowManager WindowManager { get; } = new WindowManager();

        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;

        public bool IsFinishing { get; private set; }

        public void Finish()
        {
            IsFinishing = true;
        }

        // The phone grants every permission asked for.
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            var results = permissions.Select(p => Permission.Granted).ToArray();
            Phone.Post(() => OnRequestPermissionsResult(requestCode, permissions, results));
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        public virtual void OnBackPressed()
        {
            Finish();
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        // The phone's side of the lifecycle.
        public void PerformCreate(Bundle savedInstanceState)
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            OnCreate(savedInstanceState);
        }

        public void PerformStart()
        {
            OnStart();
        }

        public void PerformResume()
        {
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;
            OnResume();
        }

        public void PerformPause()
        {
            OnPause();
        }

        public void PerformStop()
        {
            OnStop();
        }

        public void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }
}
