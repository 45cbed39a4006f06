// The link between the stand-ins in stubs/ and the phone that stubs/Host plays. No library's: the stand-ins of
// Android, Xamarin.Forms.Platform.Android, Acr.UserDialogs, Plugin.BLE, ... reach the phone through it, and the Host
// sets it up. Without a Host (the tests of the model), actions run at once and nothing is shown.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace MineTra.Stubs
{
    public static class Phone
    {
        // The app's data folder: $MINETRA_DATA, else appdata under the working directory.
        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("MINETRA_DATA");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Directory.GetCurrentDirectory(), "appdata");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        // The folder beside the build that holds the app's assets (src/Droid/Assets).
        public static string AssetsFolder => Path.Combine(AppContext.BaseDirectory, "Assets");

        // Posts an action to the app's main thread.
        public static Action<Action> Post = action => action();

        // The app's main thread, as the Host runs it (null: every thread counts as main).
        public static Thread MainThread;

        // The phone records what the app hands it (a URI to open, an activity to start, an e-mail in the outbox).
        public static Action<string> Record = text => { };

        // A dialog for the screen; the Host shows it and completes it with the answer given there.
        public static Action<PhoneDialog> ShowDialog = dialog => { };

        // Runs callback on the main thread every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Post(() =>
            {
                bool again;
                try { again = callback(); }
                catch { again = false; }
                if (!again)
                    timer.Dispose();
                else
                    timer.Change(interval, Timeout.InfiniteTimeSpan);
            }), null, interval, Timeout.InfiniteTimeSpan);
        }

        // NFC: the tag at the phone, if any, and the app's way to be told of a new one (MainActivity.OnNewIntent).
        public static ITagDevice Tag;

        // Bluetooth LE: the peripherals in range.
        public static readonly List<IPeripheral> Peripherals = new List<IPeripheral>();
    }

    // A dialog as the screen shows it. Buttons are the captions; Complete takes the caption chosen and, for a prompt,
    // the text typed (Text is the prompt's initial text, Placeholder its hint shown while the box is empty).
    public class PhoneDialog
    {
        public string Title;
        public string Message;
        public string[] Buttons = new string[0];
        public bool IsPrompt;
        public string Text;
        public string Placeholder;
        public Action<string, string> Complete = (button, text) => { };
    }

    // The device behind an NFC tag (NfcA): its UID and the frames it answers. Transceive throws IOException
    // once the tag is no longer at the phone.
    public interface ITagDevice
    {
        byte[] Id { get; }
        bool IsPresent { get; }
        byte[] Transceive(byte[] frame);
    }

    // A Bluetooth LE peripheral in range: its advertisement, one service with one characteristic that takes writes
    // and notifies at most 20 bytes at a time.
    public interface IPeripheral
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        byte[] AdvertisementRecord { get; }
        Guid ServiceId { get; }
        Guid CharacteristicId { get; }
        bool InRange { get; }
        void Connect();
        void Disconnect();
        void Write(byte[] data);
        event Action<byte[]> Notified;
        event Action LinkLost;
    }
}
