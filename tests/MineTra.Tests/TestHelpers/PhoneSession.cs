using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using MineTra.Host;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MineTra.Tests
{
    /// <summary>
    /// The phone of stubs/Host, driven in-process as a user would: the same commands, the same screen.
    /// </summary>
    public class PhoneSession
    {
        private static PhoneSession s_Current;

        private readonly StringWriter m_Output = new StringWriter();

        private PhoneSession(string dataFolder, string file)
        {
            s_Current?.Host.Close();
            s_Current = this;
            DataFolder = dataFolder;
            Environment.SetEnvironmentVariable("MINETRA_DATA", dataFolder);
            Host = new PhoneHost(m_Output);
            Host.Start(file);
            Host.Settle(300);
        }

        public PhoneHost Host { get; }

        public string DataFolder { get; }

        public string Output => m_Output.ToString();

        // A first start with a fresh data folder; with accepted, past the licence agreement.
        public static PhoneSession Start(bool accepted = true, string file = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "minetra-tests", Guid.NewGuid().ToString("N"));
            var session = new PhoneSession(folder, file);
            if (accepted)
            {
                session.Tap("ACCEPT");
                session.WaitFor("New Configuration");
            }
            return session;
        }

        // The same phone started again on the same data folder.
        public PhoneSession Restart(string file = null)
        {
            return new PhoneSession(DataFolder, file);
        }

        // The screen; a failure that the phone printed (a line starting with "! ") fails the test.
        public string Screen
        {
            get
            {
                var screen = Host.Screen;
                var failure = Output.Split('\n').FirstOrDefault(line => line.StartsWith("! "));
                if (failure != null)
                    throw new Xunit.Sdk.XunitException("The phone failed: " + failure.TrimEnd() + "\nScreen:\n" + screen);
                return screen;
            }
        }

        public void Do(string command)
        {
            Host.Execute(command);
            Host.Settle();
        }

        // Taps the element whose line on the screen holds text.
        public void Tap(string text)
        {
            Do("tap " + Number(text));
        }

        public void Type(string label, string text)
        {
            Do("type " + Number(label) + " " + text);
        }

        // Types into the first entry after the line that holds label.
        public void TypeInto(string label, string text)
        {
            Do("type " + Number("entry:", label) + " " + text);
        }

        // The number of the first element whose line holds text (after the element that holds after, if given).
        public int Number(string text, string after = null)
        {
            var lines = WaitFor(text).Split('\n');
            var start = after == null ? 0 : Array.FindIndex(lines, line => line.Contains(after));
            var line = lines.Skip(Math.Max(start, 0)).First(l => l.Contains(text) && l.StartsWith("["));
            return int.Parse(Regex.Match(line, @"^\[(\d+)\]").Groups[1].Value);
        }

        // Waits until the screen holds text, and gives the screen.
        public string WaitFor(string text, int milliseconds = 8000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            string screen;
            while (!(screen = Screen).Contains(text))
            {
                if (DateTime.UtcNow > end)
                    throw new Xunit.Sdk.XunitException("'" + text + "' did not show. Screen:\n" + screen + "\nOutput:\n" + Output);
                Thread.Sleep(50);
            }
            return screen;
        }

        public void WaitForGone(string text, int milliseconds = 8000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            string screen;
            while ((screen = Screen).Contains(text))
            {
                if (DateTime.UtcNow > end)
                    throw new Xunit.Sdk.XunitException("'" + text + "' did not go. Screen:\n" + screen);
                Thread.Sleep(50);
            }
        }

        // The app's background work (Task.Run, e.g. loading the transmitter catalogue at start) shares the thread pool
        // with the test runner and the phones of earlier tests; enough threads from the start, so it does not wait
        // for the pool to grow.
        static PhoneSession()
        {
            ThreadPool.GetMinThreads(out var workers, out var ports);
            ThreadPool.SetMinThreads(Math.Max(workers, 16), ports);
        }
    }
}
