/*
 * Tests of the software update job, mostly run end to end: each scenario seeds a Gateway folder
 * with a device record, a package descriptor and package files, then drives the app with a
 * Handset.Run script of typed, clicked and waited steps. The assertions read back the screen
 * transcript, the logcat file, the device's sdcard/data folder and the device record the gateway
 * keeps. Two tests call ContentDeliveryClient and ProcessCommunicator directly, without a handset.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using MelraVia.Client.Download;
using MelraVia.MT.Shared;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>J13, the software update, through the app in the device stand-in and the gateway stand-in.</summary>
    public class UpdateJobTests
    {
        // On the admin screen of a device with no gateway configured.
        const string ServerAddress = "type txtSAServerAddress {0}; click btnSASave; wait 3";

        /// <param name="files">Each file's name then its target.</param>
        static void Package(Gateway gateway, int version, params string[] files)
        {
            // Builds the descriptor with FileCount as half the argument count, so Package(g, 3,
            // "readme.txt", "/notes.txt") gives FileCount 1 and one File-1 section. Files must
            // come in name/target pairs, since an odd count makes files[i + 1] throw.
            var lines = new List<string> { "<?xml version=\"1.0\" encoding=\"utf-8\" ?>", "<configuration>",
                "<PackageSettings><add key=\"Version\" value=\"" + version + "\" /><add key=\"FileCount\" value=\"" + files.Length / 2 + "\" /></PackageSettings>" };
            // Sections are numbered from 1: i = 0 gives File-1 and i = 2 gives File-2.
            for (int i = 0; i < files.Length; i += 2)
                lines.Add("<File-" + (i / 2 + 1) + "><add key=\"Name\" value=\"" + files[i] + "\" /><add key=\"Target\" value=\"" + files[i + 1] + "\" /></File-" + (i / 2 + 1) + ">");
            lines.Add("</configuration>");
            // The descriptor carries the device ID EMU-0001, the same ID as the device record the
            // tests write.
            gateway.Write("files/EMU-0001.DownloadPackage.info", lines.ToArray());
        }

        /// <summary>An apk whose manifest has a versionCode above the app's.</summary>
        static void NewerApk(Gateway gateway)
        {
            using (ZipArchive apk = ZipFile.Open(Path.Combine(gateway.Folder, "files", "com.melravia.mt.apk"), ZipArchiveMode.Create))
            using (StreamWriter manifest = new StreamWriter(apk.CreateEntry("AndroidManifest.xml").Open()))
                manifest.Write("<manifest xmlns:android=\"http://schemas.android.com/apk/res/android\" package=\"com.melravia.mt\" android:versionCode=\"2\" android:versionName=\"1.1\" />");
        }

        [Fact]
        public void TheGatewaysDownloadFlagLeadsToAnInstalledPackage()
        {
            using (var gateway = new Gateway())
            {
                // Setting Download to true sets off the update, and the Msg text is what the
                // dialog shows after login.
                gateway.Write("devices/EMU-0001.json", "{\"ID\": 7, \"Download\": true, \"Msg\": \"A software update is ready.\"}");
                Package(gateway, 3, "readme.txt", "/notes.txt");
                gateway.Write("files/readme.txt", "Read me.");

                // Logs in, waits 25 seconds for the update dialog, accepts it and then installs.
                string screens = Handset.Run(gateway.ServerSql, "type userText jdoe; type passwordText Secret; click login; wait 25; dialog OK; wait 3; click InstallButton; wait 3");

                Assert.Contains("* dialog: A software update is ready. [OK]", screens);
                // "1 of 1" matches the FileCount of 1 that Package wrote.
                Assert.Contains("Download Label: (EMU-0001) Downloading 1 of 1 [100% complete]", File.ReadAllText(Path.Combine(Handset.Home, "logcat.txt")));
                Assert.Contains("[InstallButton] Button: INSTALL", screens);
                Assert.Contains("[InstallMessage] TextView: Installation complete", Handset.Last(screens));
                string data = Path.Combine(Handset.Home, "sdcard", "data");
                // The file lands under its Target name in sdcard/data, with a trailing newline
                // added, and the downloaded name is gone.
                Assert.Equal("Read me.\n", File.ReadAllText(Path.Combine(data, "notes.txt")));
                Assert.False(File.Exists(Path.Combine(data, "readme.txt")));
                // The descriptor is kept with an .installed suffix and still records version 3.
                Assert.Contains("<add key=\"Version\" value=\"3\" />", File.ReadAllText(Path.Combine(data, "DownloadPackage.info.installed")));
                // After the install the gateway's record has its flag turned off again.
                Assert.Contains("\"Download\": false", string.Join("\n", gateway.Read("devices/EMU-0001.json")));
            }
        }

        [Fact]
        public void NoPackageSaysThereAreNoUpdatesAndCancelGoesBack()
        {
            using (var gateway = new Gateway())
            {
                gateway.Write("devices/EMU-0001.json", "{\"ID\": 7, \"Download\": true, \"Msg\": \"A software update is ready.\"}");

                // No Package call, so the gateway has no descriptor to offer.
                string screens = Handset.Run(gateway.ServerSql, "type userText jdoe; type passwordText Secret; click login; wait 25; dialog OK; wait 3; click CancelButton");

                Assert.Contains("[DownloadStatus] TextView: There are no updates.", screens);
                Assert.Contains("=== SettingsActivity ===", Handset.Last(screens));
                // The flag is cleared, so the engine goes on handling the device's status.
                Assert.Contains("\"Download\": false", string.Join("\n", gateway.Read("devices/EMU-0001.json")));
            }
        }

        [Fact]
        public void ADatabasePackageRestartsTheAppAtLogin()
        {
            using (var gateway = new Gateway())
            {
                // Two entries, the apk and a database, so the install both asks the package
                // installer and restarts the app.
                Package(gateway, 4, "com.melravia.mt.apk", "/com.melravia.mt.apk", "AskEDMT3.db3", "/AskEDMT3.db3");
                NewerApk(gateway);
                gateway.Write("files/AskEDMT3.db3", "A device database.");

                // No server SQL is given here; the admin screen supplies the gateway address
                // instead, and the 7-second wait covers the restart.
                string screens = Handset.Run("", "start ViewAdmin; " + string.Format(ServerAddress, gateway.Uri) + "; click InstallButton; wait 7; type userText jdoe");

                // The installer is asked before the process ends; the app starts afresh in a new
                // process, which takes the commands after the restart.
                Assert.Contains("[InstallMessage] TextView: Installing the update. Please wait...\n* install: "
                    + Path.Combine(Handset.Home, "sdcard", "data", "com.melravia.mt.apk") + "\n* the app's process ended\n=== LoginActivity ===", screens);
                // The last screen is the fresh LoginActivity, which took the text typed after the
                // restart.
                Assert.Contains("[userText] EditText: jdoe", Handset.Last(screens));
                Assert.Contains("MelraviaApp.RestartApp: Starting", File.ReadAllText(Path.Combine(Handset.Home, "logcat.txt")));
            }
        }

        [Fact]
        public void APackageFileFromAHostThatIsNoAddressIsAFailedDownload()
        {
            // "gateway" is a bare host name and not an address; the download must end as a
            // failure.
            var client = new ContentDeliveryClient { RCDShost = "gateway", DeviceID = "EMU-0001" };
            Task<bool> download = Task.Run(() => client.Download("readme.txt", Path.GetTempFileName()));

            // The 10-second wait means a hang fails the test instead of blocking it.
            Assert.True(download.Wait(10000));
            Assert.False(download.Result);
        }

        [Fact]
        public void TheDownloadListenerStartsOnceItsPortIsFreeAndTakesALongRequestWhole()
        {
            // Holding port 13000 makes the first StartServer throw and leaves ServerStarted false,
            // so the test also shows that a failed start can be retried.
            var busy = new TcpListener(IPAddress.Loopback, 13000);
            busy.Start();
            var listener = new ProcessCommunicator();
            Assert.ThrowsAny<SocketException>(() => listener.StartServer());
            busy.Stop();
            Assert.False(listener.ServerStarted);

            listener.StartServer();
            // The 300-character path makes the request long enough to show it arrives in one
            // piece.
            string request = "X EMU-0001 DOWNLOAD http://127.0.0.1:8088/" + new string('p', 300);
            listener.SendToServer(request);
            // The private listener is stopped through reflection, which frees the port again for
            // later runs.
            string received = listener.CheckServer();
            ((TcpListener)typeof(ProcessCommunicator).GetField("server", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(listener)).Stop();

            // The listener hands the request back in upper case.
            Assert.Equal(request.ToUpper(), received);
        }

        [Fact]
        public void ANewerApkReachesThePackageInstaller()
        {
            using (var gateway = new Gateway())
            {
                Package(gateway, 5, "com.melravia.mt.apk", "/com.melravia.mt.apk");
                NewerApk(gateway);

                // Clicking Save with the address still empty comes first, which brings up the
                // blank-address toast before the address is typed.
                string screens = Handset.Run("", "start ViewAdmin; click btnSASave; " + string.Format(ServerAddress, gateway.Uri) + "; click InstallButton; wait 3");

                Assert.Contains("* toast: Address cannot be blank.", screens);
                string screen = Handset.Last(screens);
                Assert.Contains("[InstallMessage] TextView: Installation complete", screen);
                // The final screen shows the installer being asked for the apk copied into
                // sdcard/data.
                Assert.Contains("* install: " + Path.Combine(Handset.Home, "sdcard", "data", "com.melravia.mt.apk"), screen);
            }
        }
    }
}
