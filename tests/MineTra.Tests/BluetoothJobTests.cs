/*
 * Runs each Bluetooth job in the app through a PhoneSession against simulated transmitters. The
 * ble command puts a transmitter of a given type and serial in range, and ble away takes it out.
 * Host.Transmitter gives that transmitter's state, for setting values before a read or checking
 * them after a write. A job is started from a page, then the transmitter's row is tapped in the
 * list that follows, and the test waits for the page or dialog the job ends on. The tests use
 * ConfigurationCounter as proof of a write: a completed Send raises it by one, and a refused one
 * leaves it alone.
 */
using Xunit;

namespace MineTra.Tests
{
    // The Bluetooth LE jobs, from the main menu, on transmitters that stubs/Host puts in range.
    public class BluetoothJobTests
    {
        /// <summary>
        /// Starts the Send job from the toolbar icon of the configuration page; the caller then
        /// taps the transmitter's row.
        /// </summary>
        private static void TapSend(PhoneSession phone)
        {
            phone.Tap("icon Send");
        }

        /// <summary>
        /// Starts a fresh session with one transmitter in range and reads its configuration. The
        /// row is the list label for the serial, which puts a dot before the last character (A12340
        /// is listed as A1234.0).
        /// </summary>
        private static PhoneSession ReadConfiguration(string type, string serial, string row)
        {
            var phone = PhoneSession.Start();
            phone.Do("ble " + type + " " + serial);
            phone.Tap("Read Configuration");
            phone.Tap("row: " + row);
            phone.WaitFor("== Configuration ==");
            return phone;
        }

        [Fact]
        public void ConnectPageListsTheTransmittersInRangeAndTheScanButtonScansAgain()
        {
            // Reopening the list shows the earlier scan. A555, put in range afterwards, is absent
            // until Bluetooth Scan runs; it is then listed zero-padded as A0555. The scan keeps
            // A1234.0 as well.
            var phone = ReadConfiguration("TT33", "A12340", "A1234.0");
            phone.Do("back");
            phone.WaitFor("New Configuration");

            phone.Do("ble TT53 A555");
            phone.Tap("Read Configuration");
            Assert.DoesNotContain("A0555.", phone.WaitFor("row: A1234.0"));
            phone.Tap("Bluetooth Scan");
            Assert.Contains("row: A1234.0", phone.WaitFor("row: A0555."));
        }

        [Fact]
        public void ReadConfigurationShowsTheConfigurationAndTheTransmitterInformation()
        {
            var phone = PhoneSession.Start();
            phone.Do("ble TT33 A12340");
            // Values set on the transmitter's state before the read must come back through the app
            // onto the configuration and information pages.
            var state = phone.Host.Transmitter("A12340");
            state.Configuration.Tag = "TAG7";
            state.ConfigCounter = 7;
            state.LoopVoltage = 21.5;
            state.DeviceTemperature = 303;
            phone.Tap("Read Configuration");
            phone.Tap("row: A1234.0");

            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("TT 33 / A12340", configuration);
            Assert.Contains("Tag / User sign TAG7", configuration);
            Assert.Contains("Sensor type Pt 100", configuration);
            Assert.Contains("Range 0 - 100 °C", configuration);

            // Tapping the Transmitter / Serial number line opens the information page with the
            // device values that were read.
            phone.Tap("Transmitter / Serial number");
            var information = phone.WaitFor("== Transmitter information ==");
            Assert.Contains("02 / 2.1.0", information);
            Assert.Contains("/ 7\n", information);
            Assert.Contains("/ 29.9 °C", information);
            Assert.Contains("26 / 21.5 V", information);
        }

        [Fact]
        public void SentConfigurationIsReadBackWithItsIdentity()
        {
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            // The user sign JD, set in Settings first, goes out with the configuration and comes
            // back next to the tag.
            phone.TypeInto("User sign", "JD");
            phone.Do("back");
            phone.WaitFor("New Configuration");
            phone.Do("ble TT33 A12340");
            phone.Tap("Read Configuration");
            phone.Tap("row: A1234.0");
            phone.WaitFor("Error correction OFF");

            phone.Tap("Error correction");
            // Number returns the number the screen gives the switch; toggling it turns error
            // correction on before the Send.
            phone.Do("toggle " + phone.Number("switch:"));
            phone.Do("back");
            phone.Tap("Tag / User sign");
            phone.TypeInto("Transmitter tag", "TAG1");
            phone.TypeInto("Message", "Hello world");
            phone.TypeInto("Descriptor", "Desc1");
            phone.Do("back");
            TapSend(phone);
            // After the write the app shows the configuration page again.
            phone.Tap("row: A1234.0");
            phone.WaitFor("== Configuration ==");
            phone.Do("back");
            // Leaving the changed configuration asks whether to save it. The answer no discards
            // it, so the second read shows only what the transmitter holds.
            phone.Do("no");
            phone.WaitFor("New Configuration");

            phone.Tap("Read Configuration");
            phone.Tap("row: A1234.0");
            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("Tag / User sign TAG1 / JD", configuration);
            Assert.Contains("Error correction ON", configuration);
            phone.Tap("Tag / User sign");
            var identity = phone.WaitFor("entry: Hello world");
            // Message and descriptor are checked on the reopened tag page, because the summary
            // line shows only tag and sign.
            Assert.Contains("entry: Desc1", identity);
        }

