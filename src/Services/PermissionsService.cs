/*
 * Gets the Android location permission needed for Bluetooth scanning by handing the real request
 * to the platform layer. EnsureBlePermissionsAsync raises the static RequestPermissions event,
 * then waits on a static TaskCompletionSource. CommitPermissionsResult completes that task when
 * the matching request code comes back. The permission is then checked again, so finishing the
 * wait only means the request ended, not that it was granted.
 */
using System.Composition;
using Android;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using MineTra.Services;
using System;
using System.Threading.Tasks;

namespace MineTra.Services 
{
    public class RequestPermissionsEventArgs : EventArgs
    {
        public int RequestCode { get; set; }
        public string[] Permissions { get; set; }
    }

    [Export(typeof(IPermissionsService))]
    [Shared]
    public sealed class PermissionsService : IPermissionsService
    {
        private IDialogService m_DialogService;
        private readonly string[] PermissionsLocation =
            {
                Manifest.Permission.AccessCoarseLocation,
                Manifest.Permission.AccessFineLocation
            };

        /// <summary>
        /// Request code sent with the event; CommitPermissionsResult must receive the same value to
        /// end the wait.
        /// </summary>
        private const int RequestLocationId = 0;

        [ImportingConstructor]
        public PermissionsService(IDialogService dialogService)
        {
            m_DialogService = dialogService;
        }
        public static event EventHandler<RequestPermissionsEventArgs> RequestPermissions;

        /// <summary>
        /// Before Marshmallow, permissions are granted at install, so the check passes at once.
        /// Both location permissions are requested, but only fine location is checked.
        /// </summary>
        public async Task<bool> EnsureBlePermissionsAsync()
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
                return true;

            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.AccessFineLocation) == Permission.Granted)
                return true;

            await m_DialogService.AlertAsync("Location rights are needed to scan for Bluetooth devices!");
            // The source is static so the static CommitPermissionsResult can reach it. It is
            // cleared after the wait so later results are ignored.
            s_TaskCompletionSource = new TaskCompletionSource<bool>();
            // A subscriber should show the system request and later call CommitPermissionsResult.
            // Until then the await below doesn't finish.
            RequestPermissions(this, new RequestPermissionsEventArgs { RequestCode = RequestLocationId, Permissions = PermissionsLocation });
            await s_TaskCompletionSource.Task;
            s_TaskCompletionSource = null;

            if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Manifest.Permission.AccessFineLocation) == Permission.Granted)
                return true;

            await m_DialogService.AlertAsync("Location rights can be added via Android Settings!\nUntil then you will not be able to use Bluetooth!");
            return false;
        }

        private static TaskCompletionSource<bool> s_TaskCompletionSource;

        /// <summary>
        /// Ignores results when nothing is waiting or the code differs. TrySetResult makes repeat
        /// calls harmless.
        /// </summary>
        public static void CommitPermissionsResult(int requestCode)
        {
            if (s_TaskCompletionSource == null)
                return;

            if (requestCode == RequestLocationId)
                s_TaskCompletionSource.TrySetResult(true);
        }
    }
}
