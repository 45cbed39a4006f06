// Stand-in for Xamarin.Forms.Platform.Android's platform services (Xamarin.Forms for Android): Device's main thread,
// timers, ticker, URIs and named sizes go to the simulated phone (MineTra.Stubs.Phone); screen info and system
// resources for Xamarin.Forms core.
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MineTra.Stubs;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal class PhonePlatformServices : IPlatformServices
    {
        public bool IsInvokeRequired => Phone.MainThread != null && Thread.CurrentThread != Phone.MainThread;

        /// <summary>
        /// Always Light in this stub, unlike Xamarin.Forms for Android, which reads the theme from
        /// the system's night-mode setting.
        /// </summary>
        public OSAppTheme RequestedTheme => OSAppTheme.Light;

        public string RuntimePlatform => Device.Android;

        public void BeginInvokeOnMainThread(Action action)
        {
            Phone.Post(action);
        }

        public Ticker CreateTicker()
        {
            return new PhoneTicker();
        }

        public Assembly[] GetAssemblies()
        {
            return AppDomain.CurrentDomain.GetAssemblies();
        }

        public string GetHash(string input)
        {
            return GetMD5Hash(input);
        }

        public string GetMD5Hash(string input)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(input));
                return BitConverter.ToString(hash).Replace("-", "").ToLowerInvariant();
            }
        }

        // Android's text sizes in sp.
        public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                case NamedSize.Body: return 16;
                case NamedSize.Caption: return 12;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                default: return 14;
            }
        }

        public Color GetNamedColor(string name)
        {
            return Color.Default;
        }

        // The simulated phone has no network.
        public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken)
        {
            return Task.FromResult<Stream>(null);
        }

        public IIsolatedStorageFile GetUserStoreForApplication()
        {
            // Throws in this stub, unlike Xamarin.Forms for Android, which hands out the
            // application's isolated storage.
            throw new NotSupportedException();
        }

        public void OpenUriAction(Uri uri)
        {
            // Only records the URI in this stub, where Xamarin.Forms for Android starts an
            // activity to view it.
            Phone.Record("open " + uri);
        }

        public void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Phone.StartTimer(interval, callback);
        }

        public void QuitApplication()
        {
            Phone.Record("quit");
        }

        // Nothing is drawn, so native views take no room of their own.
        public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
        {
            return new SizeRequest(Size.Zero);
        }
    }

    // Animation frames every 16 ms on the main thread while Xamarin.Forms has animations running.
    internal class PhoneTicker : Ticker
    {
        private int m_Generation;

        protected override void EnableTimer()
        {
            int generation = ++m_Generation;
            Phone.StartTimer(TimeSpan.FromMilliseconds(16), () =>
            {
                if (generation != m_Generation)
                    return false;
                SendSignals(-1);
                return true;
            });
        }

        protected override void DisableTimer()
        {
            m_Generation++;
        }
    }

    internal class PhoneDeviceInfo : DeviceInfo
    {
        private static global::Android.Util.DisplayMetrics Metrics => global::Android.App.Application.Context.Resources.DisplayMetrics;

        public override Size PixelScreenSize => new Size(Metrics.WidthPixels, Metrics.HeightPixels);

        public override Size ScaledScreenSize => new Size(Metrics.WidthPixels / Metrics.Density, Metrics.HeightPixels / Metrics.Density);

        public override double ScalingFactor => Metrics.Density;
    }

    internal class PhoneResourcesProvider : ISystemResourcesProvider
    {
        public IResourceDictionary GetSystemResources()
        {
            return new ResourceDictionary();
        }
    }
}
