/*
 * Runs the app end to end through a PhoneSession. Tests tap labels, type into entries and pick
 * picker items by index, and send text commands such as back, yes, no, answer and toggle. The
 * screen text read back has numbered lines with prefixes such as row:, entry: and picker:, page
 * titles between == marks, dialogs as -- dialog: ... --, and a (!) after refused values. Restart
 * checks what survived on disk, Host.Records holds what the app handed to the phone (links,
 * e-mails, intents), and DataFolder holds the outbox and LocalStorage files. Helpers at the end
 * bundle the common steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MineTra.Services;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MineTra.Tests
{
    // The configuration jobs: new, edit, save, My Configurations, export, import and the settings, as a user goes.
    public class ConfigurationJobTests
    {
        //------------------------------------------------------------
        // new configuration and its sections
        //------------------------------------------------------------
        [Fact]
        public void NewConfigurationListsTheCatalogueTypesAndOpensANewOneOfTheChosenType()
        {
            // A new configuration starts from the chosen catalogue type's defaults; the summary
            // lines checked here are those defaults for TT 53.
            var phone = PhoneSession.Start();
            phone.Tap("New Configuration");
            var list = phone.WaitFor("== Select transmitter ==");
            Assert.Contains("row: TT 33", list);
            Assert.Contains("row: TT 53", list);

            phone.Tap("row: TT 53");
            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("Transmitter / Serial number TT 53", configuration);
            Assert.Contains("Sensor type Pt 100 (a=0.003850), 3 wires", configuration);
            Assert.Contains("Range 0 - 100 °C", configuration);
            Assert.Contains("Output 4...20 mA", configuration);
            Assert.Contains("HART Long Tag, polling address 0", configuration);
        }

        [Fact]
        public void TagSectionTakesTagMessageAndDescriptorAndShowsTheUserSign()
        {
            // The user sign comes from Settings, so it is set there first; the tag page only shows
            // it.
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            phone.TypeInto("User sign", "JD");
            phone.Do("back");
            NewConfiguration(phone, "TT 33");

            phone.Tap("Tag / User sign");
            // The regex requires the numbered line right after the User sign label to hold JD
            // itself, not an entry: line, so the sign is shown read-only here.
            Assert.Matches(@"\] User sign\n\[\d+\] JD\n", phone.WaitFor("Transmitter tag"));
            phone.TypeInto("Transmitter tag", "PUMP7");
            phone.TypeInto("Message", "Feed line");
            phone.TypeInto("Descriptor", "North");
            phone.Do("back");
            // Waiting for the summary line confirms the typed values were taken on leaving the
            // page; reopening then checks that each field kept its text.
            phone.WaitFor("Tag / User sign PUMP7 / JD");

            phone.Tap("Tag / User sign");
            var page = phone.WaitFor("entry: PUMP7");
            Assert.Contains("entry: Feed line", page);
            Assert.Contains("entry: North", page);
        }

        [Fact]
        public void SensorTypeComesFromTheSensorListAndTakesPtXAndWireResistance()
        {
            var phone = ChooseSensor("row: Pt X");
            // The Pt X resistance entry comes up once Pt X is chosen; the typed values are checked
            // again after the page is reopened.
            phone.WaitFor("Pt X resistance");
            phone.TypeInto("Pt X resistance", "500");
            phone.TypeInto("Wire resistance", "2.5");
            phone.Do("back");
            phone.WaitFor("Sensor type Pt X (a=0.003850), 2 wires");

            phone.Tap("Sensor type");
            var page = phone.WaitFor("Pt X resistance");
            Assert.Contains("entry: 500", page);
            Assert.Contains("entry: 2.5", page);
        }

        [Fact]
        public void SensorTypeTakesAFixedColdJunctionTemperatureForAThermocouple()
        {
            var phone = ChooseSensor("row: T/C type K");
            phone.WaitFor("picker: Internal");
            // Index 2 of the cold junction picker is the Fixed choice, as the reopened page shows,
            // and it brings up the entry for the fixed temperature.
            Pick(phone, "Cold junction temperature types", 2);
            phone.WaitFor("Fixed cold junction temperature");
            phone.TypeInto("Fixed cold junction temperature", "25");
            phone.Do("back");
            phone.WaitFor("Sensor type T/C type K");

            phone.Tap("Sensor type");
            var page = phone.WaitFor("picker: Fixed");
            Assert.Contains("entry: 25", page);

            // The Output filter offers the thermocouple's own levels.
            phone.Do("back");
            phone.Tap("Output");
            Assert.Contains("picker: 3.3", phone.WaitFor("Current loop value"));
        }

        [Fact]
        public void SensorTypeTakesCallendarVanDusenValues()
        {
            var phone = ChooseSensor("row: Callendar Van Dusen");
            phone.WaitFor("Callendar Van Dusen R0");
            phone.TypeInto("Callendar Van Dusen R0", "200");
            phone.TypeInto("Callendar Van Dusen A", "3.9");
            phone.Do("back");
            phone.WaitFor("Sensor type Callendar Van Dusen");

            phone.Tap("Sensor type");
            var page = phone.WaitFor("Callendar Van Dusen R0");
            // EntryAfter reads the entry under each label, so R0 and A are each checked in their
            // own field.
            Assert.Equal("entry: 200", EntryAfter(page, "Callendar Van Dusen R0"));
            Assert.Equal("entry: 3.9", EntryAfter(page, "Callendar Van Dusen A"));

            // Its sensor limits are -200 and 780 °C.
            phone.Do("back");
            phone.Tap("Range");
            var range = phone.WaitFor("Upper sensor limit");
            // The sensor limits are plain numbered lines after their labels, not entries.
            Assert.Matches(@"\] Lower sensor limit\n\[\d+\] -200 °C\n", range);
            Assert.Matches(@"\] Upper sensor limit\n\[\d+\] 780 °C\n", range);
        }

        [Fact]
        public void RangeTakesTypedLowerAndUpperValues()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Range");
            phone.WaitFor("Lower range");
            // The range is typed in °C, the default unit, so the summary repeats the values
            // unchanged.
            phone.TypeInto("Lower range", "-50");
            phone.TypeInto("Upper range", "150");
            phone.Do("back");
            phone.WaitFor("Range -50 - 150 °C");
        }

        [Fact]
        public void OutputTakesFilterAndCurrentLoop()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Output");
            phone.WaitFor("Current loop value");
            // Pickers are chosen by index: Filter 5 and Current loop value 1, which turns the
            // output summary from the default 4...20 mA into 20...4 mA.
            Pick(phone, "Filter", 5);
            Pick(phone, "Current loop value", 1);
            phone.Do("back");
            phone.WaitFor("Output 20...4 mA");

            phone.Tap("Output");
            Assert.Contains("picker: 2.2", phone.WaitFor("Current loop value"));
        }

        [Fact]
        public void ErrorMonitoringTakesSensorBreakAndShortCircuit()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Error monitoring");
            phone.WaitFor("Sensor short circuit");
            // The summary reads break / short circuit. Index 0 of the break picker turns only the
            // first half into Downscale, and the later pick turns the second half.
            Pick(phone, "Sensor break", 0);
            phone.Do("back");
            phone.WaitFor("Error monitoring Downscale / Upscale");
            phone.Tap("Error monitoring");
            phone.WaitFor("Sensor short circuit");
            Pick(phone, "Sensor short circuit", 0);
            phone.Do("back");
            phone.WaitFor("Error monitoring Downscale / Downscale");
        }

        [Fact]
        public void ErrorCorrectionIsSwitchedOnWithItsValues()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Error correction");
            phone.WaitFor("Enable error correction");
            // The switch is toggled through the number the screen gives it; the value pair appears
            // on the page at once, before leaving it.
            phone.Do("toggle " + phone.Number("switch:"));
            phone.TypeInto("Error correction lower value", "0.5");
            phone.TypeInto("Error correction upper value", "-0.3");
            phone.WaitFor("0.5 / -0.3 °C");
            phone.Do("back");
            phone.WaitFor("Error correction ON");
        }

        [Fact]
        public void HartTakesLongTagFinalAssemblyNumberAndPollingAddress()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 53");
            phone.Tap("HART");
            phone.WaitFor("Polling Address");
            phone.TypeInto("Long Tag", "Boiler");
            phone.TypeInto("Final Assembly Number", "42");
            // Index 7 of the polling address picker gives address 7 in the summary.
            Pick(phone, "Polling Address", 7);
            phone.Do("back");
            phone.WaitFor("HART Boiler, polling address 7");

            phone.Tap("HART");
            Assert.Equal("entry: 42", EntryAfter(phone.WaitFor("Polling Address"), "Final Assembly Number"));
        }

        //------------------------------------------------------------
        // transmitter information
        //------------------------------------------------------------
        [Fact]
        public void ExportAsTcfPutsAnEmailWithTheConfigurationIntoTheOutbox()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            SetTag(phone, "PUMP7");
            phone.Tap("Transmitter / Serial number");
            phone.Tap("Export Configuration to Email");
            // WaitForRecord waits until the app has handed the e-mail to the phone; only then is
            // the attachment checked in the outbox folder named 1.
            WaitForRecord(phone, "E-mail to");

            var file = Directory.GetFiles(Path.Combine(phone.DataFolder, "outbox", "1"), "*.tcf").Single();
            // The .tcf file is Base64 text of a JSON object. Its Product is the type without the
            // space shown on screen (TT33 for TT 33).
            var content = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(File.ReadAllText(file))));
            Assert.Equal("TT33", (string)content["Product"]);
            Assert.Equal("PUMP7", (string)content["Configuration"]["Tag"]);
        }

        [Fact]
        public void ExportAsPdfPutsAnEmailWithTheProtocolIntoTheOutbox()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            SetTag(phone, "PUMP7");
            phone.Tap("Transmitter / Serial number");
            phone.Tap("Export Configuration Protocol to Email");
            WaitForRecord(phone, "E-mail to");

            var folder = Path.Combine(phone.DataFolder, "outbox", "1");
            // message.txt names the attachment with its MIME type. PdfText recovers the protocol's
            // visible text, here including the default range's upper value printed as 100.0 °C.
            Assert.Contains("(application/pdf)", File.ReadAllText(Path.Combine(folder, "message.txt")));
            var text = PdfText(Directory.GetFiles(folder, "*.pdf").Single());
            Assert.Contains("Protocol", text);
            Assert.Contains("TT 33", text);
            Assert.Contains("PUMP7", text);
            Assert.Contains("Pt 100 (a=0.003850)", text);
            Assert.Contains("100.0 °C", text);
        }

        [Fact]
        public void BrowseToProductOpensTheChosenProductsPage()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Transmitter / Serial number");
            phone.Tap("Product / Serial number");
            phone.Tap("row: TT 33 R");
            // Choosing a product hands its web page to the phone and returns to the information
            // page.
            WaitForRecord(phone, "open https://www.vendor.example/products/tt33-r/");
            phone.WaitFor("== Transmitter information ==");
        }

        //------------------------------------------------------------
        // save, My Configurations
        //------------------------------------------------------------
        [Fact]
        public void SaveAsksForANameAndTheConfigurationIsListedAfterARestart()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            // Save asks for a name. After the dialog closes, Restart shows that the configuration
            // was written to storage, where it is listed as name | type.
            phone.Tap("icon Save");
            phone.WaitFor("Enter configuration name");
            phone.Do("answer Pump");
            phone.WaitForGone("-- dialog:");
            phone.Do("back");
            phone.WaitFor("New Configuration");

            var again = phone.Restart();
            again.Tap("My Configurations");
            again.WaitFor("row: Pump | TT 33");
        }

        [Fact]
        public void LeavingAChangedConfigurationAsksToSaveIt()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Output");
            Pick(phone, "Current loop value", 1);
            phone.Do("back");
            // The first back leaves Output and the second leaves the changed configuration, which
            // brings up the save question. The answer yes leads to the same name dialog as the
            // Save icon.
            phone.Do("back");
            phone.WaitFor("Save configuration?");
            phone.Do("yes");
            phone.WaitFor("Enter configuration name");
            phone.Do("answer Left");
            phone.WaitForGone("-- dialog:");

            phone.Tap("My Configurations");
            phone.Tap("row: Left");
            // Opening the saved row shows that the changed output was saved with it.
            phone.WaitFor("Output 20...4 mA");
        }

        [Fact]
        public void MyConfigurationsOpensASavedConfigurationWithItsValues()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 53", "Pump", "PUMP7");

            var again = phone.Restart();
            again.Tap("My Configurations");
            again.Tap("row: Pump");
            var configuration = again.WaitFor("== Configuration ==");
            Assert.Contains("Transmitter / Serial number TT 53", configuration);
            Assert.Contains("Tag / User sign PUMP7", configuration);
        }

        [Fact]
        public void MyConfigurationsDuplicatesThroughTheRowMenuUnderTheSuggestedName()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 33", "Pump", "PUMP7");
            phone.Tap("My Configurations");
            phone.Tap("row menu");
            phone.Tap("Duplicate configuration");
            // The duplicate dialog suggests the name with (1) appended, and ok accepts it
            // unchanged.
            phone.WaitFor("(prompt: (Pump(1)))");
            phone.Do("ok");
            phone.WaitFor("row: Pump(1) | TT 33");

            phone.Tap("row: Pump(1)");
            phone.WaitFor("Tag / User sign PUMP7");
        }

        [Fact]
        public void MyConfigurationsRenamesThroughTheRowMenu()
        {
            var phone = PhoneSession.Start();
            // The new name differs from the old only after a dot, and each has its own files.
            SaveNew(phone, "TT 33", "Pump 1.0", "PUMP7");
            phone.Tap("My Configurations");
            phone.Tap("row menu");
            phone.Tap("Rename configuration");
            phone.WaitFor("Enter new configuration name");
            phone.Do("answer Pump 1.1");
            phone.WaitFor("row: Pump 1.1 | TT 33");

            var again = phone.Restart();
            again.Tap("My Configurations");
            var list = again.WaitFor("row: Pump 1.1");
            // After the restart the old name must be gone, so the rename leaves no copy under the
            // old name.
            Assert.DoesNotContain("row: Pump 1.0", list);
            again.Tap("row: Pump 1.1");
            again.WaitFor("Tag / User sign PUMP7");
        }

        [Fact]
        public void MyConfigurationsDeletesThroughTheRowMenuAfterAsking()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 33", "Pump", "PUMP7");
            phone.Tap("My Configurations");
            phone.Tap("row menu");
            phone.Tap("Delete configuration");
            phone.WaitFor("Do you want to delete the configuration");
            phone.Do("yes");
            phone.WaitForGone("row: Pump");
            // Deleting removes every file the configuration had under LocalStorage, not only the
            // list row.
            Assert.Empty(Directory.GetFiles(Path.Combine(phone.DataFolder, "LocalStorage")));
        }

        //------------------------------------------------------------
        // import
        //------------------------------------------------------------
        [Fact]
        public void ImportSavesTheTcfFileTheAppWasStartedWithAsAConfiguration()
        {
            // A unique file name in a temporary folder, so runs never share a file; Start's file
            // argument hands it to the app as the file it was opened with.
            var file = Path.Combine(Path.GetTempPath(), "minetra-tests", Guid.NewGuid().ToString("N") + ".tcf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // RangeUpper 423.15 is expected as 150 °C (423.15 − 273.15). The lower range shows 0
            // although the file gives none.
            var json = "{\"Product\":\"TT53\",\"Version\":1,\"Configuration\":{\"Tag\":\"IMP1\",\"RangeUpper\":423.15}}";
            File.WriteAllText(file, Convert.ToBase64String(Encoding.UTF8.GetBytes(json)));

            var phone = PhoneSession.Start(file: file);
            phone.WaitFor("Enter configuration name");
            phone.Do("answer Imported");
            phone.WaitForGone("-- dialog:");
            phone.Tap("My Configurations");
            phone.Tap("row: Imported | TT 53");
            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("Tag / User sign IMP1", configuration);
            Assert.Contains("Range 0 - 150 °C", configuration);
        }

        [Fact]
        public void ImportOfADamagedFileShowsAnErrorAndSavesNothing()
        {
            var file = Path.Combine(Path.GetTempPath(), "minetra-tests", Guid.NewGuid().ToString("N") + ".tcf");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Not Base64 JSON at all, so the import fails.
            File.WriteAllText(file, "this is no configuration");

            var phone = PhoneSession.Start(file: file);
            phone.WaitFor("-- dialog: Error --");
            phone.Do("ok");
            phone.Tap("My Configurations");
            // After the failed import, neither the list nor LocalStorage may hold anything.
            Assert.DoesNotContain("row:", phone.WaitFor("== My Configurations =="));
            Assert.Empty(Directory.GetFiles(Path.Combine(phone.DataFolder, "LocalStorage")));
        }

        //------------------------------------------------------------
        // settings, logo
        //------------------------------------------------------------
        [Fact]
        public void TemperatureUnitChangesHowTemperaturesShowAndTheOpenConfigurationsUnit()
        {
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            // Unit index 1 is °F and index 2 is K. The default range 0–100 °C shows as 32–212 °F,
            // then as 273.15–373.15 K, and the second change reaches the configuration already
            // open without reopening it.
            Pick(phone, "Unit", 1);
            phone.Do("back");
            NewConfiguration(phone, "TT 33");
            phone.WaitFor("Range 32 - 212 °F");

            phone.Tap("menu: Settings");
            Pick(phone, "Unit", 2);
            phone.Do("back");
            phone.WaitFor("Range 273.15 - 373.15 K");
        }

        [Fact]
        public void UserSignIsKeptAfterARestart()
        {
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            // There is no back before the restart, because the sign is stored as it is typed.
            phone.TypeInto("User sign", "JD-01");

            var again = phone.Restart();
            again.Tap("menu: Settings");
            Assert.Equal("entry: JD-01", EntryAfter(again.WaitFor("== Settings =="), "User sign"));
        }

        [Fact]
        public void SettingsLinksAreHandedToThePhone()
        {
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            // The links are tapped in order, and only the record of the last one is waited for
            // before the others are checked.
            phone.Tap("Web");
            phone.Tap("support@vendor.example");
            phone.Tap("+00 00 000 000");
            phone.Tap("PrivacyPolicy");
            phone.Tap("Imprint");
            WaitForRecord(phone, "open https://www.vendor.example/imprint-app/");
            var records = phone.Host.Records;
            var app = new AppInfoService();
            Assert.Contains("open http://www.vendor.example/", records);
            // The e-mail record starts with the address and a subject made of the app name and
            // contact.
            Assert.Contains(records, record => record.StartsWith("E-mail to support@vendor.example: \"" + app.AppName + " contact\""));
            Assert.Contains("start android.intent.action.DIAL tel:+00 00 000 000", records);
            Assert.Contains("open " + app.PrivacyPolicyUrl, records);
        }

        [Fact]
        public void LogoOpensTheCompanyHomePage()
        {
            var phone = PhoneSession.Start();
            phone.Tap("image Logo");
            WaitForRecord(phone, "open http://www.vendor.example/");
        }

        //------------------------------------------------------------
        // rules and error paths
        //------------------------------------------------------------
        [Theory]
        [InlineData("TT 33", "Tag / User sign", "Transmitter tag", "TOOLONGTAG")]
        [InlineData("TT 33", "Range", "Lower range", "-500")]
        [InlineData("TT 53", "HART", "Final Assembly Number", "abc")]
        public void AnInvalidValueIsRefusedWithItsMarkAndBlocksSave(string type, string section, string label, string value)
        {
            // Each case types a value the page refuses: a ten-character tag, a lower range of -500
            // or a non-numeric assembly number.
            var phone = PhoneSession.Start();
            NewConfiguration(phone, type);
            phone.Tap(section);
            phone.TypeInto(label, value);
            var page = phone.WaitFor(label + " (!)");
            // The entry keeps the typed text with the (!) mark. The section's summary line is
            // marked and leaves the value out, and the Save icon then opens no name dialog.
            Assert.Equal("entry: " + value + " (!)", EntryAfter(page, label));

            phone.Do("back");
            var configuration = phone.WaitFor(section + " (!)");
            Assert.DoesNotContain(value, configuration);
            phone.Tap("icon Save");
            Assert.DoesNotContain("-- dialog:", phone.Screen);
        }

        [Fact]
        public void PtXAndWireResistanceOutOfRangeAreRefused()
        {
            var phone = ChooseSensor("row: Pt X");
            phone.WaitFor("Pt X resistance");
            // Both values are outside their ranges and each is marked; the Sensor type summary
            // carries the mark as well.
            phone.TypeInto("Pt X resistance", "5");
            phone.TypeInto("Wire resistance", "30");
            var page = phone.WaitFor("Wire resistance (!)");
            Assert.Equal("entry: 5 (!)", EntryAfter(page, "Pt X resistance"));
            phone.Do("back");
            phone.WaitFor("Sensor type (!)");
        }

        [Fact]
        public void ErrorCorrectionOverItsLimitIsRefusedOnlyWhileSwitchedOn()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Error correction");
            phone.WaitFor("Enable error correction");
            phone.Do("toggle " + phone.Number("switch:"));
            // 9 is over the correction limit and is marked while correction is on. Switching
            // correction off removes the section's mark.
            phone.TypeInto("Error correction lower value", "9");
            Assert.Equal("entry: 9 (!)", EntryAfter(phone.WaitFor("Error correction lower value (!)"), "Error correction lower value"));
            phone.Do("back");
            phone.WaitFor("Error correction (!)");

            phone.Tap("Error correction");
            phone.WaitFor("Enable error correction");
            phone.Do("toggle " + phone.Number("switch:"));
            phone.Do("back");
            Assert.DoesNotContain("Error correction (!)", phone.WaitFor("Error correction OFF"));
        }

        [Fact]
        public void UserSignOverEightCharactersOrNotAsciiIsRefused()
        {
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            phone.TypeInto("User sign", "JD");
            // A refused value leaves the entry at its last accepted text: nine characters and the
            // non-ASCII ü are both turned away, and eight ASCII characters pass. The screen is
            // read without waiting.
            phone.TypeInto("User sign", "ABCDEFGHI");
            Assert.Equal("entry: JD", EntryAfter(phone.Screen, "User sign"));
            phone.TypeInto("User sign", "Jürgen");
            Assert.Equal("entry: JD", EntryAfter(phone.Screen, "User sign"));
            phone.TypeInto("User sign", "ABCDEFGH");
            Assert.Equal("entry: ABCDEFGH", EntryAfter(phone.Screen, "User sign"));
        }

        [Fact]
        public void RefusedOverwriteKeepsTheOtherConfigurationAndTheNextSaveAsksAgain()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 33", "Pump", "PUMP7");
            NewConfiguration(phone, "TT 53");
            phone.Tap("icon Save");
            phone.WaitFor("Enter configuration name");
            // Pump already exists, so the overwrite question comes up, and no drops this save.
            phone.Do("answer Pump");
            phone.WaitFor("Configuration name already exists, overwrite?");
            phone.Do("no");
            phone.WaitForGone("-- dialog:");

            // The next Save asks for a name again. Cancel leaves without saving, and the TT 33
            // Pump must still be there unchanged.
            phone.Tap("icon Save");
            phone.WaitFor("Enter configuration name");
            phone.Do("cancel");
            phone.Do("back");
            phone.Tap("My Configurations");
            phone.Tap("row: Pump");
            var configuration = phone.WaitFor("== Configuration ==");
            Assert.Contains("Transmitter / Serial number TT 33", configuration);
            Assert.Contains("Tag / User sign PUMP7", configuration);
        }

        [Fact]
        public void RenamingToTheSameNameKeepsTheConfiguration()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 33", "Pump", "PUMP7");
            phone.Tap("My Configurations");
            phone.Tap("row menu");
            phone.Tap("Rename configuration");
            phone.WaitFor("Enter new configuration name");
            // Renaming to the current name must not delete the configuration's files, as the check
            // after the restart shows.
            phone.Do("answer Pump");
            phone.WaitForGone("-- dialog:");

            var again = phone.Restart();
            again.Tap("My Configurations");
            again.Tap("row: Pump");
            again.WaitFor("Tag / User sign PUMP7");
        }

        // Names that differ only after a dot are two configurations with two files each.
        [Fact]
        public void NamesDifferingAfterADotAreKeptApart()
        {
            var phone = PhoneSession.Start();
            SaveNew(phone, "TT 33", "Pump 1.0", "PUMP10");
            SaveNew(phone, "TT 53", "Pump 1.1", "PUMP11");

            var again = phone.Restart();
            again.Tap("My Configurations");
            // The row text includes the type, so the row for 1.0 is told apart from the 1.1 row.
            again.Tap("row: Pump 1.0 | TT 33");
            again.WaitFor("Tag / User sign PUMP10");
        }

        [Fact]
        public void LeavingAConfigurationWhoseSectionsWereOnlyLookedAtDoesNotAsk()
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            foreach (var section in new[] { "Sensor type", "Range", "Output", "Error monitoring", "Error correction" })
            {
                phone.Tap(section);
                // Waiting for the Configuration title to go makes sure the section page has opened
                // before going back.
                phone.WaitForGone("== Configuration ==");
                phone.Do("back");
                phone.WaitFor("== Configuration ==");
            }
            phone.Do("back");
            phone.WaitFor("New Configuration");
            // A save question could only appear after the main menu is already showing; the
            // half-second pause gives it time before the check.
            Thread.Sleep(500);
            Assert.DoesNotContain("Save configuration?", phone.Screen);
        }

        //------------------------------------------------------------
        // helpers
        //------------------------------------------------------------
        // A new TT 33 configuration on its Sensor settings page, with the sensor of that row chosen from the list.
        private static PhoneSession ChooseSensor(string row)
        {
            var phone = PhoneSession.Start();
            NewConfiguration(phone, "TT 33");
            phone.Tap("Sensor type");
            phone.WaitFor("== Sensor settings ==");
            // The same label is tapped a second time: on the Sensor settings page it opens the
            // sensor list, where row picks the sensor.
            phone.Tap("Sensor type");
            phone.Tap(row);
            return phone;
        }

        private static void NewConfiguration(PhoneSession phone, string type)
        {
            // Taps the catalogue row for the type, such as TT 33, and returns once the
            // configuration page shows.
            phone.Tap("New Configuration");
            phone.Tap("row: " + type);
            phone.WaitFor("== Configuration ==");
        }

        private static void SetTag(PhoneSession phone, string tag)
        {
            phone.Tap("Tag / User sign");
            phone.TypeInto("Transmitter tag", tag);
            phone.Do("back");
            // Waiting for the summary makes sure the tag was taken before the next step.
            phone.WaitFor("Tag / User sign " + tag);
        }

        // A new configuration of type with tag, saved as name; back on the main menu.
        private static void SaveNew(PhoneSession phone, string type, string name, string tag)
        {
            NewConfiguration(phone, type);
            SetTag(phone, tag);
            phone.Tap("icon Save");
            phone.WaitFor("Enter configuration name");
            phone.Do("answer " + name);
            // WaitForGone returns once no dialog shows, so the save has finished before going
            // back.
            phone.WaitForGone("-- dialog:");
            phone.Do("back");
            phone.WaitFor("New Configuration");
        }

        private static void Pick(PhoneSession phone, string label, int index)
        {
            // Number gives the number the screen shows for the picker with that label; the pick
            // command takes that number and the item index.
            phone.Do("pick " + phone.Number("picker:", label) + " " + index);
        }

        // The first entry shown after the line that holds label, without its number.
        private static string EntryAfter(string screen, string label)
        {
            // SkipWhile stops at the first line holding the label, and First takes the first
            // entry: line from there on, the label's own line included; with none, First throws.
            // For "[4] entry: 200" the result is "entry: 200".
            var line = screen.Split('\n').SkipWhile(l => !l.Contains(label)).First(l => l.Contains("entry:"));
            return line.Substring(line.IndexOf("entry:"));
        }

        private static void WaitForRecord(PhoneSession phone, string text)
        {
            // Polls Host.Records every 50 ms for up to 8 s; on timeout the failure lists every
            // record.
            var end = DateTime.UtcNow.AddSeconds(8);
            while (!phone.Host.Records.Any(record => record.Contains(text)))
            {
                if (DateTime.UtcNow > end)
                    throw new Xunit.Sdk.XunitException("No record '" + text + "'. Records:\n" + string.Join("\n", phone.Host.Records));
                Thread.Sleep(50);
            }
        }

        // The text a PDF shows: its deflated content streams' hex strings, read through the font's ToUnicode map.
        private static string PdfText(string path)
        {
            // Latin-1 maps each byte to one char and back, so stream bytes survive the regex and
            // the round trip unchanged.
            var raw = Encoding.Latin1.GetString(File.ReadAllBytes(path));
            var streams = new List<string>();
            // Singleline lets . match across lines, and the lazy match ends each stream at its own
            // endstream.
            foreach (Match match in Regex.Matches(raw, "stream\r?\n(.*?)endstream", RegexOptions.Singleline))
            {
                try
                {
                    // ZLibStream expects zlib-compressed data; a stream that isn't raises
                    // InvalidDataException and is skipped.
                    using (var input = new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(match.Groups[1].Value)), CompressionMode.Decompress))
                    using (var output = new MemoryStream())
                    {
                        input.CopyTo(output);
                        streams.Add(Encoding.Latin1.GetString(output.ToArray()));
                    }
                }
                catch (InvalidDataException)
                {
                }
            }
            var map = new Dictionary<int, char>();
            foreach (var stream in streams)
                foreach (Match range in Regex.Matches(stream, "<([0-9A-F]{4})><([0-9A-F]{4})><([0-9A-F]{4})>"))
                {
                    int first = Convert.ToInt32(range.Groups[1].Value, 16), last = Convert.ToInt32(range.Groups[2].Value, 16);
                    for (var code = first; code <= last; code++)
                        map[code] = (char)(Convert.ToInt32(range.Groups[3].Value, 16) + code - first);
                }
            var text = new StringBuilder();
            foreach (var stream in streams)
                foreach (Match shown in Regex.Matches(stream, "<([0-9A-F]+)> Tj"))
                {
                    // Each hex string shown by Tj is read four hex digits per code. An unmapped
                    // code becomes '?', and every Tj ends a line, so an asserted text must lie
                    // within one Tj.
                    var hex = shown.Groups[1].Value;
                    for (var i = 0; i + 4 <= hex.Length; i += 4)
                        text.Append(map.TryGetValue(Convert.ToInt32(hex.Substring(i, 4), 16), out var c) ? c : '?');
                    text.Append('\n');
                }
            return text.ToString();
        }
    }
}
