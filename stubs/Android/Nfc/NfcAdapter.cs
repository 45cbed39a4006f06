// Stand-in for Mono.Android's Android.Nfc.NfcAdapter (Android platform): the phone's NFC adapter, present and enabled.
// It keeps the activity that enabled foreground dispatch, and the Host hands it a tag through DispatchTag.
using Android.App;
using Android.Content;
using MineTra.Stubs;

namespace Android.Nfc
{
    public sealed class NfcAdapter : Java.Lang.Object
    {
        public const string ActionTagDiscovered = "android.nfc.action.TAG_DISCOVERED";
        public const string ExtraTag = "android.nfc.extra.TAG";

        private static readonly NfcAdapter m_Default = new NfcAdapter();

        private Activity m_DispatchActivity;
        private PendingIntent m_DispatchIntent;

        public static NfcAdapter GetDefaultAdapter(Context context)
        {
            return m_Default;
        }

        // The phone's adapter, for the Host.
        public static NfcAdapter Default => m_Default;

        public bool IsEnabled { get; set; } = true;

        public void EnableForegroundDispatch(Activity activity, PendingIntent intent, IntentFilter[] filters, string[][] techLists)
        {
            m_DispatchActivity = activity;
            m_DispatchIntent = intent;
        }

        public void DisableForegroundDispatch(Activity activity)
        {
            m_DispatchActivity = null;
            m_DispatchIntent = null;
        }

        // A tag came to the phone: while foreground dispatch is enabled, the activity that enabled it gets an
        // ACTION_TAG_DISCOVERED intent on the main thread. Returns whether the tag was dispatched.
        public bool DispatchTag(Tag tag)
        {
            var activity = m_DispatchActivity;
            if (activity == null || !IsEnabled)
                return false;

            var intent = new Intent(ActionTagDiscovered);
            intent.AddFlags(m_DispatchIntent.Intent.Flags);
            intent.PutExtra(ExtraTag, tag);
            Phone.Post(() => activity.PerformNewIntent(intent));
            return true;
        }
    }
}
