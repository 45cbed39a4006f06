/*
 * End-to-end xUnit tests of the monitoring page that drive a PhoneSession with text commands and
 * taps and then wait for screen text to appear. Each test reaches the page through the helpers, so
 * the session lands in m_Phone, and Dispose then removes any tag and returns to the main menu.
 * Transmitters are set up and changed through commands such as "ble", "nfc" and "sensor". The
 * results are checked on the screen, on the host's poll and simulation counters, and on the CSV
 * files written to the outbox. The expected figures fit a loop current of 4 mA at 0 °C plus 0.16
 * mA per degree: 22 °C gives 7.52 mA, 32 °C gives 9.12 mA and 100 °C gives 20 mA.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace MineTra.Tests
{
    /// <summary>
    /// Each fact runs on a fresh instance, so m_Phone holds only the session of the current test.
    /// </summary>
    public class MonitoringJobTests : IDisposable
    {
        /// <summary>
        /// The serial of the Bluetooth transmitter. It is used both in commands and to look the
        /// transmitter up on the host.
        /// </summary>
        private const string Serial = "A10010";

        /// <summary>
        /// Set by Start and by MonitorOverBluetooth, so that Dispose reaches the most recent
        /// session even after a Restart.
        /// </summary>
        private PhoneSession m_Phone;

        // The app lives on in this process (the phone's static parts with it, as after a restart): the tag goes, and
        // the user goes back to the main menu, so that no page keeps polling into the next test.
        public void Dispose()
        {
            if (m_Phone == null)
                return;
            m_Phone.Do("nfc away");
            // At most three backs, stopping as soon as the main menu shows, so a page that never
            // leaves cannot hang the teardown.
            for (int i = 0; i < 3 && !m_Phone.Screen.Contains("[New Configuration]"); i++)
                m_Phone.Do("back");
        }

        private PhoneSession Start()
        {
            // The assignment yields the new session, which is both stored and returned.
            return m_Phone = PhoneSession.Start();
        }

        // From the main menu to the monitoring page of a Bluetooth transmitter, past the one-time tip.
        private PhoneSession MonitorOverBluetooth(PhoneSession phone = null)
        {
            // A session passed in is stored as well, so a restarted session replaces the old one
            // for Dispose.
            m_Phone = phone = phone ?? Start();
            phone.Do("ble TT33 " + Serial);
            phone.Tap("Monitoring");
            phone.Tap("row: A1001.0");
            phone.WaitFor("chart:");
            // The check keeps the helper usable when no tip dialog shows up.
            if (phone.Screen.Contains("-- dialog: Tip --"))
                phone.Do("ok");
            // Callers begin once a first value line is on screen.
            phone.WaitFor("Loop Current");
            return phone;
        }

        // The settings' temperature unit becomes °F.
        private static PhoneSession InFahrenheit(PhoneSession phone)
        {
            phone.Tap("menu: Settings");
            // Number returns the picker's number for the "pick" command, and "1" selects the entry
            // that the later °F expectations rely on.
            phone.Do("pick " + phone.Number("picker: °C") + " 1");
            phone.Do("back");
            // Waiting for the main menu makes sure the settings page has closed before the caller
            // goes on.
            phone.WaitFor("New Configuration");
            return phone;
        }

        /// <summary>
        /// Checks the condition every 50 ms and fails the test with "timed out" once the deadline
        /// passes. A condition that already holds returns at once without sleeping.
        /// </summary>
        private static void Until(Func<bool> condition, int milliseconds = 5000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(milliseconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < end, "timed out");
                Thread.Sleep(50);
            }
        }

        private static int Points(PhoneSession phone)
        {
            // WaitFor makes sure a chart is showing and returns the screen text, from which the
            // count in "chart: N points" is read.
            return int.Parse(Regex.Match(phone.WaitFor("chart:"), @"chart: (\d+) points").Groups[1].Value);
        }

        [Fact]
        public void BluetoothValuesArriveEachSecondInTheSettingsUnitWithAPointEach()
        {
            var phone = InFahrenheit(Start());
            MonitorOverBluetooth(phone);
            // 22 °C shown in °F: 22 × 1.8 + 32 = 71.6.
            phone.WaitFor("71.6 °F, Loop Current: 7.520 mA");

            var transmitter = phone.Host.Transmitter(Serial);
            var polls = transmitter.Polls;
            Thread.Sleep(3000);
            // At one read per second, 3 s gives about 3 polls. The range 2 to 4 allows for timing
            // on both ends.
            Assert.InRange(transmitter.Polls - polls, 2, 4);
            // one point for each value read (the last read may still be on its way)
            Assert.InRange(transmitter.Polls - Points(phone), 0, 1);

            // 373.15 K is 100 °C, which is 212 °F, and the top of the 4 to 20 mA range.
            phone.Do("sensor " + Serial + " 373.15");
            phone.WaitFor("212.0 °F, Loop Current: 20.000 mA");

            // out of range, monitoring ends
            phone.Do("ble away " + Serial);
            phone.WaitFor("Connection Lost. Please exit Monitor View and try again!");
            phone.Do("ok");
            phone.WaitFor("New Configuration");
        }

        [Fact]
        public void ToggleSwitchesChartAndNumbersWhoseMinimumMaximumAndMeanFollowTheValues()
        {
            var phone = MonitorOverBluetooth();
            phone.Tap("Show Numeric");
            // With a single value read, the minimum, maximum and mean are all the same.
            var numbers = phone.WaitFor("Min: 22.00°C, Max: 22.00°C, Mean: 22.00°C");
            Assert.Contains("22.00°C", numbers);
            Assert.DoesNotContain("chart:", numbers);

            phone.Do("sensor " + Serial + " 305.15");
            numbers = phone.WaitFor("32.00°C");
            // A mean strictly between 22 and 32 shows that both values were averaged. The
            // invariant culture parses the dot decimal.
            var stats = Regex.Match(numbers, @"Min: (\S+)°C, Max: (\S+)°C, Mean: (\S+)°C");
            Assert.Equal("22.00", stats.Groups[1].Value);
            Assert.Equal("32.00", stats.Groups[2].Value);
            Assert.InRange(double.Parse(stats.Groups[3].Value, System.Globalization.CultureInfo.InvariantCulture), 22.01, 31.99);

            // back from the settings, the numbers start again with the values read from then on
            phone.Tap("[Settings]");
            phone.Do("back");
            phone.WaitFor("Min: 32.00°C, Max: 32.00°C, Mean: 32.00°C");

            phone.Tap("Show Plot");
            var chart = phone.WaitFor("chart:");
            Assert.DoesNotContain("Min:", chart);
            // 32 °C maps to 4 + 32 × 0.16 = 9.12 mA.
            Assert.Contains("32.00 °C, Loop Current: 9.120 mA", chart);
        }

        [Fact]
        public void ResetZoomShowsTheWholeChartAgain()
        {
            var phone = MonitorOverBluetooth();
            // The chart's number goes with the "zoom" command, and the chart line then reads
            // "points, zoomed".
            phone.Do("zoom " + phone.Number("chart:"));
            phone.WaitFor("points, zoomed");
            phone.Tap("Reset Zoom");
            phone.WaitForGone("zoomed");
            Assert.Contains("chart:", phone.Screen);
        }

        // An open sensor pins the value to the sensor type's upper limit, a shorted one to its lower limit (Pt100:
        // 850 and -200 °C); the status shows until the sensor is OK again.
        [Fact]
        public void StatusOpenOrShortShowsAndPinsTheValueToTheSensorLimit()
        {
            var phone = MonitorOverBluetooth();
            Assert.DoesNotContain("Sensor", phone.Screen);

            phone.Do("sensor " + Serial + " open");
            phone.WaitFor("Sensor open");
            // 850 °C lies beyond 100 °C, so the current shows 22 mA, above the 20 mA top.
            phone.WaitFor("850.00 °C, Loop Current: 22.000 mA");

            phone.Do("sensor " + Serial + " short");
            phone.WaitFor("Sensor short");
            phone.WaitFor("-200.00 °C");

            phone.Do("sensor " + Serial + " ok");
            phone.WaitFor("22.00 °C, Loop Current: 7.520 mA");
            phone.WaitForGone("Sensor");
        }

        [Fact]
        public void NfcMonitoringNeedsAPoweredTagAndShowsItsValuesInTheSettingsUnitOnTheChart()
        {
            var phone = InFahrenheit(Start());
            phone.Tap("Monitoring");
            phone.WaitFor("== Scan and connect ==");
            // A tag marked offline is refused. The tag is taken away before the dialog closes, so
            // the next scan sees a new tag.
            phone.Do("nfc TT33 A20010 offline");
            phone.WaitFor("Monitoring is not possible when offline!");
            phone.Do("nfc away");
            phone.Do("ok");

            phone.Do("nfc TT33 A20010");
            phone.WaitFor("-- dialog: Tip --");
            phone.Do("ok");
            phone.WaitFor("71.6 °F, Loop Current: 7.520 mA");

            var transmitter = phone.Host.Transmitter("A20010");
            phone.Do("sensor A20010 300.15");
            // 300.15 K is 27 °C, which is 80.6 °F, and 4 + 27 × 0.16 = 8.32 mA.
            phone.WaitFor("80.6 °F, Loop Current: 8.320 mA");
            Assert.InRange(transmitter.Polls - Points(phone), 0, 1);
            // The chart holds at least the first value and the changed one.
            Assert.True(Points(phone) >= 2);
            phone.Do("sensor A20010 open");
            phone.WaitFor("Sensor open");
        }

        [Fact]
        public void SamplingIntervalTakesEffectOnReturnAndIsKeptAfterARestart()
        {
            var phone = MonitorOverBluetooth();
            phone.Tap("[Settings]");
            phone.WaitFor("picker: Fastest");
            // Entry 1 of the interval picker is the one that reads "5 seconds" after the restart.
            phone.Do("pick " + phone.Number("picker:") + " 1");
            phone.Do("back");
            // The chart starts over with one point. A 2.5 s wait is shorter than 5 s, so no
            // further poll may happen.
            phone.WaitFor("chart: 1 points");
            var transmitter = phone.Host.Transmitter(Serial);
            var polls = transmitter.Polls;
            Thread.Sleep(2500);
            Assert.Equal(polls, transmitter.Polls);
            phone.Do("back");

            // Restart gives a new session, which the helper stores in m_Phone.
            var again = MonitorOverBluetooth(phone.Restart());
            again.WaitFor("chart: 1 points");
            Thread.Sleep(2500);
            // The restarted session counts exactly one poll in 2.5 s, so the 5 s interval was
            // kept.
            Assert.Equal(1, again.Host.Transmitter(Serial).Polls);
            again.Tap("[Settings]");
            again.WaitFor("picker: 5 seconds");
        }

        [Fact]
        public void LogToCsvPutsAnEmailWithOneRowPerValueReadIntoTheOutbox()
        {
            var phone = MonitorOverBluetooth();
            phone.WaitFor("chart: 3 points");
            phone.Tap("Log to CSV");
            // The poll count is taken after the tap, so the read that is still under way may be
            // missing from the file.
            var polls = phone.Host.Transmitter(Serial).Polls;
            Assert.Contains(phone.Host.Records, record => record.StartsWith("E-mail") && record.Contains("MonitorLog_"));

            var csv = Directory.GetFiles(Path.Combine(phone.DataFolder, "outbox"), "MonitorLog_*.csv", SearchOption.AllDirectories).Single();
            var lines = File.ReadAllLines(csv);
            Assert.Equal("Date;Time;Temperature;Unit;CurrentLoop;Unit;Status", lines[0]);
            // One row per poll after the header, with room for one read still in flight.
            Assert.InRange(lines.Length - 1, polls - 1, polls);
            Assert.All(lines.Skip(1), line => Assert.EndsWith(";22.00;Celcius;7.52;mA;OK", line));
        }

        // A row: the date, the time, the value in the display unit and the loop current with two decimals (a point
        // whatever the phone's language), the status.
        [Fact]
        public void CsvRowHoldsDateTimeValueCurrentAndStatusOfItsValue()
        {
            // German formats numbers with a decimal comma. The default culture of new threads is
            // set so the app's threads use it, and the row must still show points.
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var phone = MonitorOverBluetooth();
                phone.Do("sensor " + Serial + " open");
                phone.WaitFor("Sensor open");
                phone.Tap("Log to CSV");
                var csv = Directory.GetFiles(Path.Combine(phone.DataFolder, "outbox"), "*.csv", SearchOption.AllDirectories).Single();
                var row = File.ReadAllLines(csv).Last();
                // An open sensor pins the value at 850.00 and the current at 22.00, and the status
                // column reads "Sensor open".
                Assert.Matches(@"^\d{4}-\d{2}-\d{2};\d{2}:\d{2}:\d{2};850\.00;Celcius;22\.00;mA;Sensor open$", row);
            }
            finally
            {
                // Resetting the culture keeps it from leaking into later tests in this process.
                System.Globalization.CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void BluetoothSimulationReportsTheLoopCurrentUntilStopped()
        {
            var phone = MonitorOverBluetooth();
            phone.Tap("[Simulation]");
            // Types 15.5 into the entry field that shows 12.00.
            phone.Type("entry: 12.00", "15.5");
            phone.Tap("Start Simulation");
            // The host's transmitter records the simulated current. Until waits for it because
            // sending it is asynchronous.
            Until(() => phone.Host.Transmitter(Serial).SimulatedCurrent == 15.5);
            Assert.Contains("== Configure Simulation ==", phone.Screen);
            phone.Do("back");
            // The temperature stays at 22 °C while the loop current shows the simulated value.
            phone.WaitFor("22.00 °C, Loop Current: 15.500 mA");

            phone.Tap("[Simulation]");
            phone.Tap("Stop Simulation");
            phone.Do("back");
            phone.WaitFor("22.00 °C, Loop Current: 7.520 mA");
            // Stopping the simulation clears the transmitter's simulated current.
            Assert.Null(phone.Host.Transmitter(Serial).SimulatedCurrent);
        }

        [Fact]
        public void NfcSimulationGoesThroughTheConnectPageWithTheTag()
        {
            var phone = Start();
            phone.Tap("Monitoring");
            phone.WaitFor("== Scan and connect ==");
            phone.Do("nfc TT33 A20010");
            phone.WaitFor("-- dialog: Tip --");
            phone.Do("ok");
            phone.WaitFor("Loop Current: 7.520 mA");
            phone.Tap("[Simulation]");
            phone.Type("entry: 12.00", "10");
            phone.Tap("Start Simulation");
            // Over NFC, starting the simulation passes through the connect page before the
            // simulation page comes back.
            phone.WaitFor("== Scan and connect ==");
            phone.WaitFor("== Configure Simulation ==");
            Assert.Equal(10.0, phone.Host.Transmitter("A20010").SimulatedCurrent);
            phone.Do("back");
            phone.WaitFor("Loop Current: 10.000 mA");
        }

        // 2 and 20 mA are taken; just outside them nothing is sent and the page stays.
        [Fact]
        public void SimulationCurrentOutside2To20MilliampereIsRefused()
        {
            var phone = MonitorOverBluetooth();
            var transmitter = phone.Host.Transmitter(Serial);
            phone.Tap("[Simulation]");
            // Each bound is tried just outside and then exactly on, so every refused case follows
            // a value that was taken.
            foreach (var (current, taken) in new[] { ("1.99", false), ("2", true), ("20.01", false), ("20", true) })
            {
                // A refused entry must leave whatever current the previous entry set.
                var before = transmitter.SimulatedCurrent;
                phone.Type("entry:", current);
                phone.Tap("Start Simulation");
                if (taken)
                {
                    Until(() => transmitter.SimulatedCurrent == double.Parse(current, System.Globalization.CultureInfo.InvariantCulture));
                }
                else
                {
                    // A refusal gives nothing to wait for, so a fixed pause gives any send time to
                    // arrive.
                    Thread.Sleep(500);
                    Assert.Equal(before, transmitter.SimulatedCurrent);
                }
                Assert.Contains("== Configure Simulation ==", phone.Screen);
            }
        }

        [Fact]
        public void LeavingThePageStopsThePolling()
        {
            var phone = MonitorOverBluetooth();
            // Going back from the page ends it, and afterwards the poll count must stay still.
            phone.Do("back");
            phone.WaitFor("New Configuration");
            var transmitter = phone.Host.Transmitter(Serial);
            var polls = transmitter.Polls;
            Thread.Sleep(2500);
            Assert.Equal(polls, transmitter.Polls);
        }

        // The first read over NFC takes a while; a page left during it is not polled after that read.
        [Fact]
        public void LeavingThePageDuringTheFirstReadStopsThePolling()
        {
            var phone = Start();
            phone.Tap("Monitoring");
            phone.WaitFor("== Scan and connect ==");
            phone.Do("nfc TT33 A20010");
            phone.WaitFor("-- dialog: Tip --");
            phone.Do("ok");
            phone.Do("back");
            phone.WaitFor("New Configuration");
            var transmitter = phone.Host.Transmitter("A20010");
            // The read under way ends: no poll for 1.5 s, then none for 2.5 s more.
            var polls = transmitter.Polls;
            // Waits until 1.5 s pass with no change in polls, for at most 8 s. Each change sets
            // quiet back to 0, so a read ending at 2.3 s ends the loop at about 3.8 s.
            for (int quiet = 0, waited = 0; quiet < 1500 && waited < 8000; quiet += 100, waited += 100)
            {
                Thread.Sleep(100);
                if (transmitter.Polls != polls)
                    (polls, quiet) = (transmitter.Polls, 0);
            }
            // A further 2.5 s with no poll shows that no new polling began after the first read.
            Thread.Sleep(2500);
            Assert.Equal(polls, transmitter.Polls);
        }
    }
}
