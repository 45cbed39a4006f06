/*
 * Android side of the browser service. CallPhone builds a tel: URI and starts an ACTION_DIAL
 * intent from the current activity, which opens the dialler with the number filled in rather than
 * placing the call. OpenUri passes the parsed URI to Xamarin.Forms to open.
 */
using System;
using System.Composition;

namespace MineTra.Services
{
    /// <summary>
    /// Browser Service
    /// </summary>
    [Shared]
    [Export(typeof(IBrowserService))]
    class BrowserService : IBrowserService
    {
        /// <inheritdoc/>
        public void CallPhone(string phoneNumber)
        {
            var uri = Android.Net.Uri.Parse(string.Format("tel:{0}", phoneNumber));
            var intent = new Android.Content.Intent(Android.Content.Intent.ActionDial, uri);
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.StartActivity(intent);
        }

        /// <inheritdoc/>
        public void OpenUri(string uri)
        {
            Xamarin.Forms.Device.OpenUri(new Uri(uri));
        }
    }
}
