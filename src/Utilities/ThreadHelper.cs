/*
 * Runs an action on the UI thread through Xamarin.Forms and returns a task that completes once the
 * action has run. If the action throws, the task faults with that exception, so callers can await
 * UI work from background code.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MineTra.Utilities
{
    public static class ThreadHelper
    {
        public static Task RunOnUIThreadAsync(Action action)
        {
            // TaskCompletionSource<object> is completed with null only to signal completion.
            var tcs = new TaskCompletionSource<object>();
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    tcs.SetResult(null);
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            });
            return tcs.Task;
        }
    }
}
