/*
 * Drives the app's first pages through PhoneSession, the in-process phone that takes the same
 * commands a user would and gives back the screen as text. Each test starts its own phone on a
 * fresh data folder. Only the licence test restarts: Restart opens a new phone on the same folder,
 * so what the first run stored decides what the second shows.
 */
using MineTra.Services;
using Xunit;

namespace MineTra.Tests
{
    public class StartTests
    {
        [Fact]
        public void LicenceDeclinedStaysAndAcceptedIsKeptAfterRestart()
        {
            var phone = PhoneSession.Start(accepted: false);
            phone.WaitFor("Licence Agreement");
            phone.Tap("DECLINE");
            // After DECLINE, the dialog is dismissed with ok and the agreement page stays, still
            // offering ACCEPT.
            phone.WaitFor("Please Close application");
            phone.Do("ok");
            Assert.Contains("ACCEPT", phone.Screen);

            phone.Tap("ACCEPT");
            var menu = phone.WaitFor("New Configuration");
            Assert.Contains("My Configurations", menu);
            Assert.Contains("Read Configuration", menu);
            Assert.Contains("Monitoring", menu);

            // The first host is closed and a new one starts on the same data folder, so no ACCEPT
            // on its screen proves the acceptance was stored there.
            var again = phone.Restart();
            again.WaitFor("New Configuration");
            Assert.DoesNotContain("ACCEPT", again.Screen);
        }

        [Fact]
        public void SettingsMenuDoesNothingBeforeTheAgreementIsAccepted()
        {
            var phone = PhoneSession.Start(accepted: false);
            // The Settings entry is tapped while the agreement is still up; it must leave that
            // page in place.
            phone.Tap("menu: Settings");
            Assert.Contains("ACCEPT", phone.Screen);
            Assert.DoesNotContain("== Settings ==", phone.Screen);
        }

        /// <summary>
        /// Read Configuration and Monitoring both land on the Scan and connect page; from each
        /// page, back returns to the main menu.
        /// </summary>
        [Theory]
        [InlineData("New Configuration", "== Select transmitter ==")]
        [InlineData("My Configurations", "== My Configurations ==")]
        [InlineData("Read Configuration", "== Scan and connect ==")]
        [InlineData("Monitoring", "== Scan and connect ==")]
        public void MainMenuButtonsOpenTheirPagesAndBackReturns(string button, string page)
        {
            var phone = PhoneSession.Start();
            phone.Tap(button);
            phone.WaitFor(page);
            phone.Do("back");
            phone.WaitFor("New Configuration");
        }

        [Fact]
        public void SettingsAboutAndLicencesOpenAndBackReturns()
        {
            // The app name is taken from AppInfoService itself, so the About page and the return
            // from Licenses are checked against the same string.
            var appName = new AppInfoService().AppName;
            var phone = PhoneSession.Start();
            phone.Tap("menu: Settings");
            phone.WaitFor("== Settings ==");
            phone.Tap("About");
            var about = phone.WaitFor("1.0");
            Assert.Contains(appName, about);
            phone.Tap("Licenses");
            phone.WaitFor("Newtonsoft.Json");
            phone.Tap("Newtonsoft.Json");
            phone.WaitFor("MIT");
            phone.Do("back");
            phone.WaitFor("Xamarin.Forms");
            phone.Do("back");
            phone.WaitFor(appName);
            phone.Do("back");
            phone.WaitFor("== Settings ==");
            phone.Do("back");
            phone.WaitFor("New Configuration");
        }
    }
}
