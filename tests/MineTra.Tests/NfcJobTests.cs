using System;
using System.Threading;
using System.Threading.Tasks;
using MineTra.Droid.Nfc;
using MineTra.Host.Devices;
using Xunit;

namespace MineTra.Tests
{
    // The NFC jobs, from the main menu, on the tags of simulated transmitters (nfc TYPE SERIAL [offline]).
    public class NfcJobTests : IDisposable
    {
        // The Connect page ready for a tag: with Bluetooth on it shows the Bluetooth scan, and a tag switches it to NFC.
        private const string Waiting = "Select Modem";

        private PhoneSession m_Phone;

        // Leaves the app on its main menu, so that no scan of this phone waits for the next test's tags.
        public void Dispose()
        {
            for (var i = 0; i < 6 && m_Phone != null && !m_Phone.Screen.Contains("[New Configuration]"); i++)
            {
                m_Phone.Do("nfc away");
                m_Phone.Do(m_Phone.Screen.Contains("-- dialog:") ? "no" : "back");
            }
        }

        [Theory]
        [InlineData("", "/ 24.9 °C", "26 / 24 V")]
        [InlineData(" offline", "/ 0 °C", "26 / 0 V")]
        public void ReadConfigurationShowsTheTransmittersConfigurationAndInformation(string power, string temperature, string voltage)
        {
            var phone = Start();
            Transmitter(phone, "TT53 R1").Configuration.Tag = "TANK 7";

            var configuration = Read(phone, "nfc TT53 R1" + power);
            Assert.Contains("TT 53 / R1", configuration);
            Assert.Contains("Tag / User sign TANK 7", configuration);
            Assert.Contains("Pt 100 (a=0.003850), 3 wires", configuration);
            Assert.Contains("0 - 100 °C", configuration);

            phone.Tap("Serial number");
            var information = phone.WaitFor("== Transmitter information ==");
            Assert.Contains("02 / 2.1.0", information);
            Assert.Matches(@"\d / 0\n", information);
            Assert.Contains(temperature, information);
            Assert.Contains(voltage, information);
        }

        [Fact]
        public async Task WaitForATagWithACancelledTokenIsCancelled()
        {
            Start();

            await Assert.ThrowsAnyAsync<OperationCanceledException>(() => NfcService.Instance.OpenAsync(new CancellationToken(true)));
        }

        [Fact]
        public void SentConfigurationShowsOnTheNextReadWithAHigherCounter()
        {
            var phone = SendNew("nfc TT33 W1");

            Assert.Contains("Tag / User sign TANK 7", Read(phone, "nfc TT33 W1"));
            Assert.Equal(1, Counter(phone));
        }

        [Fact]
        public void ConfigurationSentOfflineIsPendingUntilPowerUp()
        {
            var phone = SendNew("nfc TT33 W2 offline");

            // A read without power shows the pending configuration, still with the stored counter.
            Assert.Contains("Tag / User sign TANK 7", Read(phone, "nfc TT33 W2 offline"));
            Assert.Equal(0, Counter(phone));
            Home(phone);

            Assert.Contains("Tag / User sign TANK 7", Read(phone, "nfc TT33 W2"));
            Assert.Equal(1, Counter(phone));
        }

        [Fact]
        public void ResetToDefaultReadsBackTheDefaultConfiguration()
        {
            var phone = Start();
            Transmitter(phone, "TT33 D1").Configuration.Tag = "TANK 7";
            New(phone, "TT 33");
            phone.Tap("Serial number");

            phone.Tap("Reset to Default");
            phone.WaitFor(Waiting);
            phone.Do("nfc TT33 D1");
            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("TT 33 / D1", configuration);
            Assert.DoesNotContain("TANK 7", configuration);
            Assert.Equal(1, Counter(phone));
        }

        [Fact]
        public void ATagThatIsNoTransmitterOrOfAnotherTypeIsRefusedAndTheWriteGoesOn()
        {
            var phone = Start();
            New(phone, "TT 53");

            Send(phone);
            phone.WaitFor(Waiting);
            phone.Do("nfc unknown");
            phone.WaitFor("Unknown NFC tag type");
            phone.Do("nfc TT33 T2");
            phone.Do("ok");
            phone.WaitFor("Wrong type of Transmitter");
            phone.Do("nfc TT53 T1");
            phone.Do("ok");
            phone.WaitFor("Write to another one?");
            Assert.Equal(0u, phone.Host.Transmitter("T2").ConfigCounter);
            Assert.Equal(1u, phone.Host.Transmitter("T1").ConfigCounter);
        }

        [Fact]
        public void ATagTakenAwayDuringTheReadIsReadWhenItComesBack()
        {
            var phone = Start();
            phone.Tap("Read Configuration");
            phone.WaitFor(Waiting);
            phone.Host.Execute("nfc TT33 L1");
            phone.WaitFor("Processing. Keep close to Transmitter");
            phone.Do("nfc away");
            phone.WaitFor("Tag Lost. Remember to keep close to Transmitter during processing!");

            phone.Do("nfc TT33 L1");
            phone.Do("ok");
            Assert.Contains("TT 33 / L1", phone.WaitFor("== Configuration =="));
        }