        [Fact]
        public void ResetToDefaultFromTransmitterInformationShowsTheFactoryConfiguration()
        {
            var phone = PhoneSession.Start();
            phone.Do("ble TT33 A12340");
            // The transmitter starts with a tag and with error correction on, so the reset shows
            // in both. Afterwards the state itself holds an empty tag.
            var state = phone.Host.Transmitter("A12340");
            state.Configuration.Tag = "OLD";
            state.Configuration.IsErrorCorrectionEnabled = true;
            phone.Tap("Read Configuration");
            phone.Tap("row: A1234.0");
            phone.WaitFor("Error correction ON");

            phone.Tap("Transmitter / Serial number");
            phone.Tap("Reset to Default");
            // Reset to Default also asks for the transmitter row, then shows the configuration
            // read back from the transmitter.
            phone.Tap("row: A1234.0");
            var configuration = phone.WaitFor("Error correction OFF");
            Assert.DoesNotContain("OLD", configuration);
            Assert.Equal("", state.Configuration.Tag);
        }

        [Fact]
        public void ChangedPasswordLocksAWriteUntilTheRightPasswordIsGiven()
        {
            var phone = ReadConfiguration("TT33", "A12340", "A1234.0");
            var state = phone.Host.Transmitter("A12340");
            phone.Tap("Transmitter / Serial number");
            phone.Tap("Change Password");
            phone.Tap("row: A1234.0");
            phone.WaitFor("-- dialog: Current Password --");
            // An empty current password is accepted here, and the new one then lands on the
            // transmitter's state.
            phone.Do("answer ");
            phone.WaitFor("-- dialog: New Password --");
            phone.Do("answer 1234");
            phone.WaitFor("== Transmitter information ==");
            Assert.Equal("1234", state.Password);

            phone.Do("back");
            var counter = state.ConfigCounter;
            TapSend(phone);
            phone.Tap("row: A1234.0");
            phone.WaitFor("-- dialog: Transmitter is locked --");
            // A wrong password leads to a second prompt rather than ending the job; the counter is
            // checked in between.
            phone.Do("answer 9999");
            phone.WaitFor("-- dialog: Password is wrong --");
            Assert.Equal(counter, state.ConfigCounter);
            phone.Do("answer 1234");
            phone.WaitFor("== Configuration ==");
            Assert.Equal(counter + 1, state.ConfigCounter);
        }

        [Fact]
        public void WrongPasswordChangesNothing()
        {
            var phone = ReadConfiguration("TT33", "A12340", "A1234.0");
            var state = phone.Host.Transmitter("A12340");
            // The password is set directly on the state, so 9999 is wrong and the change fails
            // even though a new password was asked for.
            state.Password = "1234";
            phone.Tap("Transmitter / Serial number");
            phone.Tap("Change Password");
            phone.Tap("row: A1234.0");
            phone.WaitFor("-- dialog: Current Password --");
            phone.Do("answer 9999");
            phone.WaitFor("-- dialog: New Password --");
            phone.Do("answer 5678");
            phone.WaitFor("Failed to change password");
            Assert.Equal("1234", state.Password);
            phone.Do("ok");

            phone.Do("back");
            phone.Do("back");
            var counter = state.ConfigCounter;
            TapSend(phone);
            phone.Tap("row: A1234.0");
            phone.WaitFor("-- dialog: Transmitter is locked --");
            // Cancelling the lock prompt ends the Send without a write; WaitForGone waits for the
            // dialog to close before the counter is checked.
            phone.Do("cancel");
            phone.WaitForGone("-- dialog:");
            Assert.Equal(counter, state.ConfigCounter);
        }

        [Fact]
        public void LostTransmitterIsNotConnectedAndIsFoundAgainBackInRange()
        {
            var phone = PhoneSession.Start();
            phone.Do("ble TT33 A12340");
            var state = phone.Host.Transmitter("A12340");
            phone.Tap("Read Configuration");
            phone.WaitFor("row: A1234.0");
            // The transmitter leaves range after it was listed, so tapping its row fails to
            // connect.
            phone.Do("ble away A12340");
            phone.Tap("row: A1234.0");
            phone.WaitFor("Unable to connect with A1234.0");
            phone.Do("ok");

            phone.Do("ble TT33 A12340");
            phone.Tap("row: A1234.0");
            phone.WaitFor("== Configuration ==");
            var counter = state.ConfigCounter;
            // Out of range during the Send, the app falls back to the scan page without the row.
            // Once back in range, tapping the row completes that same Send with one write.
            phone.Do("ble away A12340");
            TapSend(phone);
            Assert.DoesNotContain("row: A1234.0", phone.WaitFor("== Scan and connect =="));

            phone.Do("ble TT33 A12340");
            phone.Tap("row: A1234.0");
            phone.WaitFor("== Configuration ==");
            Assert.Equal(counter + 1, state.ConfigCounter);
        }

        [Fact]
        public void TransmitterOfAnotherTypeIsRefused()
        {
            var phone = PhoneSession.Start();
            // Both types are in range. The TT 53 one (A55555, listed as A5555.5) is refused for
            // the TT 33 configuration, both by Send and by Reset to Default, and its counter stays
            // unchanged.
            phone.Do("ble TT53 A55555");
            phone.Do("ble TT33 A12340");
            phone.Tap("Read Configuration");
            phone.Tap("row: A1234.0");
            phone.WaitFor("== Configuration ==");
            var other = phone.Host.Transmitter("A55555");
            var counter = other.ConfigCounter;
            TapSend(phone);
            phone.Tap("row: A5555.5");
            phone.WaitFor("Incompatible transmitter for configuration");
            phone.Do("ok");
            phone.Do("back");

            phone.Tap("Transmitter / Serial number");
            phone.Tap("Reset to Default");
            phone.Tap("row: A5555.5");
            phone.WaitFor("Incompatible transmitter for reset to default");
            Assert.Equal(counter, other.ConfigCounter);
        }
    }
}
