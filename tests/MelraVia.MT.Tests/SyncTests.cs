/*
 * Runs the engine's background sync against a local gateway process and checks both directions.
 * From the gateway: registration, messages, lockout and reboot, data changes and batch files. To
 * the gateway: queued transactions, log entries, log files and diagnostics. Each test gets a new
 * Gateway and fills its folder with the files it serves: devices/TEST-ESN.json for the device
 * record, updates/7.txt for data changes and files/ for batches. It then points the device at the
 * gateway's URI through Device.Start and calls Sync with a stop condition. Results are read from
 * the device database, Device.Messages and the gateway's received.log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MelraVia.MT.Mobile.Web;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>The engine's background sync (J12) against the gateway stand-in.</summary>
    public class SyncTests : IDisposable
    {
        /// <summary>
        /// The list is static because the engine is shared and its events are subscribed once, in
        /// the static constructor; subscribing in the instance constructor would add another
        /// handler for every test.
        /// </summary>
        static readonly List<string> Events = new List<string>();

        static SyncTests()
        {
            MTApp.Engine.LockoutEvent += (sender, e) => Events.Add("lockout");
            MTApp.Engine.RebootEvent += (sender, e) => Events.Add("reboot");
        }

        /// <summary>
        /// Each test gets a new gateway process, port and folder; Dispose kills the process and
        /// deletes the folder.
        /// </summary>
        readonly Gateway gateway = new Gateway();

        public SyncTests()
        {
            // The list and its handlers outlive each test instance, so every test starts by
            // emptying the list.
            Events.Clear();
        }

        public void Dispose()
        {
            gateway.Dispose();
        }

        [Fact]
        public void RegistrationSavesTheGatewaysIdAndSyncGoesOnUnderIt()
        {
            // The device starts with iDeviceID 0, and the gateway's record for its serial carries
            // ID 7. Sync must store 7 and then fetch the updates file named after 7.
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            gateway.Write("updates/7.txt", "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            Device.Start("UPDATE tblConfig SET iDeviceID = 0;" + gateway.ServerSql);

            // The wait ends once the gateway has emptied the updates file.
            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0);

            Assert.Equal(7, Device.Scalar("SELECT iDeviceID FROM tblConfig"));
            Assert.Equal("TRUCKS", Device.Scalar("SELECT nName FROM tblLocationGroups WHERE iLocationGroupID = 3"));
        }

        [Fact]
        public void TheGatewaysMessageLockoutAndRebootReachTheDevice()
        {
            Device.Start(gateway.ServerSql);
            // The user logs in before the sync, so the lockout reaches a device with a user signed
            // in.
            MTApp.Engine.UserLogin("jdoe", "secret");
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"Msg\":\"Count the carts\",\"Lockout\":true}");

            gateway.Sync(() => Events.Contains("lockout"));
            MTApp.Engine.UserLogout();

            Assert.Null(MTApp.Engine.UserLogin("jdoe", "secret"));
            // The gateway's Msg is shown first, then the lockout notice.
            Assert.Equal(new[] { "Count the carts", "The administrator has locked this device." }, Device.Messages);

            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"Msg\":\"Restarting\",\"Reboot\":true}");
            // A reboot record lifts the lockout: its Msg is shown and login works again.
            gateway.Sync(() => Events.Contains("reboot"));

            Assert.Equal("Restarting", Device.Messages.Last());
            Assert.NotNull(MTApp.Engine.UserLogin("jdoe", "secret"));
        }

        [Fact]
        public void DataChangesOfEveryTypeAreAppliedOneAtATimeAndLeaveTheGateway()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            // The nine changes cover every transaction type applied here; the last one is for item
            // 99, which the device does not hold.
            gateway.Write("updates/7.txt",
                "1 1 UserTransaction {\"UserID\":2,\"Name\":\"Bob Roe\",\"Password\":\"pw\",\"LoginID\":\"broe\",\"LocationID\":20,\"RoleID\":5}",
                "2 1 LocationTransaction {\"ID\":30,\"Name\":\"PRECINCT 30\",\"LocationTypeID\":2,\"LocationGroupID\":2,\"Barcode\":\"L30\"}",
                "3 2 LocationGroupTransaction {\"ID\":2,\"Name\":\"POLLS\"}",
                "4 1 ActionTransaction {\"ID\":102,\"Name\":\"SEAL\",\"StatusID\":3,\"LocationID\":0,\"Instructions\":\"\",\"Explanation\":\"\"}",
                "5 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "6 1 ElectionLocationTransaction {\"ElectionID\":3,\"LocationID\":30}",
                "7 2 ItemAttributeTransaction {\"ID\":1,\"ItemID\":3,\"Value\":\"SN-9\"}",
                "8 2 AssetTransaction {\"ItemID\":3,\"ElectionID\":2,\"AssignedToLocation\":21,\"PhysicalLocation\":20,\"StatusID\":3,\"Seal1\":\"S9\"}",
                "9 2 AssetTransaction {\"ItemID\":99,\"ElectionID\":2,\"AssignedToLocation\":21,\"PhysicalLocation\":20,\"StatusID\":3}");
            Device.Start(gateway.ServerSql);

            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0);

            Assert.Equal("Bob Roe", Device.Scalar("SELECT nName FROM tblUsers WHERE nLoginID = 'broe'"));
            Assert.Equal("L30", Device.Scalar("SELECT nBarcode FROM tblLocations WHERE iLocationID = 30"));
            Assert.Equal("POLLS", Device.Scalar("SELECT nName FROM tblLocationGroups WHERE iLocationGroupID = 2"));
            Assert.Equal("SEAL", Device.Scalar("SELECT nName FROM tblActions WHERE iActionID = 102"));
            Assert.Equal("RUNOFF 2026", Device.Scalar("SELECT nName FROM tblElections WHERE iElectionID = 3"));
            Assert.Equal(1L, Device.Scalar("SELECT COUNT(*) FROM tblAssignedLocation_Election WHERE iElectionID = 3 AND iLocationID = 30"));
            Assert.Equal("SN-9", Device.Scalar("SELECT nValue FROM tblItemAttributes WHERE iItemID = 3 AND iAttributeID = 1"));
            Assert.Equal("3 20 S9", Device.Scalar("SELECT iStatusID || ' ' || iPysicalLocationID || ' ' || nSeal1 FROM tblItems WHERE iItemID = 3"));
            // An asset the device does not hold takes its assignment.
            Assert.Equal(21, Device.Scalar("SELECT iLocationID FROM tblAssignedLocation_Election WHERE iItemID = 99"));
            // The device record names no gateway version or maximum, so no DownloadDetail request
            // carries a Max= query.
            Assert.DoesNotContain(gateway.Received(), r => r[2].StartsWith("Max="));
        }

        [Fact]
        public void AChangeTheDeviceCannotReadStopsThePassesUntilItIsGoneThenTheNextIsAppliedOnce()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            // The device cannot read this type. The change stays on the gateway and each pass asks
            // for it again, so the loop waits for a first and then a second DownloadDetail
            // request.
            gateway.Write("updates/7.txt", "1 1 NoSuchTransaction {}");
            Device.Start(gateway.ServerSql);
            for (int pass = 1; pass <= 2; pass++)
                gateway.Sync(() => gateway.Received().Count(r => r[1] == "/api/DownloadDetail/7") == pass);

            // The unreadable change is gone and only the next one is served; once applied, it
            // leaves the file empty.
            gateway.Write("updates/7.txt", "2 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0);

            Assert.Empty(gateway.Read("updates/7.txt"));
            Assert.Equal("TRUCKS", Device.Scalar("SELECT nName FROM tblLocationGroups WHERE iLocationGroupID = 3"));
        }

        [Fact]
        public void FromGatewayRevision16DataChangesComeUpToMaxAtATime()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"GatewayVersion\":\"6.0.0.16\",\"MaxDownloadCount\":2}");
            gateway.Write("updates/7.txt",
                "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}",
                "2 1 LocationGroupTransaction {\"ID\":4,\"Name\":\"SCHOOLS\"}",
                "3 1 LocationGroupTransaction {\"ID\":5,\"Name\":\"LIBRARIES\"}");
            Device.Start(gateway.ServerSql);

            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0);

            Assert.Empty(gateway.Read("updates/7.txt"));
            // Five groups: the three new ones plus the two already in the database.
            Assert.Equal(5L, Device.Scalar("SELECT COUNT(*) FROM tblLocationGroups"));
            Assert.Equal(2, gateway.Received().Count(r => r[1] == "/api/DownloadDetail/7" && r[2] == "Max=2"));
        }

        [Fact]
        public void QueuedTransactionsArePostedWithEveryMemberTheDeviceSetAndLeaveTheQueue()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            // Flags 16 and 30 on action 100 make the save take the seal and set VerifyDate, and
            // both show up in the posted transaction.
            Device.Start(gateway.ServerSql + "INSERT INTO tblFlags VALUES (16, 'SEAL ONE ASSET'), (30, 'VERIFY');"
                + "INSERT INTO tblActionFlags VALUES (100, 16, 1), (100, 30, 2);");
            MTApp.Engine.CurrentAction = MTApp.Engine.UserLogin("jdoe", "secret").Role.Actions[0];
            ScannerDevice bag = MTApp.Engine.ShoppingBag;
            bag.AddItem(MTApp.Engine.LocateItem("T2"), true);
            bag.Items[0].ScannedItem.Attributes.Single(a => a.ID == 1).Value = "SN-1";
            bag.AddSeal("S100", true);
            Assert.True(bag.Save(MTApp.Engine.CurrentAction));

            // Synced until 4 s after the queue is empty.
            DateTime? posted = null;
            // posted records the first moment the queue is seen empty. While it is null the
            // comparison is false, so the wait runs on until 4 s after that moment.
            gateway.Sync(() =>
            {
                if (posted == null && (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0)
                    posted = DateTime.Now;
                return DateTime.Now > posted?.AddSeconds(4);
            });

            // Nothing is left to post, so the engine is back to 20 s between passes.
            string[] paths = gateway.Received().Select(r => r[1]).ToArray();
            // No DeviceRegistration/7 request follows the transaction post within those 4 s.
            Assert.DoesNotContain("/api/DeviceRegistration/7", paths.Skip(Array.IndexOf(paths, "/api/DeviceTransaction")));
            JObject tx = JObject.Parse(gateway.Posted("/api/DeviceTransaction").Single());
            // Each member is read as a string and all are joined, so one compare checks all eight;
            // 2 appears twice, as the election and as the status.
            Assert.Equal("7 1 100 3 2 2 10 S100", string.Join(" ", new[] { "DeviceID", "UserID", "ActionID", "ItemID", "ElectionID", "StatusID", "PhysicalLocation", "Seal1" }.Select(m => (string)tx[m])));
            Assert.All(new[] { "CreatedOn", "ScanDate", "VerifyDate" }, m => Assert.Equal(DateTime.Today, ((DateTime)tx[m]).Date));
            Assert.Equal("SN-1", (string)JArray.Parse(((string)tx["Data"]).Replace("ATTRIBUTES=", ""))[0]["Value"]);
        }

        [Fact]
        public void LogEntriesArePosted()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            // The queue row goes in through Device.Start, so it is already there before the first
            // pass.
            Device.Start(gateway.ServerSql + "INSERT INTO tblTxQueue VALUES (9, -1, 1, '2026-12-01 10:00:00', 'battery low');");

            gateway.Sync(() => (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0);

            JObject log = JObject.Parse(gateway.Posted("/api/DeviceLog").Single());
            Assert.Equal("battery low 7 1", (string)log["Description"] + " " + log["DeviceID"] + " " + log["UserID"]);
        }

        [Fact]
        public void ALogFileTheGatewayFailsToTakeStaysOnTheDevice()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"UploadLogfile\":true}");
            // The gateway cannot keep log files.
            Directory.Delete(Path.Combine(gateway.Folder, "logs"));
            File.WriteAllText(Path.Combine(gateway.Folder, "logs"), "");
            Device.Start(gateway.ServerSql);
            // A temp log file with known text; after the failed PostLogFile it must still hold
            // exactly that text.
            MTApp.Engine.Comm.CFG.LocalLogfile = Path.GetTempFileName();
            File.WriteAllText(MTApp.Engine.Comm.CFG.LocalLogfile, "An engine error");

            gateway.Sync(() => gateway.Received().Any(r => r[1] == "/api/DeviceLog/PostLogFile"));

            Assert.Equal("An engine error", File.ReadAllText(MTApp.Engine.Comm.CFG.LocalLogfile));
        }

        [Fact]
        public void DiagnosticsAreUploadedWhenTheGatewayAsks()
        {
            // UploadDiagnostics makes the device post to DeviceRegistration, with its device ID
            // and the server URI it was configured with.
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"UploadDiagnostics\":true}");
            Device.Start(gateway.ServerSql);

            gateway.Sync(() => gateway.Posted("/api/DeviceRegistration").Length > 0);

            JObject diagnostics = JObject.Parse(gateway.Posted("/api/DeviceRegistration")[0]);
            Assert.Equal(7, (int)diagnostics["DeviceID"]);
            Assert.Equal(gateway.Uri, (string)diagnostics["ServerURI"]);
        }

        [Fact]
        public void ADataBatchFileIsDownloadedAppliedAndDeleted()
        {
            // DownloadData makes the device fetch the batch file named after its serial; the
            // gateway empties the file once it is taken.
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"DownloadData\":true}");
            gateway.Write("files/dd.TEST-ESN.dat",
                "1 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "2 3 LocationTransaction {\"ID\":21}");
            Device.Start(gateway.ServerSql);

            gateway.Sync(() => gateway.Read("files/dd.TEST-ESN.dat").Length == 0);

            Assert.Equal("RUNOFF 2026", Device.Scalar("SELECT nName FROM tblElections WHERE iElectionID = 3"));
            // The 3 on the LocationTransaction line removes location 21.
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblLocations WHERE iLocationID = 21"));
        }

        [Fact]
        public void ADataBatchTheDeviceCannotReadIsTriedAgainThenAppliedWhole()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"DownloadData\":true}");
            gateway.Write("files/dd.TEST-ESN.dat", "1 1 NoSuchTransaction {}");
            Device.Start(gateway.ServerSql);
            // Each pass requests the unreadable file again under /Home/getfile/, and the loop
            // waits for two such requests.
            for (int pass = 1; pass <= 2; pass++)
                gateway.Sync(() => gateway.Received().Count(r => r[1].StartsWith("/Home/getfile/")) == pass);

            // The replacement file is applied as a whole: both of its changes land.
            gateway.Write("files/dd.TEST-ESN.dat",
                "1 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "2 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            gateway.Sync(() => gateway.Read("files/dd.TEST-ESN.dat").Length == 0);

            Assert.Equal("RUNOFF 2026", Device.Scalar("SELECT nName FROM tblElections WHERE iElectionID = 3"));
            Assert.Equal("TRUCKS", Device.Scalar("SELECT nName FROM tblLocationGroups WHERE iLocationGroupID = 3"));
        }

        [Fact]
        public void ADataFileSentWithoutItsLengthIsDownloadedWhole()
        {
            // Binding to port 0 and reading the assigned port finds a free one; the listener is
            // then stopped so HttpListener can take the port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            string server = "http://127.0.0.1:" + ((IPEndPoint)free.LocalEndpoint).Port + "/";
            free.Stop();
            // Forty lines are joined with \n and have no trailing newline, so the text read back
            // must match exactly.
            string batch = string.Join("\n", Enumerable.Range(1, 40).Select(i => i + " 3 LocationTransaction {\"ID\":" + i + "}"));
            var listener = new HttpListener();
            listener.Prefixes.Add(server);
            listener.Start();
            Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                // A chunked response carries no Content-Length, so the client has to read until
                // the stream ends.
                context.Response.SendChunked = true;
                // The body is deflate-compressed, and the download is written to a name ending in
                // .cmp; the decompressed text is expected at the name without .cmp.
                using (var deflate = new DeflateStream(context.Response.OutputStream, CompressionMode.Compress))
                    deflate.Write(Encoding.UTF8.GetBytes(batch), 0, Encoding.UTF8.GetByteCount(batch));
                context.Response.Close();
            });

            var rest = new RestClient();
            rest.SetBaseAddress(server + "api");
            string local = Path.GetTempFileName();
            Assert.True(rest.QueryServerDownloadFile(server + "Home/getfile/7/dd.TEST-ESN.dat", local + ".cmp"));
            listener.Stop();

            Assert.Equal(batch, File.ReadAllText(local));
        }

        [Fact]
        public void UploadsGoFirstUnderPriorityCode1()
        {
            // PriorityCode 1 makes the queued log entry go up before the data changes come down.
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"PriorityCode\":1}");
            gateway.Write("updates/7.txt", "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            Device.Start(gateway.ServerSql + "INSERT INTO tblTxQueue VALUES (9, -1, 1, '2026-12-01 10:00:00', 'battery low');");

            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0 && (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0);

            List<string> paths = gateway.Received().Select(r => r[1]).ToList();
            // InRange with 0 as its lower bound holds only if a DeviceLog request was made, and it
            // must come no later than the first DownloadDetail/7.
            Assert.InRange(paths.IndexOf("/api/DeviceLog"), 0, paths.IndexOf("/api/DownloadDetail/7"));
        }
    }
}