        [Fact]
        public void ResetWithoutPowerWarnsThatTheReadIsNotWhatWillBeUsedUntilPowerUp()
        {
            var phone = Start();
            Transmitter(phone, "TT33 D2").Configuration.Tag = "TANK 7";
            Read(phone, "nfc TT33 D2 offline");
            phone.Tap("Serial number");

            phone.Tap("Reset to Default");
            phone.WaitFor("Configuration does not reflect what will be used once it gets power!");
            phone.Do("ok");
            Assert.Contains("Tag / User sign TANK 7", phone.WaitFor("== Configuration =="));
            Home(phone);

            Assert.DoesNotContain("TANK 7", Read(phone, "nfc TT33 D2"));
            Assert.Equal(1, Counter(phone));
        }

        // A new password locks the transmitter at once, or one left without power at power-up; either way the next
        // write needs it, and a wrong one is asked again.
        [Theory]
        [InlineData("")]
        [InlineData(" offline")]
        public void APasswordChangeNeedsTheNewPasswordForTheNextWrite(string power)
        {
            var phone = Start();
            Read(phone, "nfc TT33 X1" + power);
            phone.Tap("Serial number");
            phone.Tap("Change Password");
            phone.WaitFor("-- dialog: Current Password --");
            phone.Do("answer ");
            phone.WaitFor("-- dialog: New Password --");
            phone.Do("answer abcd");
            phone.WaitFor("== Transmitter information ==");

            phone.Do("back");
            TypeTag(phone, "TANK 7");
            Send(phone);
            phone.WaitFor("-- dialog: Transmitter is locked --");
            phone.Do("answer 0000");
            phone.WaitFor("-- dialog: Transmitter is locked --\nEnter Password. 4-8 characters ASCII or empty.\n(prompt: 0000)");
            phone.Do("answer abcd");
            phone.WaitFor("Write to another one?");
            Home(phone);

            Assert.Contains("Tag / User sign TANK 7", Read(phone, "nfc TT33 X1"));
            Assert.Equal("abcd", phone.Host.Transmitter("X1").Password);
        }

        private PhoneSession Start()
        {
            return m_Phone = PhoneSession.Start();
        }

        // The simulated transmitter TYPE SERIAL, made by bringing its tag once; the tag is taken away again.
        private static TransmitterState Transmitter(PhoneSession phone, string transmitter)
        {
            phone.Do("nfc " + transmitter + " offline");
            phone.Do("nfc away");
            return phone.Host.Transmitter(transmitter.Split(' ')[1]);
        }

        // New Configuration from the main menu, of that catalogue type; gives the Configuration page.
        private static string New(PhoneSession phone, string type)
        {
            phone.Tap("New Configuration");
            phone.Tap("row: " + type);
            return phone.WaitFor("== Configuration ==");
        }

        // Read Configuration from the main menu with that tag brought (it stays); gives the Configuration page.
        private static string Read(PhoneSession phone, string nfc)
        {
            phone.Tap("Read Configuration");
            phone.WaitFor(Waiting);
            phone.Do(nfc);
            return phone.WaitFor("== Configuration ==");
        }

        private static void TypeTag(PhoneSession phone, string tag)
        {
            phone.Tap("Tag / User sign");
            phone.Type("entry:", tag);
            phone.Do("back");
            phone.WaitFor("Tag / User sign " + tag);
        }

        // The Configuration page's send button.
        private static void Send(PhoneSession phone)
        {
            phone.WaitFor("== Configuration ==");
            phone.Tap("icon Send");
            phone.WaitFor("== Scan and connect ==");
        }

        // A new TT 33 configuration with tag TANK 7 sent to the tag that nfc brings; then back to the main menu.
        private PhoneSession SendNew(string nfc)
        {
            var phone = Start();
            New(phone, "TT 33");
            TypeTag(phone, "TANK 7");
            Send(phone);
            phone.WaitFor(Waiting);
            phone.Do(nfc);
            phone.WaitFor("Write to another one?");
            Home(phone);
            return phone;
        }

        // The tag taken away, back to the main menu, not saving the configuration.
        private static void Home(PhoneSession phone)
        {
            phone.Do("nfc away");
            for (var i = 0; i < 6 && !phone.Screen.Contains("[New Configuration]"); i++)
                phone.Do(phone.Screen.Contains("Save configuration?") ? "no" : "back");
            phone.WaitFor("[New Configuration]");
        }

        // The configuration counter on the Transmitter information page, opened from the Configuration page.
        private static int Counter(PhoneSession phone)
        {
            phone.Tap("Serial number");
            var counter = System.Text.RegularExpressions.Regex.Match(phone.WaitFor("== Transmitter information =="), @"Configuration Date / Counter\n\[\d+\] .* / (\d+)\n");
            Assert.True(counter.Success);
            phone.Do("back");
            phone.WaitFor("== Configuration ==");
            return int.Parse(counter.Groups[1].Value);
        }
    }
}
