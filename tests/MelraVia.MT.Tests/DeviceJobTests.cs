/*
 * Runs login, settings and gateway scenarios on the app. Each test gives Handset.Run extra SQL and
 * a script of steps, then checks the recorded screens. Gateway tests write the device JSON that
 * the gateway answers with. WhenLogged starts a background task that waits for a line in the next
 * run's logcat and then swaps that answer, so the gateway's reply changes at a known point in the
 * app's run.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>J1 to J4 and J15, through the app's activities in the device stand-in.</summary>
    public class DeviceJobTests
    {
        /// <summary>
        /// Logs jdoe in without continuing, so scripts that start with it are on Settings.
        /// </summary>
        const string Login = "type userText jdoe; type passwordText Secret; click login";

        [Fact]
        public void LoginInAnyCaseOpensSettings()
        {
            // Upper-case user name and password still log jdoe in.
            string screen = Handset.Last(Handset.Run("", "type userText JDOE; type passwordText SECRET; click login"));

            Assert.Contains("=== SettingsActivity ===", screen);
            Assert.Contains("[User] TextView: Hello Jane Doe", screen);
            Assert.Contains("[Online] TextView: Status: Offline", screen);
            Assert.Contains("[ElectionName] TextView: GENERAL 2026", screen);
            // An ordinary user does not see the device rows.
            Assert.DoesNotContain("DeviceID", screen);

            // A user not yet given a location.
            screen = Handset.Last(Handset.Run("INSERT INTO tblUsers VALUES (2, 'New Person', 'pw', 0, 'newp', 5);", "type userText newp; type passwordText pw; click login"));
            // A user without a location still reaches Settings, with the device location line
            // empty.
            Assert.Contains("[User] TextView: Hello New Person", screen);
            Assert.Contains("[DeviceLocation] TextView: Device Location:\n", screen);
        }

        [Fact]
        public void DiagnosticUserSeesTheDevice()
        {
            string screen = Handset.Last(Handset.Run("INSERT INTO tblUsers VALUES (2, 'Diag', 'x', 10, 'diag', 5);", "type userText diag; type passwordText x; click login"));

            Assert.Contains("[DeviceID] TextView: Device ID: 7", screen);
            Assert.Contains("[DeviceSN] TextView: Device Serial#: EMU-0001", screen);
            Assert.Contains("[DeviceGateway] TextView: Device Gateway:", screen);
        }

        [Fact]
        public void LoginRefusesEmptyFieldsWrongPasswordsAndUnregisteredDevices()
        {
            // The first login has both fields empty, and the second has a wrong password.
            string screens = Handset.Run("", "click login; type userText jdoe; type passwordText wrong; click login");
            Assert.Contains("* toast: Please enter both username and password.", screens);
            Assert.Contains("* dialog: Login failed. Please check your Login ID and Password. [OK]", Handset.Last(screens));

            // A new device: the app copies its database from the assets, where the device ID is 0.
            screens = Handset.Run(null, Login, "");
            // The copied database sits where ActionJobTests.Query reads it.
            Assert.True(File.Exists(Path.Combine(Handset.Home, "data", "AskEDMT3.db3")));
            Assert.Contains("[DeviceSerial] TextView: Serial#: NO_ID", screens);
            Assert.Contains("* dialog: This device has not been registered yet.", Handset.Last(screens));
        }

        [Fact]
        public void ChangeElection()
        {
            // Index 0 of the election list is PRIMARY 2026, and the header title follows the
            // change.
            string screen = Handset.Last(Handset.Run("", Login + "; click ChangeElectionButton; pick electionList 0"));

            Assert.Contains("=== SettingsActivity ===", screen);
            Assert.Contains("[ElectionName] TextView: PRIMARY 2026", screen);
            Assert.Contains("[ScreenTitle] TextView: PRIMARY 2026", screen);
            Assert.Contains("* toast: Election set to PRIMARY 2026", screen);
        }

        [Fact]
        public void ChangeLocationListsTheGroupsLocationsForTheElection()
        {
            // Opens group 1 and goes back, then opens group 0 and picks its first location. The
            // final back is pressed on Settings.
            string screens = Handset.Run("", Login + "; click ChangeLocationButton; pick lstLocationGroups 1; back; pick lstLocationGroups 0; pick locationList 0; back");

            // WAREHOUSES has no location in the election, so all of its locations are listed.
            Assert.Contains("  0: MAIN WAREHOUSE", screens);
            // PRECINCT 21 is in no election row in the seeded data.
            Assert.DoesNotContain("PRECINCT 21", screens);
            // [^=]* keeps the match inside one Settings screen, so the new location and the toast
            // belong to the same page.
            Assert.Matches("=== SettingsActivity ===[^=]*Device Location: PRECINCT 20[^=]*\\* toast: Location changed to PRECINCT 20\n===", screens);
            // The lists above Settings are closed, so back from Settings leaves the app.
            Assert.Contains("=== (no activity) ===", Handset.Last(screens));
        }

        [Fact]
        public void LogoutReturnsToLoginAlone()
        {
            // The "screen" step records the login page before back is pressed.
            string screens = Handset.Run("", Login + "; click LogoutButton; screen; back");

            // The login page shows the serial and an empty user field.
            Assert.Contains("=== LoginActivity ===\n[DeviceSerial] TextView: Serial#: EMU-0001\n[userText] EditText:\n", screens);
            // Back from login closes the app, so Settings was not left beneath it.
            Assert.Contains("=== (no activity) ===", Handset.Last(screens));
        }

        [Fact]
        public void HeaderButtonsOpenMenuAndSettingsAndGoBack()
        {
            // The header's menu button goes from Settings to the menu, and BackButton returns to
            // Settings.
            string screens = Handset.Run("", Login + "; click Continue; click SettingsButton; click MenuButton; click BackButton");

            Assert.Contains("=== MenuActivity ===", screens);
            Assert.Contains("[ItemName] TextView: MAIN MENU", screens);
            Assert.Contains("=== SettingsActivity ===", Handset.Last(screens));
        }

        [Fact]
        public void HeaderButtonsActOnceHoweverOftenThePageResumed()
        {
            // Settings resumes three times before SettingsButton is tapped.
            string screen = Handset.Last(Handset.Run("", Login + "; click ChangeElectionButton; click BackButton; click ChangeElectionButton; click BackButton; click SettingsButton; click BackButton"));

            // One Settings took this one's place, so BackButton on the task's root opens the menu.
            Assert.Contains("=== MenuActivity ===", screen);
        }

        [Fact]
        public void GatewaysRebootRestartsTheAppAtLoginInANewProcess()
        {
            // Disposing the gateway at the end of the block ends its part in the test.
            using (var gateway = new Gateway())
            {
                gateway.Write("devices/EMU-0001.json", "{\"ID\": 7, \"Reboot\": true}");
                // The gateway asks for one reboot: it stops once the app has scheduled its restart.
                Task reboot = WhenLogged("MelraviaApp.RestartApp: Exiting", gateway, "{\"ID\": 7}");
                // The waiting step lets the gateway's reboot request arrive before the login.
                string screens = Handset.Run(gateway.ServerSql, "wait 25; " + Login);

                // IsCompleted shows the app logged its restart within this run.
                Assert.True(reboot.IsCompleted);
                // After the process ends, the app starts again at a fresh login page.
                Assert.Contains("* the app's process ended\n=== LoginActivity ===\n[DeviceSerial] TextView: Serial#: EMU-0001\n[userText] EditText:\n", screens);
                // The login after the restart still reaches Settings.
                Assert.Contains("[User] TextView: Hello Jane Doe", Handset.Last(screens));
            }
        }

        [Fact]
        public void GatewayLocksOutTheLoggedInUser()
        {
            using (var gateway = new Gateway())
            {
                // The gateway's first answer carries no lockout.
                gateway.Write("devices/EMU-0001.json", "{\"ID\": 7}");
                // The gateway locks the device once Settings shows.
                Task lockout = WhenLogged("SettingsActivity.OnResume: Exiting", gateway, "{\"ID\": 7, \"Lockout\": true}");
                // Logs in, then waits while the gateway switches to a lockout answer.
                string screen = Handset.Last(Handset.Run(gateway.ServerSql + "UPDATE tblConfig SET iDeviceID = 0;", Login + "; wait 25"));

                Assert.True(lockout.IsCompleted);
                // Online shows the device reached the gateway.
                Assert.Contains("[Online] TextView: Status: Online", screen);
                Assert.Contains("* dialog: The Engine has fired the LockoutEvent, but that function is not implemented yet. [OK]", screen);
                // The lockout dialog left no Looper.prepare text in logcat.
                Assert.DoesNotContain("Looper.prepare", Logcat());
            }
        }

        [Fact]
        public void TheLogFileTheAppNamesGoesToTheGatewayWithTheEnginesErrors()
        {
            using (var gateway = new Gateway())
            {
                // A gateway version the engine can't read is an engine error; once it is logged, the
                // gateway asks for the log file, with a data change waiting.
                gateway.Write("devices/EMU-0001.json", "{\"ID\": 7, \"GatewayVersion\": \"bad\"}");
                // A pending data change queued for device 7.
                gateway.Write("updates/7.txt", "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
                Task ask = WhenLogged("MelraviaApp.Engine_ErrorEvent", gateway, "{\"ID\": 7, \"UploadLogfile\": true}");
                // The app runs alone for the waiting step; the gateway's answers drive the rest.
                Handset.Run(gateway.ServerSql, "wait 35");

                Assert.True(ask.IsCompleted);
                // Single requires exactly one uploaded log file.
                string sent = Directory.GetFiles(Path.Combine(gateway.Folder, "logs")).Single();
                // The file name starts with the device id and serial.
                Assert.StartsWith("ID7_ESNEMU-0001_", Path.GetFileName(sent));
                // The log starts with a timestamp and the engine error from the unreadable gateway
                // version.
                Assert.Matches(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d BackgroundCommTask\(object args\) error: System.ArgumentException", File.ReadAllText(sent));
                // The engine removed the file it sent and went on with the waiting change.
                Assert.False(File.Exists(Path.Combine(Handset.Home, "data", "MelraViaMT.log")));
                // The emptied file shows the waiting change was taken after the upload.
                Assert.Empty(gateway.Read("updates/7.txt"));
            }
        }

        /// <summary>Once the next handset's logcat shows LINE, the gateway answers it with DEVICE.</summary>
        static Task WhenLogged(string line, Gateway gateway, string device)
        {
            // Home changes with each handset run, so remembering it makes the loop wait for the
            // next run rather than an earlier one's logcat.
            string before = Handset.Home;
            return Task.Run(() =>
            {
                // Polls every 200 ms until the new run's logcat contains the line.
                while (Handset.Home == before || !Logcat().Contains(line))
                    Thread.Sleep(200);
                gateway.Write("devices/EMU-0001.json", device);
            });
        }

        static string Logcat()
        {
            // Before any run Home is null. The empty path fails File.Exists, so the result is an
            // empty string.
            string path = Handset.Home == null ? "" : Path.Combine(Handset.Home, "logcat.txt");
            if (!File.Exists(path))
                return string.Empty;
            // FileShare.ReadWrite lets the file be read while the app still has it open for
            // writing.
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
