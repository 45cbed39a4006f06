// Part of the Okra stand-in (Okra framework; the app imports the namespace Okra.Services without naming anything in
// it): runs an action on the Xamarin.Forms main thread, at once when already there.
using System;
using Xamarin.Forms;

namespace Okra.Services
{
    internal static class MainThread
    {
        public static void Run(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }
}
