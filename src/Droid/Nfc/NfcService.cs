/*
 * A singleton that tracks the NFC adapter and the most recent tag. Initialize must run first,
 * because the other members depend on the adapter it looks up. A timer then polls whether the
 * adapter is enabled every 700 ms. The activity's resume and pause callbacks switch foreground
 * dispatch of tag-discovered intents on and off, and OnNewIntent turns each discovered tag into an
 * NfcDevice through SetDevice. OpenAsync returns the stored tag if it still connects. Otherwise it
 * waits on a completion source that SetDevice completes when the next tag connects. That wait can
 * also be cancelled by the caller's token or by a newer OpenAsync call.
 */
using Android.App;
using Android.Content;
using Android.Nfc;
using Android.Nfc.Tech;
using Android.OS;
using MineTra.Services;
using Okra.Core;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace MineTra.Droid.Nfc
{
  public class NfcService : NotifyPropertyChangedBase
  {
    /// <summary>
    /// Lazy creates the single instance once, even when several threads ask for it at the same
    /// time.
    /// </summary>
    private static readonly Lazy<NfcService> m_LazyInstance = new Lazy<NfcService>(
        () => new NfcService());

    private object m_SyncObject = new object();

    private const int EnabledCheckInterval = 700;

    #region TechNames

    // android.nfc.tech.TagTechnology
    private const string IsoDepTech = "android.nfc.tech.IsoDep";
    private const string NfcATech = "android.nfc.tech.NfcA";
    private const string NfcBTech = "android.nfc.tech.NfcB";
    private const string NfcFTech = "android.nfc.tech.NfcF";
    private const string NfcVTech = "android.nfc.tech.NfcV";
    private const string NdefTech = "android.nfc.tech.Ndef";
    private const string NdefFormatableTech = "android.nfc.tech.NdefFormatable";

    // NXP
    private const string MifareClassicTech = "android.nfc.tech.MifareClassic";
    private const string MifareUltralightTech = "android.nfc.tech.MifareUltralight";

    #endregion

    private TaskCompletionSource<NfcDevice> m_NfcDeviceTaskCompletionSource;
    private NfcDevice m_Device = null;

    private CancellationToken m_CancellationToken;

    /// <summary>
    /// This stays null on devices without an NFC adapter; every member that uses it checks for
    /// that.
    /// </summary>
    NfcAdapter m_NfcAdapter = null;
    private Timer m_EnabledCheckTimer;

    #region Properties

    private bool m_IsNfcEnabled = false;
    public static NfcService Instance
    {
      get
      {
        return m_LazyInstance.Value;
      }
    }

    public event EventHandler TagReceived;

    #endregion

    private NfcService()
    {
    }

    public void Initialize(Activity activity)
    {
      m_NfcAdapter = NfcAdapter.GetDefaultAdapter(Android.App.Application.Context);

      if (m_NfcAdapter != null)
      {
        // The first check runs only after 700 ms, so IsNfcEnabled reads false until then. On
        // devices without an adapter it stays false.
        m_EnabledCheckTimer = new Timer(OnEnabledCheckTimer, null, EnabledCheckInterval, EnabledCheckInterval);
      }
    }

    private void OnEnabledCheckTimer(object state)
    {
      // Timer callbacks run on a thread-pool thread, so PropertyChanged for IsNfcEnabled is raised
      // off the UI thread.
      IsNfcEnabled = m_NfcAdapter?.IsEnabled ?? false;
    }

    public bool IsNfcSupported
    {
      get
      {
        return Android.App.Application.Context.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureNfc) && m_NfcAdapter != null;
      }
    }

    public bool IsNfcEnabled
    {
      get { return m_IsNfcEnabled; }
      private set { SetProperty(ref m_IsNfcEnabled, value); }
    }

    public void OnResume(Activity activity)
    {
      if (m_NfcAdapter != null)
      {
        // SingleTop sends tag intents to the running activity's OnNewIntent instead of starting a
        // new instance.
        var intent = new Intent(activity, activity.GetType()).AddFlags(ActivityFlags.SingleTop);

        m_NfcAdapter.EnableForegroundDispatch(activity, PendingIntent.GetActivity(activity, 0,
            intent, 0), new[] { new IntentFilter(NfcAdapter.ActionTagDiscovered) },
            new string[][] { new string[] {
                            MifareUltralightTech, MifareClassicTech, NdefTech } });
      }
    }

    public void OnPause(Activity activity)
    {
      if (m_NfcAdapter != null)
        m_NfcAdapter.DisableForegroundDispatch(activity);
    }

    public void OnNewIntent(Intent intent)
    {
      if (intent != null && NfcAdapter.ActionTagDiscovered.Equals(intent.Action))
      {
        Tag tag = null;
        if ((tag = intent.GetParcelableExtra(NfcAdapter.ExtraTag) as Tag) != null)
        {
          SetDevice(new NfcDevice(tag));
        }
      }
    }

    public async Task<bool> HasActiveDeviceAsync()
    {
      // A local copy keeps this check on one device even if SetDevice replaces m_Device in the
      // meantime.
      var device = m_Device;

      if (device == null)
        return false;

      try
      {
        await device.ConnectAsync();
        return device.IsConnected;
      }
      catch
      {
        return false;
      }
      finally
      {
        // The tag is closed even when it connected, so a later OpenAsync or command has to
        // reconnect.
        device.Close();
      }
    }

    public async Task<NfcDevice> OpenAsync(CancellationToken cancellationToken)
    {
      // This also throws during the first 700 ms, before the timer has reported the adapter's
      // state.
      if (!IsNfcEnabled)
      {
        throw new InvalidOperationException("Nfc must be enabled");
      }

      // A stored tag that no longer connects, for example because it has left the field, falls
      // through to waiting for a new one.
      var device = m_Device;
      if (device != null)
      {
        try
        {
          await device.ConnectAsync();
          return device;
        }
        catch
        {
        }
      }

      m_CancellationToken = cancellationToken;
      // Any earlier pending wait is cancelled, so only the latest caller receives the next tag.
      m_NfcDeviceTaskCompletionSource?.TrySetCanceled();
      var completionSource = m_NfcDeviceTaskCompletionSource = new TaskCompletionSource<NfcDevice>();

      if (cancellationToken != CancellationToken.None)
      {
        cancellationToken.Register(() =>
        {
          // The comparison stops a token from a superseded call from cancelling a newer caller's
          // wait.
          if (m_CancellationToken == cancellationToken)
          {
            m_NfcDeviceTaskCompletionSource?.TrySetCanceled();
            m_NfcDeviceTaskCompletionSource = null;
          }
        });
      }

      return await completionSource.Task;
    }

    /// <summary>
    /// Each new tag replaces the stored device and raises TagReceived before any connection
    /// attempt. If a caller is waiting, the tag is connected and handed over. A failed connection
    /// is swallowed and leaves the waiter pending until a later tag connects.
    /// </summary>
    private async void SetDevice(NfcDevice device)
    {
      if (device != null)
      {
        m_Device = device;
        TagReceived?.Invoke(this, EventArgs.Empty);

        if (m_NfcDeviceTaskCompletionSource != null)
        {
          try
          {
            await m_Device.ConnectAsync();
            m_NfcDeviceTaskCompletionSource?.TrySetResult(m_Device);
            m_NfcDeviceTaskCompletionSource = null;
          }
          catch
          {
          }
        }
      }
    }
  }
}
