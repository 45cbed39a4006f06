/*
 * Hosts the Forms app in a portrait activity that a splash launcher activity starts. It is
 * registered to open .tcf files and octet-stream or tcf content. OnCreate sets up the libraries
 * and subscribes to permission and orientation requests. If a VIEW intent started it, OnCreate
 * copies that file's bytes into ExportService.ExternalFileContent before loading the App. The
 * resume, pause and new-intent callbacks are passed on to NfcService, which turns tag dispatch on
 * only while the activity is in the foreground and receives each discovered tag.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using OxyPlot.Xamarin.Forms.Platform.Android;
using System;
using Xamarin.Forms;
using Xamarin.Essentials;
using FFImageLoading.Forms.Droid;
using MineTra.Droid.Nfc;
using MineTra.Services;
using FFImageLoading.Helpers;
using FFImageLoading.Config;
using System.IO;

namespace MineTra.Droid
{
  [Activity(
    ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation,
    ScreenOrientation = ScreenOrientation.Portrait)]
  [IntentFilter(new[] { "android.intent.action.VIEW" },
      Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
      DataScheme = "content",
      DataMimeTypes = new[] { "application/octet-stream", "application/tcf" })]
  [IntentFilter(new[] { "android.intent.action.VIEW" },
      Categories = new[] { "android.intent.category.DEFAULT", "android.intent.category.BROWSABLE" },
      DataScheme = "file",
      DataMimeType = "*/*",
      DataPathPattern = ".*\\.tcf")]
  public class MainActivity : global::Xamarin.Forms.Platform.Android.FormsAppCompatActivity
  {
    protected override void OnCreate(Bundle bundle)
    {
      ToolbarResource = Resource.Layout.toolbar;

      Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(this, bundle);

      base.OnCreate(bundle);

      // This runs after base.OnCreate, since it needs the activity's resources and window manager.
      InitFontScale();

      global::Xamarin.Essentials.Platform.Init(this, bundle);
      CachedImageRenderer.Init();

      var config = new Configuration()
      {
        VerboseLogging = false,
        VerbosePerformanceLogging = false,
        VerboseMemoryCacheLogging = false,
        VerboseLoadingCancelledLogging = false,
        Logger = new CustomLogger()
      };

      FFImageLoading.ImageService.Instance.Initialize(config);

      PlotViewRenderer.Init();

      // This starts NfcService's adapter lookup and its polling of whether NFC is enabled.
      NfcService.Instance.Initialize(this);

      PermissionsService.RequestPermissions += OnRequestPermissions;

      AppControlService.Instance.AppOrientationChanged += AppControlService_AppOrientationChanged;

      global::Xamarin.Forms.Forms.Init(this, bundle);

      Acr.UserDialogs.UserDialogs.Init(this);

      var app = new App();

      // Only VIEW intents that carry a MIME type are read. The whole file is copied into memory,
      // and any failure is swallowed, so the app then starts without external content.
      if (Intent.ActionView.Equals(Intent.Action) && Intent.Type != null)
      {
        try
        {
          var uri = Intent.Data;
          if (uri != null)
          {
            using (var stream = ContentResolver.OpenInputStream(uri))
            using (var ms = new MemoryStream())
            {
              stream.CopyTo(ms);

              ExportService.ExternalFileContent = ms.ToArray();
            }
          }
        }
        catch (Exception)
        {
        }
      }

      DeviceDisplay.KeepScreenOn = true;

      LoadApplication(app);
    }

    private void OnRequestPermissions(object sender, RequestPermissionsEventArgs e)
    {
      RequestPermissions(e.Permissions, e.RequestCode);
    }

    private void AppControlService_AppOrientationChanged(object sender, EventArgs e)
    {
      // Values outside the three handled cases leave the current orientation unchanged.
      switch (AppControlService.Instance.AppOrientation)
      {
        case AppOrientation.Portrait:
          this.RequestedOrientation = ScreenOrientation.Portrait;
          break;
        case AppOrientation.Landscape:
          RequestedOrientation = ScreenOrientation.Landscape;
          break;
        case AppOrientation.Unspecified:
          RequestedOrientation = ScreenOrientation.Unspecified;
          break;
        default:
          break;
      }
    }

    protected override void OnResume()
    {
      base.OnResume();

      NfcService.Instance.OnResume(this);
    }

    protected override void OnPause()
    {
      base.OnPause();

      NfcService.Instance.OnPause(this);
    }

    protected override void OnNewIntent(Intent intent)
    {
      base.OnNewIntent(intent);

      NfcService.Instance.OnNewIntent(intent);
    }

    // Sends FFImageLoading log messages to the console; the exception overload appends the
    // exception's text on a new line.
    public class CustomLogger : IMiniLogger
    {
      public void Debug(string message)
      {
        Console.WriteLine(message);
      }

      public void Error(string errorMessage)
      {
        Console.WriteLine(errorMessage);
      }

      public void Error(string errorMessage, Exception ex)
      {
        Error(errorMessage + Environment.NewLine + ex);
      }
    }

    // Forces a font scale of 1.0 and sets the scaled density equal to the density, so sp sizes
    // match dp whatever the system text size is. For example, density 2.0 gives ScaledDensity 2.0.
    private void InitFontScale()
    {
      // Disable scaling based on smaller text.
      var configuration = this.Resources.Configuration;
      configuration.FontScale = 1.0f;

      var metrics = new Android.Util.DisplayMetrics();
      this.WindowManager.DefaultDisplay.GetMetrics(metrics);
      metrics.ScaledDensity = configuration.FontScale * metrics.Density;

      BaseContext.Resources.UpdateConfiguration(configuration, metrics);
    }

    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
      // Only the request code is passed on; the permission names and grant results are not.
      PermissionsService.CommitPermissionsResult(requestCode);
    }
  }

  /// <summary>
  /// The launcher activity shows the splash theme and then starts MainActivity; with NoHistory,
  /// Back does not return to it.
  /// </summary>
  [Activity(
      Theme = "@style/Theme.Splash",
      MainLauncher = true,
      NoHistory = true)]
  public class SplashActivity : Activity
  {
    protected override void OnCreate(Bundle bundle)
    {
      base.OnCreate(bundle);
      StartActivity(typeof(MainActivity));
    }
  }
}
