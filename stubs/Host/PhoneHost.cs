// Part of stubs/Host, the phone (no library's): starts the app as Android does, runs its main thread, shows its screen
// as text, takes taps and typed text, answers dialogs, records what the app hands to the phone, and holds the
// simulated transmitters (NFC tags, Bluetooth LE peripherals).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Views;
using MineTra.Host.Devices;
using MineTra.Stubs;
using MineTra.Transmitters;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace MineTra.Host
{
    public class PhoneHost
    {
        private readonly MainLoop m_Loop = new MainLoop();
        private readonly Screen m_Screen;
        private readonly List<PhoneDialog> m_Dialogs = new List<PhoneDialog>();
        private readonly List<string> m_Records = new List<string>();
        private readonly Dictionary<string, TransmitterState> m_Transmitters = new Dictionary<string, TransmitterState>();
        private readonly Dictionary<string, BlePeripheral> m_Peripherals = new Dictionary<string, BlePeripheral>();
        private readonly Dictionary<string, NfcTag> m_Tags = new Dictionary<string, NfcTag>();
        private readonly TextWriter m_Output;
        private NfcTag m_Tag;
        private int m_NextSerial = 1001;
        private string m_Drawn;

        public PhoneHost(TextWriter output)
        {
            m_Output = output;
            m_Screen = new Screen(Touch);
            m_Loop.Failed = e => Print("! " + e.GetType().Name + ": " + e.Message);
        }

        public IReadOnlyList<string> Records
        {
            get { lock (m_Records) return m_Records.ToList(); }
        }

        public bool IsClosed { get; private set; }

        // The simulated transmitters, by serial number.
        public TransmitterState Transmitter(string serial)
        {
            return m_Transmitters[serial];
        }

        // Starts the app as Android does: the launcher activity, or MainActivity with a VIEW intent for a file.
        public void Start(string file = null)
        {
            Phone.MainThread = m_Loop.Thread;
            Phone.Post = m_Loop.Post;
            Phone.Record = Record;
            Phone.ShowDialog = ShowDialog;
            (Phone.Tag as NfcTag)?.Away(); // a tag at an earlier phone (an earlier Host in this process) is not at this one
            Phone.Tag = null;
            Phone.Peripherals.Clear();
            Activity.ActivityStarter = (type, intent) => m_Loop.Post(() => Activity.Launch(type, intent));
            m_Loop.Invoke(() =>
            {
                if (file == null)
                {
                    var launcher = typeof(MineTra.Droid.MainActivity).Assembly.GetTypes()
                        .First(type => type.GetCustomAttributes(typeof(ActivityAttribute), false).Cast<ActivityAttribute>().Any(a => a.MainLauncher));
                    Activity.Launch(launcher, null);
                }
                else
                {
                    var intent = new Intent(Intent.ActionView)
                    {
                        Type = "application/tcf",
                        Data = Android.Net.Uri.Parse("file://" + Path.GetFullPath(file))
                    };
                    Activity.Launch(typeof(MineTra.Droid.MainActivity), intent);
                }
            });
        }

        // The user leaves the app: back until it closes, then the activity stops; so an earlier app in this process
        // no longer takes the tags and transmitters of the next one.
        public void Close()
        {
            for (var presses = 0; presses < 20 && !IsClosed; presses++)
            {
                m_Loop.Invoke(() => { m_Dialogs.Clear(); Back(); });
                Settle(50, 2000);
            }
            m_Loop.Invoke(() =>
            {
                var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
                activity?.PerformPause();
                activity?.PerformStop();
            });
            Settle(300);
            Phone.ShowDialog = dialog => { };
        }

        // The screen as text: the page, then any open dialog over it.
        public string Screen
        {
            get
            {
                return m_Loop.Invoke(() =>
                {
                    var text = IsClosed ? "(app closed)\n" : m_Screen.Render();
                    if (!IsClosed && text != m_Drawn)
                        m_Loop.Post(Draw);
                    m_Drawn = text;
                    foreach (var dialog in m_Dialogs)
                    {
                        text += "-- dialog: " + MineTra.Host.Screen.Clean(dialog.Title) + " --\n";
                        if (!string.IsNullOrEmpty(dialog.Message))
                            text += MineTra.Host.Screen.Clean(dialog.Message) + "\n";
                        if (dialog.IsPrompt)
                            text += "(prompt: " + (string.IsNullOrEmpty(dialog.Text) && !string.IsNullOrEmpty(dialog.Placeholder) ? "(" + dialog.Placeholder + ")" : dialog.Text) + ")\n";
                        if (dialog.Buttons.Length > 0)
                            text += string.Join(" ", dialog.Buttons.Select(button => "<" + button + ">")) + "\n";
                    }
                    return text;
                });
            }
        }

        // Waits until the main thread has had nothing to do for a while.
        public void Settle(int quietMilliseconds = 150, int timeoutMilliseconds = 5000)
        {
            var quietSince = DateTime.UtcNow;
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMilliseconds);
            while (DateTime.UtcNow < end)
            {
                Thread.Sleep(10);
                if (!m_Loop.IsIdle)
                    quietSince = DateTime.UtcNow;
                else if ((DateTime.UtcNow - quietSince).TotalMilliseconds >= quietMilliseconds)
                    return;
            }
        }

        // Runs one command line; false for quit.
        public bool Execute(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return true;
            var command = words[0].ToLowerInvariant();
            var rest = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (command)
                {
                    case "quit":
                        return false;
                    case "tap":
                        m_Loop.Invoke(() => Element(words[1]).Tap?.Invoke());
                        break;
                    case "type":
                        m_Loop.Invoke(() => TypeInto(Element(words[1]), words.Length > 2 ? words[2] : string.Empty));
                        break;
                    case "pick":
                        m_Loop.Invoke(() => Element(words[1]).Picker.SelectedIndex = int.Parse(words[2]));
                        break;
                    case "toggle":
                        m_Loop.Invoke(() => { var toggle = Element(words[1]).Switch; toggle.IsToggled = !toggle.IsToggled; });
                        break;
                    case "back":
                        m_Loop.Invoke(Back);
                        break;
                    case "ok":
                    case "yes":
                        m_Loop.Invoke(() => Answer(0, null));
                        break;
                    case "cancel":
                    case "no":
                        m_Loop.Invoke(() => Answer(1, null));
                        break;
                    case "answer":
                        m_Loop.Invoke(() => Answer(0, rest));
                        break;
                    case "nfc":
                        Nfc(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "ble":
                        Ble(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "sensor":
                        Sensor(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "zoom":
                        m_Loop.Invoke(() => Zoom(Element(words[1])));
                        break;
                    default:
                        Print("? unknown command: " + command);
                        break;
                }
            }
            catch (Exception e) when (e is IndexOutOfRangeException || e is FormatException || e is KeyNotFoundException || e is NullReferenceException || e is InvalidOperationException)
            {
                Print("? " + line + ": " + e.Message);
            }
            return true;
        }

        private ScreenItem Element(string number)
        {
            var item = m_Screen.Item(int.Parse(number));
            if (item == null)
                throw new InvalidOperationException("no element " + number);
            return item;
        }

        private static void TypeInto(ScreenItem item, string text)
        {
            var entry = item.Entry ?? throw new InvalidOperationException("not an entry");
            entry.Text = text;
            ((IEntryController)entry).SendCompleted();
        }

        // The hardware back button: closes a modal page first, else goes to the activity.
        private void Back()
        {
            var main = Xamarin.Forms.Application.Current?.MainPage;
            if (main != null && main.Navigation.ModalStack.Count > 0)
            {
                main.Navigation.PopModalAsync();
                return;
            }
            var activity = Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity;
            activity?.OnBackPressed();
            if (activity?.IsFinishing ?? true)
                IsClosed = true;
        }

        // The renderer registered for element (or a base type), made once and kept with it; null if none is registered.
        private static IVisualElementRenderer RendererOf(VisualElement element)
        {
            var renderer = Platform.GetRenderer(element);
            if (renderer == null)
            {
                renderer = Platform.CreateRendererWithContext(element, Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
                if (renderer != null)
                    Platform.SetRenderer(element, renderer);
            }
            return renderer;
        }

        // A changed screen, as Android draws it: each shown element gets its renderer, whose native view is laid out at
        // the element's size (else the phone's, 1080 by 1920 pixels) and drawn.
        private void Draw()
        {
            foreach (var element in m_Screen.Shown().ToList())
            {
                var view = RendererOf(element)?.View;
                if (view == null)
                    continue;
                int width = element.Width > 0 ? (int)element.Width : 1080, height = element.Height > 0 ? (int)element.Height : 1920;
                view.Layout(0, 0, width, height);
                view.Draw(new Android.Graphics.Canvas(width, height));
            }
        }

        // A finger on element: through the renderer registered for it (or a base type), as Android delivers touches.
        private void Touch(VisualElement element)
        {
            var renderer = RendererOf(element);
            if (renderer == null)
            {
                if (element is MineTra.Controls.ContentViewControl control && (control.Command?.CanExecute(control.CommandParameter) ?? false))
                    control.Command.Execute(control.CommandParameter);
                return;
            }
            renderer.View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, 0, 0, MetaKeyStates.None));
            renderer.View.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 0, MetaKeyStates.None));
        }

        private void ShowDialog(PhoneDialog dialog)
        {
            m_Dialogs.Add(dialog);
        }

        // Answers the dialog on top with its first (ok, yes) or second (cancel, no) button.
        private void Answer(int button, string text)
        {
            var dialog = m_Dialogs.LastOrDefault(d => d.Buttons.Length > 0) ?? throw new InvalidOperationException("no dialog");
            m_Dialogs.Remove(dialog);
            dialog.Complete(dialog.Buttons[Math.Min(button, dialog.Buttons.Length - 1)], text ?? dialog.Text);
        }

        private void Record(string text)
        {
            lock (m_Records)
                m_Records.Add(text);
            Print("» " + text);
        }

        private void Print(string text)
        {
            lock (m_Output)
                m_Output.WriteLine(text);
        }

        // The transmitter of that catalogue type and serial, kept while the Host runs.
        private TransmitterState TransmitterOf(string type, string serial)
        {
            serial = serial ?? "A" + m_NextSerial++ + "0";
            if (!m_Transmitters.TryGetValue(serial, out var state))
            {
                var json = File.ReadAllText(Path.Combine(Phone.AssetsFolder, "Transmitters", "Transmitter" + type.ToUpperInvariant() + ".json"));
                state = new TransmitterState(JsonConvert.DeserializeObject<TransmitterMetadata>(json), serial);
                m_Transmitters[serial] = state;
                Print("» transmitter " + type + " " + serial);
            }
            return state;
        }

        // nfc TYPE [SERIAL] [offline] | nfc unknown | nfc away. A serial keeps its tag and the tag's memory; brought
        // without offline the transmitter is powered, and on power-up takes a request left there while it had none.
        private void Nfc(string[] words)
        {
            if (words[0] == "away")
            {
                m_Tag?.Away();
                Phone.Tag = null;
                m_Tag = null;
                return;
            }
            m_Tag?.Away();
            var offline = words.Contains("offline");
            var serial = words.Skip(1).FirstOrDefault(word => word != "offline");
            if (words[0] == "unknown")
                m_Tag = new NfcTag(TransmitterOf("TT33", "unknown"), !offline, new byte[] { 0x05, 1, 2, 3, 4, 5, 6 });
            else
            {
                var state = TransmitterOf(words[0], serial);
                if (m_Tags.TryGetValue(state.SerialNumber, out var tag))
                    tag.Powered = !offline;
                else
                    m_Tags[state.SerialNumber] = tag = new NfcTag(state, !offline);
                m_Tag = tag;
            }
            m_Tag.Arrive();
            Phone.Tag = m_Tag;
            m_Loop.Invoke(() => Android.Nfc.NfcAdapter.Default.DispatchTag(new Android.Nfc.Tag(m_Tag)));
        }

        // ble TYPE [SERIAL] | ble away SERIAL
        private void Ble(string[] words)
        {
            if (words[0] == "away")
            {
                m_Peripherals[words[1]].Away();
                return;
            }
            var state = TransmitterOf(words[0], words.Length > 1 ? words[1] : null);
            if (!m_Peripherals.TryGetValue(state.SerialNumber, out var peripheral))
            {
                peripheral = new BlePeripheral(state);
                m_Peripherals[state.SerialNumber] = peripheral;
                m_Loop.Invoke(() => Phone.Peripherals.Add(peripheral));
            }
            peripheral.Near();
        }

        // zoom N: two fingers spread on chart N; each axis shows the middle half of what it showed.
        private static void Zoom(ScreenItem item)
        {
            var plot = item.Element as OxyPlot.Xamarin.Forms.PlotView ?? throw new InvalidOperationException("not a chart");
            foreach (var axis in plot.Model.Axes)
            {
                var (low, high) = MineTra.Host.Screen.Shown(axis);
                if (!double.IsInfinity(high - low))
                    axis.Zoom(low + (high - low) / 4, high - (high - low) / 4);
            }
        }

        // sensor SERIAL ok|open|short|VALUE: the sensor of that transmitter; a value is in the sensor's base unit (K).
        private void Sensor(string[] words)
        {
            var state = m_Transmitters[words[0]];
            lock (state)
            {
                if (Enum.GetNames(typeof(SensorCondition)).Contains(words[1], StringComparer.OrdinalIgnoreCase))
                    state.Sensor = Enum.Parse<SensorCondition>(words[1], true);
                else
                    state.MeasuredValue = double.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
            }
        }
    }
}
