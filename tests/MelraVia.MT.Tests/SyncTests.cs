using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>The engine's background sync (J12) against the gateway stand-in.</summary>
    public class SyncTests : IDisposable
    {
        static readonly List<string> Events = new List<string>();

        static SyncTests()
        {
            MTApp.Engine.LockoutEvent += (sender, e) => Events.Add("lockout");
            MTApp.Engine.RebootEvent += (sender, e) => Events.Add("reboot");
        }

        readonly Gateway gateway = new Gateway();

        public SyncTests()
        {
            Events.Clear();
        }

        public void Dispose()
        {
            gateway.Dispose();
        }

        [Fact]
        public void RegistrationSavesTheGatewaysIdAndSyncGoesOnUnderIt()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            gateway.Write("updates/7.txt", "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            Device.Start("UPDATE tblConfig SET iDeviceID = 0;" + gateway.ServerSql);

            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0);

            Assert.Equal(7, Device.Scalar("SELECT iDeviceID FROM tblConfig"));
            Assert.Equal("TRUCKS", Device.Scalar("SELECT nName FROM tblLocationGroups WHERE iLocationGroupID = 3"));
        }

        [Fact]
        public void TheGatewaysMessageLockoutAndRebootReachTheDevice()
        {
            Device.Start(gateway.ServerSql);
            MTApp.Engine.UserLogin("jdoe", "secret");
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"Msg\":\"Count the carts\",\"Lockout\":true}");

            gateway.Sync(() => Events.Contains("lockout"));
            MTApp.Engine.UserLogout();

            Assert.Null(MTApp.Engine.UserLogin("jdoe", "secret"));
            Assert.Equal(new[] { "Count the carts", "The administrator has locked this device." }, Device.Messages);

            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"Msg\":\"Restarting\",\"Reboot\":true}");
            gateway.Sync(() => Events.Contains("reboot"));

            Assert.Equal("Restarting", Device.Messages.Last());
            Assert.NotNull(MTApp.Engine.UserLogin("jdoe", "secret"));
        }

        [Fact]
        public void DataChangesOfEveryTypeAreAppliedOneAtATimeAndLeaveTheGateway()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            gateway.Write("updates/7.txt",
                "1 1 UserTransaction {\"UserID\":2,\"Name\":\"Bob Roe\",\"Password\":\"pw\",\"LoginID\":\"broe\",\"LocationID\":20,\"RoleID\":5}",
                "2 1 LocationTransaction {\"ID\":30,\"Name\":\"PRECINCT 30\",\"LocationTypeID\":2,\"LocationGroupID\":2,\"Barcode\":\"L30\"}",
                "3 2 LocationGroupTransaction {\"ID\":2,\"Name\":\"POLLS\"}",
                "4 1 ActionTransaction {\"ID\":102,\"Name\":\"SEAL\",\"StatusID\":3,\"LocationID\":0,\"Instructions\":\"\",\"Explanation\":\"\"}",
                "5 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "6 1 ElectionLocationTransaction {\"ElectionID\":3,\"LocationID\":30}",
                "7 2 ItemAttributeTransaction {\"ID\":1,\"ItemID\":3,\"Value\":\"SN-9\"}",
                "8 2 AssetTransaction {\"ItemID\":3,\"ElectionID\":2,\"AssignedToLocation\":21,\"PhysicalLocation\":20,\"StatusID\":3,\"Seal1\":\"S9\"}");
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
            Assert.DoesNotContain(gateway.Received(), r => r[2].StartsWith("Max="));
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
            Assert.Equal(5L, Device.Scalar("SELECT COUNT(*) FROM tblLocationGroups"));
            Assert.Equal(2, gateway.Received().Count(r => r[1] == "/api/DownloadDetail/7" && r[2] == "Max=2"));
        }

        [Fact]
        public void QueuedTransactionsArePostedWithEveryMemberTheDeviceSetAndLeaveTheQueue()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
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
            gateway.Sync(() =>
            {
                if (posted == null && (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0)
                    posted = DateTime.Now;
                return DateTime.Now > posted?.AddSeconds(4);
            });

            // Nothing is left to post, so the engine is back to 20 s between passes.
            string[] paths = gateway.Received().Select(r => r[1]).ToArray();
            Assert.DoesNotContain("/api/DeviceRegistration/7", paths.Skip(Array.IndexOf(paths, "/api/DeviceTransaction")));
            JObject tx = JObject.Parse(gateway.Posted("/api/DeviceTransaction").Single());
            Assert.Equal("7 1 100 3 2 2 10 S100", string.Join(" ", new[] { "DeviceID", "UserID", "ActionID", "ItemID", "ElectionID", "StatusID", "PhysicalLocation", "Seal1" }.Select(m => (string)tx[m])));
            Assert.All(new[] { "CreatedOn", "ScanDate", "VerifyDate" }, m => Assert.Equal(DateTime.Today, ((DateTime)tx[m]).Date));
            Assert.Equal("SN-1", (string)JArray.Parse(((string)tx["Data"]).Replace("ATTRIBUTES=", ""))[0]["Value"]);
        }

        [Fact]
        public void LogEntriesArePosted()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7}");
            Device.Start(gateway.ServerSql + "INSERT INTO tblTxQueue VALUES (9, -1, 1, '2026-12-01 10:00:00', 'battery low');");

            gateway.Sync(() => (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0);

            JObject log = JObject.Parse(gateway.Posted("/api/DeviceLog").Single());
            Assert.Equal("battery low 7 1", (string)log["Description"] + " " + log["DeviceID"] + " " + log["UserID"]);
        }

        [Fact]
        public void DiagnosticsAreUploadedWhenTheGatewayAsks()
        {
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
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"DownloadData\":true}");
            gateway.Write("files/dd.TEST-ESN.dat",
                "1 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "2 3 LocationTransaction {\"ID\":21}");
            Device.Start(gateway.ServerSql);

            gateway.Sync(() => gateway.Read("files/dd.TEST-ESN.dat").Length == 0);

            Assert.Equal("RUNOFF 2026", Device.Scalar("SELECT nName FROM tblElections WHERE iElectionID = 3"));
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblLocations WHERE iLocationID = 21"));
        }

        [Fact]
        public void UploadsGoFirstUnderPriorityCode1()
        {
            gateway.Write("devices/TEST-ESN.json", "{\"ID\":7,\"PriorityCode\":1}");
            gateway.Write("updates/7.txt", "1 1 LocationGroupTransaction {\"ID\":3,\"Name\":\"TRUCKS\"}");
            Device.Start(gateway.ServerSql + "INSERT INTO tblTxQueue VALUES (9, -1, 1, '2026-12-01 10:00:00', 'battery low');");

            gateway.Sync(() => gateway.Read("updates/7.txt").Length == 0 && (long)Device.Scalar("SELECT COUNT(*) FROM tblTxQueue") == 0);

            List<string> paths = gateway.Received().Select(r => r[1]).ToList();
            Assert.InRange(paths.IndexOf("/api/DeviceLog"), 0, paths.IndexOf("/api/DownloadDetail/7"));
        }
    }
}
