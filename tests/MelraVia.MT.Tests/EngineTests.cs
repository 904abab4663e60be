/*
 * Runs the engine against a device database prepared by Device.Start and covers four paths: login,
 * saving a scanned bag of assets, posting queued transactions, and applying a downloaded data
 * batch. StartAction logs jdoe in, picks one of the role's actions and refills the engine's shared
 * ShoppingBag. ErrorsShownOnAFailedSave reads the bag's errors while its save event is raised.
 * RecordingRestClient replaces the network and keeps every WriteServer call in order, so the
 * serialized JSON can be inspected afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelraVia.MT.Communication;
using MelraVia.MT.DAL;
using MelraVia.MT.Entity;
using MelraVia.MT.Interfaces;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MelraVia.MT.Tests
{
    /// <summary>
    /// Every test uses the single MTApp.Engine, so each one calls Device.Start first, either
    /// directly or through StartAction.
    /// </summary>
    public class EngineTests
    {
        [Fact]
        public void LoginFindsTheUserWithItsRoleEventsAndActions()
        {
            // The first target row is for an action outside the user's role.
            Device.Start("INSERT INTO tblActionStatusLocation VALUES (99, 1, 10), (101, 3, 20);");

            // The login ID is in capitals here, while the later logins that succeed use lowercase,
            // so the lookup does not depend on case for this user.
            User user = MTApp.Engine.UserLogin("JDOE", "secret");

            Assert.Equal("Jane Doe", user.Name);
            Assert.Equal("MAIN WAREHOUSE", user.Location.Name);
            Assert.Equal(new[] { "WAREHOUSE", "LOOKUP" }, user.Role.Events.Select(e => e.Name));
            Assert.Equal(new[] { "RECEIVE", "DEPLOY" }, user.Role.Actions.Select(a => a.Name));
            // The IDs come back as 41 then 20, so an action's flags are not returned sorted by ID.
            Assert.Equal(new[] { 41, 20 }, user.Role.Actions[1].Flags.Select(f => f.ID));
            // The target status and location are read per action from the tblActionStatusLocation
            // rows inserted above; the 20 in the second row is PRECINCT 20.
            Assert.Equal("DEPLOYED", user.Role.Actions[1].TargetStatus.Name);
            Assert.Equal("PRECINCT 20", user.Role.Actions[1].TargetLocation.Name);
            Assert.Equal("GENERAL 2026", MTApp.Engine.CurrentElection.Name);
            // A successful login leaves Device.Messages empty.
            Assert.Empty(Device.Messages);
        }

        [Fact]
        public void LoginIsRefusedWithAWrongPasswordOrOnAnUnregisteredDevice()
        {
            Device.Start();
            // A wrong password gives null and exactly one message.
            Assert.Null(MTApp.Engine.UserLogin("jdoe", "wrong"));
            Assert.Equal(new[] { "Login failed. Please check your Login ID and Password." }, Device.Messages);

            // With iDeviceID set to 0, even the right password is refused.
            Device.Start("UPDATE tblConfig SET iDeviceID = 0;");
            Assert.Null(MTApp.Engine.UserLogin("jdoe", "secret"));
            // Single() also requires that this Device.Start cleared the message left by the first
            // attempt.
            Assert.StartsWith("This device has not been registered yet.", Device.Messages.Single());
        }

        [Fact]
        public void SavingAnActionQueuesOneTransactionPerAssetAndUpdatesTheItems()
        {
            // Action 0 is started with two asset tags, and AddSeal adds a seal alongside them.
            ScannerDevice bag = StartAction(0, "C1", "T2");
            bag.AddSeal("S100", true);

            Assert.True(bag.Save(MTApp.Engine.CurrentAction));

            // The queue gets one row per asset: two assets give two rows and the seal gives none.
            // Each row carries action 100 and user 1, the logged-in jdoe.
            Assert.Equal(2L, Device.Scalar("SELECT COUNT(*) FROM tblTxQueue WHERE iActionID = 100 AND iUserID = 1"));
            Assert.Equal(2L, Device.Scalar("SELECT COUNT(*) FROM tblItems WHERE iStatusID = 2 AND dLastScan IS NOT NULL"));
            // Exactly one item stays at status 1, so items outside the bag are not touched by the
            // save.
            Assert.Equal(1L, Device.Scalar("SELECT COUNT(*) FROM tblItems WHERE iStatusID = 1"));
        }

        [Fact]
        public void SaveRefusesABagWithoutAssetsOrWithoutTheLocationTheActionNeeds()
        {
            // No tags are scanned, so the bag holds only the seal.
            ScannerDevice bag = StartAction(1);
            bag.AddSeal("S100", true);

            // One save reports both problems: assets first, then location.
            Assert.Equal(new[] { "You have not scanned required assets", "You have not scanned or selected a location." }, ErrorsShownOnAFailedSave(bag));
            // A refused save queues nothing.
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblTxQueue"));
        }

        [Fact]
        public void AFlagErrorRollsTheBagBackAndSavesNothing()
        {
            ScannerDevice bag = StartAction(1, "T2");
            // A location is selected, so the only thing left to fail is the flag check, which
            // wants a seal.
            bag.SelectedLocation = MTApp.Engine.LocateLocation("L21");

            Assert.Equal(new[] { "Please scan a seal." }, ErrorsShownOnAFailedSave(bag));
            // T2 still reports location 10 after the failed save, even though L21 was selected, so
            // the bag's items are left as they were.
            Assert.Equal(10, bag.Items[0].ScannedItem.CurrentLocation.ID);
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblTxQueue"));
        }

        [Fact]
        public void QueuedTransactionsArePostedWithWhatTheDeviceSetAndLeaveTheQueue()
        {
            ScannerDevice bag = StartAction(0, "T2");
            // The value typed here is carried into the queued row and comes back in the posted
            // Data below.
            bag.Items[0].ScannedItem.Attributes.Single(a => a.ID == 1).Value = "SN-1";
            Assert.True(bag.Save(MTApp.Engine.CurrentAction));
            // This hand-made queue row is what becomes the DeviceLog post, with its text as the
            // Description.
            Device.Execute("INSERT INTO tblTxQueue VALUES (9, -1, 1, '2026-12-01 10:00:00', 'battery low');");
            var rest = new RecordingRestClient();
            // With the recording client in place, nothing goes to the network and every post can
            // be read.
            MTApp.Engine.Comm.SetRestClient(rest);

            int queued = 0;
            // The call returns 2, matching the two posts; queued is left at 0 while the queue
            // table is emptied.
            Assert.Equal(2, MTApp.Engine.Comm.UploadTransactions(false, new object(), ref queued));

            Assert.Equal(0, queued);
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblTxQueue"));
            // The asset row is posted before the log row.
            Assert.Equal(new[] { "DeviceTransaction", "DeviceLog" }, rest.Posts.Select(p => p.Key));
            JObject asset = JObject.Parse(rest.Posts[0].Value);
            Assert.Equal(7, (int)asset["DeviceID"]);
            Assert.Equal(1, (int)asset["UserID"]);
            Assert.Equal(100, (int)asset["ActionID"]);
            Assert.Equal(3, (int)asset["ItemID"]);
            Assert.Equal(2, (int)asset["StatusID"]);
            Assert.Equal(10, (int)asset["PhysicalLocation"]);
            Assert.NotEqual(default(System.DateTime), (System.DateTime)asset["CreatedOn"]);
            // Data holds the attributes as a JSON array after an "ATTRIBUTES=" prefix, so the
            // prefix is removed before parsing.
            JObject attribute = (JObject)JArray.Parse(((string)asset["Data"]).Replace("ATTRIBUTES=", ""))[0];
            Assert.Equal("SN-1", (string)attribute["Value"]);
            // MoveToLocation matches the PhysicalLocation posted above.
            Assert.Equal(10, (int)attribute["MoveToLocation"]);
            JObject log = JObject.Parse(rest.Posts[1].Value);
            Assert.Equal("battery low", (string)log["Description"]);
            Assert.Equal(7, (int)log["DeviceID"]);
        }

        [Fact]
        public void ADownloadedDataBatchIsAppliedToTheDeviceDatabase()
        {
            var da = new DataAccess { DataAccessLayer = Device.Start() };
            var comm = new CommController();
            // Each parsed line reaches the database only through this handler.
            comm.DownloadDetailTransactionEvent += da.SaveDownloadTransaction;
            string batch = Path.GetTempFileName();
            // Each line is a sequence number, a second number, the transaction type and its JSON.
            // The last line shows that 3 on a LocationTransaction removes location 10, and the
            // blank line is passed over without failing the batch.
            File.WriteAllLines(batch, new[] {
                "1 1 ElectionTransaction {\"ElectionID\":3,\"Name\":\"RUNOFF 2026\"}",
                "2 1 UserTransaction {\"UserID\":2,\"Name\":\"Bob Roe\",\"Password\":\"pw\",\"LoginID\":\"broe\",\"LocationID\":20,\"RoleID\":5}",
                "3 1 ElectionLocationTransaction {\"ElectionID\":3,\"LocationID\":21}",
                "4 2 AssetTransaction {\"ItemID\":3,\"ElectionID\":2,\"AssignedToLocation\":21,\"PhysicalLocation\":20,\"StatusID\":3,\"Seal1\":\"S9\"}",
                "",
                "5 3 LocationTransaction {\"ID\":10}" });

            Assert.True(comm.ProcessDataBatchFile(batch));

            Assert.Equal("RUNOFF 2026", Device.Scalar("SELECT nName FROM tblElections WHERE iElectionID = 3"));
            Assert.Equal("Bob Roe", Device.Scalar("SELECT nName FROM tblUsers WHERE nLoginID = 'broe'"));
            Assert.Equal(1L, Device.Scalar("SELECT COUNT(*) FROM tblAssignedLocation_Election WHERE iElectionID = 3 AND iLocationID = 21"));
            // In SQLite, || concatenates the three columns into one string so a single compare
            // checks them all.
            Assert.Equal("3 20 S9", Device.Scalar("SELECT iStatusID || ' ' || iPysicalLocationID || ' ' || nSeal1 FROM tblItems WHERE iItemID = 3"));
            // The AssignedToLocation of an AssetTransaction lands in tblAssignedLocation_Election
            // for that item and election.
            Assert.Equal(21, Device.Scalar("SELECT iLocationID FROM tblAssignedLocation_Election WHERE iItemID = 3 AND iElectionID = 2"));
            Assert.Equal(0L, Device.Scalar("SELECT COUNT(*) FROM tblLocations WHERE iLocationID = 10"));
        }

        /// <summary>Logs jdoe in, starts the role's action at that index and scans the tags.</summary>
        static ScannerDevice StartAction(int action, params string[] tags)
        {
            Device.Start();
            // The action is chosen by its index in Role.Actions, not by its ID.
            MTApp.Engine.CurrentAction = MTApp.Engine.UserLogin("jdoe", "secret").Role.Actions[action];
            ScannerDevice bag = MTApp.Engine.ShoppingBag;
            // ShoppingBag belongs to the shared engine, so a full clear drops anything an earlier
            // test left in it.
            bag.Clear(ScannerDevice.ClearShoppingBagOptions.Full);
            foreach (string tag in tags)
                bag.AddItem(MTApp.Engine.LocateItem(tag), true);
            return bag;
        }

        /// <summary>Saves the bag as the app does, reading the errors in the save event.</summary>
        static string[] ErrorsShownOnAFailedSave(ScannerDevice bag)
        {
            string[] shown = null;
            // The handler copies Errors at the moment the save event fires.
            ScannerDevice.OnShoppingBagSaveHandler show = (ref bool accepted) => shown = bag.Errors.ToArray();
            bag.OnShoppingBagSaveEvent += show;
            Assert.False(bag.Save(MTApp.Engine.CurrentAction));
            // Unsubscribing keeps the handler from running on later saves of the same shared bag.
            bag.OnShoppingBagSaveEvent -= show;
            return shown;
        }

        /// <summary>
        /// Makes no network calls: only WriteServer records anything, and the other members return
        /// empty or false.
        /// </summary>
        class RecordingRestClient : IRestClient
        {
            public readonly List<KeyValuePair<string, string>> Posts = new List<KeyValuePair<string, string>>();

            public void SetBaseAddress(string BaseAddress) { }
            public string QueryServer(string EntityName, string EntityID, string EntityParameters) { return string.Empty; }
            public string DeleteEntity(string EntityName, string EntityID, string EntityParameters) { return string.Empty; }
            public bool QueryServerDownloadFile(string FileURL, string DownloadTo) { return false; }

            public string WriteServer(string EntityName, string SerializedEntity)
            {
                Posts.Add(new KeyValuePair<string, string>(EntityName, SerializedEntity));
                // DeviceLog gets a quoted JSON string as its reply and every other entity a bare
                // number; the upload above counts both as posted.
                return EntityName == "DeviceLog" ? "\"OK\"" : "1";
            }
        }
    }
}
