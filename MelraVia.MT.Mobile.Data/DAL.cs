/*
 * Provides the device's local SQLite data access. It opens and repairs the database file, reads
 * reference and item data into objects or lists the caller supplies, writes item changes, applies
 * download transactions from the server, and keeps an outgoing transaction queue. Most queries
 * reach the one shared connection through VerifyConnection, which calls ConnectToDatabase when
 * needed; the first successful open also runs CheckDatabase to add missing tblConfig columns. Most
 * readers log failures through the optional logger delegate instead of throwing, so an unchanged
 * list or a null result is usually how a caller sees an error. Queue entries are numbered MAX+1 by
 * GetNextID and drained lowest ID first, and download transactions are routed by
 * HandleDownloadTransaction according to their runtime type and numeric command.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using Mono.Data.Sqlite;
using MelraVia.MT.Entity;
using Android.App;
using Android.Content;
using Android.OS;
using System.Threading;

namespace MelraVia.MT.Mobile.Data
{
    /// <summary>
    /// Implements IDeviceDAL over a single SqliteConnection kept in m_DeviceDBConnection. An
    /// instance carries state between calls: the connection, the connection string, the logger, the
    /// schema-check flag and the cached device configuration. Readers returned by GetSQLReader
    /// share that connection, so nested reads (GetUserActions calling GetActionFlags, LookupItem
    /// calling GetAssignmentID) have several readers open on it at once.
    /// </summary>
    public class DAL : IDeviceDAL
    {
		/// <summary>
		/// Cached configuration; it is set only when GetDeviceConfiguration finds a tblConfig row,
		/// so DeviceConfig returns null until that has happened.
		/// </summary>
		DeviceConfiguration _deviceConfiguration;
        public DeviceConfiguration DeviceConfig { get { return _deviceConfiguration; } }

        /// <summary>
        /// Appends a record to tblTxQueue under the ID from GetNextID and stamps it with the local
        /// time. Failures are logged and reported as false, not thrown. Records are later read
        /// lowest ID first by GetNextTransactionFromQueue and removed with
        /// DeleteTransactionFromQueue.
        /// </summary>
        public bool AddTransactionToQueue(int Action, int UserID, string Data)
        {
            bool result = true;

            try
            {
                // This must run before GetNextID, which uses m_DeviceDBConnection directly without
                // checking it.
                VerifyConnection();
                int ID = GetNextID();
                SqliteCommand cmd = m_DeviceDBConnection.CreateCommand();
                // The five values bind in order to the five '?' markers; the @p names do not
                // appear in the SQL text.
                cmd.CommandText = "INSERT INTO tblTxQueue (iTxID, iActionID, iUserID, dtCreatedOn, nData) VALUES (?, ?, ?, ?, ?)";
                cmd.Parameters.Add(new SqliteParameter("@p1", ID));
                cmd.Parameters.Add(new SqliteParameter("@p2", Action));
                cmd.Parameters.Add(new SqliteParameter("@p3", UserID));
                // Local time, which GetNextTransactionFromQueue reads back with Convert.ToDateTime
                // into CreatedOn.
                cmd.Parameters.Add(new SqliteParameter("@p4", DateTime.Now));
                cmd.Parameters.Add(new SqliteParameter("@p5", Data));
                cmd.Prepare();

                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Replaces any current connection with a new one opened from m_ConnectionString. The first
        /// time a connection opens on this instance it also runs CheckDatabase. A SQLite corruption
        /// error triggers a restore of the database file from the app's assets. Other failures are
        /// logged and rethrown wrapped in MelraViaException together with the connection string, so
        /// they reach whoever called VerifyConnection.
        /// </summary>
        public bool ConnectToDatabase()
        {
            bool result = true;

            Log("Connecting to DB");

            try
            {
                // Any previous connection object is dropped first, and it is closed and disposed
                // when it is not already Closed, so at most one connection is held at a time.
                if (m_DeviceDBConnection != null)
                {
                    if (m_DeviceDBConnection.State != ConnectionState.Closed)
                    {
                        m_DeviceDBConnection.Close();
                        m_DeviceDBConnection.Dispose();
                    }

                    m_DeviceDBConnection = null;
                }

                // Pauses 125 ms before the new connection is created and opened.
                Thread.Sleep(125);

                m_DeviceDBConnection = new SqliteConnection(m_ConnectionString);
                m_DeviceDBConnection.Open();

                // The flag is set before CheckDatabase runs, so the check happens at most once per
                // instance even if it throws. CheckDatabase's own reads go through
                // VerifyConnection, which finds this connection open and does not come back here.
                if (!m_Checked)
                {
                    m_Checked = true;
                    CheckDatabase();
                }
            }
            catch (SqliteException e)
            {
                // Corruption is recognised only by these substrings of the SQLite message text;
                // any other SqliteException takes the rethrow branch below.
                if (e.Message.Contains("The database disk image is malformed") ||
                    e.Message.Contains("encrypted or is not a database"))
                {
                    // After a successful restore the method returns true without opening a
                    // connection. When Open itself failed, the connection object is left in the
                    // Closed state, and the next VerifyConnection replaces it against the restored
                    // file.
                    if (CopyNewDatabaseIfCorrupt())
                    {
                        result = true;
                    }
                    else
                    {
                        m_DeviceDBConnection = null;
                        result = false;
                        Log(e.Message);
                        throw new MelraViaException(e, m_ConnectionString);
                    }
                }
                else
                {
                    m_DeviceDBConnection = null;
                    Log(e.Message);
                    throw new MelraViaException(e, m_ConnectionString);
                }
            }
            catch (Exception e)
            {
                m_DeviceDBConnection = null;
                result = false;
                Log(e.Message);
                throw new MelraViaException(e, m_ConnectionString);
            }

            return result;
        }

        /// <summary>
        /// Replaces the database file in the Personal folder's data subfolder with the copy bundled
        /// as an app asset of the same name. It returns false only if something throws. When the
        /// file does not exist, nothing is copied and the method still returns true.
        /// </summary>
        static bool CopyNewDatabaseIfCorrupt()
        {
            bool result = true;
            try
            {
                string dbfile = "AskEDMT3.db3";
                string filename = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "/data", dbfile);

                if (File.Exists(filename))
                {
                    // The old file is deleted before the asset is read. If the copy then fails,
                    // the method returns false and the file is missing or only partly written.
                    File.Delete(filename);

                    using (BinaryReader br = new BinaryReader(Application.Context.Assets.Open(dbfile)))
                    {
                        using (BinaryWriter bw = new BinaryWriter(new FileStream(filename, FileMode.Create)))
                        {
                            byte[] buffer = new byte[2048];
                            int length = 0;

                            // Read returns 0 at the end of the asset, which ends the loop. Only
                            // length bytes are written on each pass because the last chunk is
                            // usually short: a 5000-byte asset is copied as 2048, 2048 and then
                            // 904 bytes.
                            while ((length = br.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                bw.Write(buffer, 0, length);
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                result = false;
            }

            return result;
        }


        /// <summary>
        /// Deletes a specific transaction from the queue by transaction ID
        /// </summary>
        /// <param name="txID">The transaction ID to delete</param>
        /// <returns>A boolean success code: true for success</returns>
        public bool DeleteTransactionFromQueue(int txID)
        {
            bool result = true;

            try
            {
                VerifyConnection();

                SqliteCommand cmd = m_DeviceDBConnection.CreateCommand();
                cmd.CommandText = "DELETE FROM tblTxQueue WHERE iTxID = " + txID.ToString();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Populates a given action instance with its flags
        /// </summary>
        /// <param name="ActionInstance">The object to populate with data</param>
        public void GetActionFlags(MelraVia.MT.Entity.MelraViaAction ActionInstance)
        {
            string sql = "select * from tblActionFlags left outer join tblFlags on tblFlags.iFlagID = tblActionFlags.iFlagID " +
                            " WHERE iActionID = " + ActionInstance.ID.ToString() +
                            " ORDER BY iSortOrder";

            try
            {
                SqliteDataReader rdr = GetSQLReader(sql);

                while (rdr.Read())
                {
                    int iActionID = Convert.ToInt32(rdr["iActionID"]);
                    int iFlagID = Convert.ToInt32(rdr["iFlagID"]);
                    string flagName = Convert.ToString(rdr["nName"]);

                    ActionFlag flag = new ActionFlag();

                    flag.ID = iFlagID;
                    flag.Name = flagName;

                    ActionInstance.Flags.Add(flag);
                }
                rdr.Close();

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

        }

        /// <summary>
        /// Populates a List of Action objects with Status and Location objects corresponding with the ID references from the tblActionStatusLocation
        /// </summary>
        /// <param name="ActionList">The list of actions to be populated with status and location objects</param>
        /// <param name="StatusList">The list of status to populate the action list with</param>
        public void GetActionStatusLocation(List<MelraViaAction> ActionList, List<Status> StatusList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("select * from tblActionStatusLocation");

                while (rdr.Read())
                {
                    int actID = Convert.ToInt32(rdr["iActionID"]);
                    int stsID = Convert.ToInt32(rdr["iStatusID"]);
                    int locID = Convert.ToInt32(rdr["iLocationID"]);

                    var action = ActionList.Find(x => x.ID == actID);

                    // Rows of actions outside the list are passed over.
                    if (action == null)
                    {
                        continue;
                    }

                    action.TargetStatus = StatusList.Find(x => x.ID == stsID);
                    action.TargetLocation = Location.CreateInstance(locID);
                }
                rdr.Close();

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Get the configuration information for the device from the device database
        /// </summary>
        /// <returns>boolean with a true (success) or false (failure)</returns>
        public bool GetDeviceConfiguration(DeviceConfiguration cfg)
        {
            bool result = true;
            using (SqliteDataReader  rdr = GetSQLReader("SELECT * from tblConfig"))
            {
                if (rdr.Read())
                {
                    cfg.DeviceID = Convert.ToInt32(rdr["iDeviceID"]);  
                    cfg.Name = Convert.ToString(rdr["nName"]);
                    cfg.ServerURI = Convert.ToString(rdr["nServerUri"]);
                    // DefaultElectionID keeps its previous value when the column is NULL. This
                    // column and the two version columns exist even in older files because
                    // CheckDatabase adds them on the first connect.
                    if (!rdr.IsDBNull(rdr.GetOrdinal("DefaultElectionID")))
                    {
                        cfg.DefaultElectionID = Convert.ToInt32(rdr["DefaultElectionID"]);
                    }
                    cfg.DataVersion = Convert.ToString(rdr["DataVersion"]);
                    cfg.SchemaVersion = Convert.ToString(rdr["SchemaVersion"]);
                    _deviceConfiguration = cfg;
                }
            }
            return result;
        }

        /// <summary>
        /// Get the list of possible elections for the device from the device database
        /// </summary>
        /// <param name="ElectionList">Populates a list by reference on output</param>
        public void GetElections(List<Election> ElectionList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblElections");

                while (rdr.Read())
                {
                    var election = Election.CreateInstance(Convert.ToInt32(rdr["iElectionID"]));

                    election.Name = Convert.ToString(rdr["nName"]);
                    ElectionList.Add(election);
                }
                rdr.Close();

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Get the current election set in the TXT file on external storage of the device
        /// </summary>
        /// <returns>An Integer for the currently selected Election ID</returns>
        public int GetCurrentElection()
        {
            int result = 0;
            List<MelraVia.MT.Entity.Election> eList = new List<MelraVia.MT.Entity.Election>();

            try
            {
                // The election list is loaded first so the saved name can be matched against it.
                // GetElections logs its own errors and leaves the list empty, which also leads to
                // 0.
                GetElections(eList);
                string path = null;

                try
                {

                    path = Android.OS.Environment.ExternalStorageDirectory.AbsolutePath + "/data/DefaultElection.txt";
                    if (File.Exists(path))
                    {
                        using (var sr = new StreamReader(path))
                        {
                            string savedelection = sr.ReadToEnd();

                            // Find returns the first election with the name, so with duplicate
                            // names the one read first from tblElections wins.
                            MelraVia.MT.Entity.Election curElection = eList.Find(
                                delegate (MelraVia.MT.Entity.Election el) { return el.Name == savedelection; });

                            if (curElection != null)
                            {
                                result = curElection.ID;
                            }
                        }
                            
                    } else
						Log("Could not find: " + path);
                }
                catch (Exception e)
                {
                    Log(e.ToString());
                }
            }
            catch (Exception e)
            {
                Log(e.ToString());
            }

            return result;
        }

        /// <summary>
        /// gets the location groups for the current election
        /// </summary>
        /// <param name="LocationList">list of locations in the group</param>
        /// <param name="LocationGroupFilter">set to limit the display of the Group</param>
        /// <param name="FilterByName">set to limit the data to locations named like this param</param>
        /// <param name="MaxRows">set the number of locations to get, the first X.  0 means fetch everything</param>
        void GetGroupLocationsForCurrentElection(
            List<Location> LocationList, LocationGroup LocationGroupFilter, string FilterByName, int MaxRows)
        {
            string sql = null;
            object[] sqlParams = new object[0];
            int count = 0;

            SqliteDataReader rdr = null;

            try
            {
                VerifyConnection();

                if (LocationGroupFilter != null)
                {
                    int curElection = GetCurrentElection();

                    // distinct on the location ID collapses a location that appears for several
                    // elections into one row.
                    sql = "select distinct(tblElectionLocation.iLocationID),nName,nDetails,iLocationTypeID,tblLocations.iLocationGroupID,nTag from tblLocations ";
                    sql = sql + "join tblElectionLocation on tblElectionLocation.iLocationID = tblLocations.iLocationID ";
                    sql = sql + "where iLocationGroupID = " + LocationGroupFilter.ID;

                    if (FilterByName != string.Empty)
                    {
                        // Every occurrence of the marker is removed and the rest is bound to
                        // iElectionID; for example "CurrentElection=12" binds 12.
                        if (FilterByName.Contains("CurrentElection="))
                        {
                            FilterByName = FilterByName.Replace("CurrentElection=", "");
                            sql = sql + " AND iElectionID = ?";
                            sqlParams = new object[] { FilterByName };
                        } else
                        {
                            // Apostrophes are stripped and a trailing % makes it a prefix match:
                            // "St. Mary's" becomes "St. Marys%". SQLite's LIKE ignores case for
                            // ASCII letters.
                            FilterByName = FilterByName.Replace("'", "");
                            sql = sql + " AND nName LIKE ?";
                            sqlParams = new object[] { FilterByName + "%" };
                        }
                    }
                    sql = sql + " ORDER BY nName";

                    rdr = GetSQLReader(sql, sqlParams);
                }
                else
                {
                    return;
                }

                count = 0;
                while (rdr.Read())
                {
                    // A NULL location ID gives a Location stub with ID 0 instead of throwing.
                    int iLocationID = 0;
                    if (!rdr.IsDBNull(rdr.GetOrdinal("iLocationID")))
                    {
                        iLocationID = rdr.GetInt32(rdr.GetOrdinal("iLocationID"));
                    }
                    Location l = Location.CreateInstance(iLocationID);

                    l.Name = StringValue(rdr, "nName");
                    l.Details = StringValue(rdr, "nDetails");
                    l.LocationType = (LocationTypes)IntValue(rdr, "iLocationTypeID");
                    l.Group = LocationGroup.CreateInstance(IntValue(rdr, "iLocationGroupID"));
                    l.STAG = StringValue(rdr, "nTag");


                    LocationList.Add(l);

                    // The counter only advances when a limit is set. With MaxRows 3 the loop
                    // breaks right after the third location is added, and with 0 every row is
                    // added.
                    if (MaxRows > 0)
                    {
                        count++;
                        if (count == MaxRows)
                        {
                            break;
                        }
                    }
                }
                return;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return;
            }
            finally
            {
                // This runs on every exit, including the early return for a null group, where rdr
                // is still null.
                if (rdr != null) rdr.Dispose();
            }
        }

        /// <summary>
        /// Look for potential ElectionID for an Item
        /// Basically, if the item is only in one election, and have a current location
        /// but not filtered by location, then THAT'S the right election
        /// </summary>
        /// <param name="ItemID"></param>
        public void GetItemAssignedToElection(int ItemID, ref int ElectionID, ref int LocationID)
        {
            try
            {
                using (SqliteDataReader rdr = GetSQLReader("select ielectionid, ilocationid from tblAssignedLocation_Election where iitemid = " + ItemID + " and ilocationid > 0 order by ijoinid desc"))
                {
                    if (rdr.Read())
                    {
                        ElectionID = IntValue(rdr, "ielectionid");
                        LocationID = IntValue(rdr, "iLocationID");
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Get all attribute values by item and attribute
        /// </summary>
        public void GetItemAttributeValuesByItem(Item item, List<ItemAttribute> AttributeList)
        {
            int electionId = 0;
            int LocationID = 0;

            GetItemAssignedToElection(item.ID, ref electionId, ref LocationID);

            if (electionId > 0)
            {
                if (item.Attributes == null)
                {
                    item.Attributes = new List<ItemAttribute>();
                }

                // UsedIn has ID 0, so UpdateItem's attribute loop, which only writes IDs greater
                // than 0, never stores it. IsLocal marks it as not coming from tblItemAttributes.
                // For an item assigned in election 7 its Value is "7".
                ItemAttribute usedIn = ItemAttribute.CreateInstance(0);
                item.Attributes.Add(usedIn);
                usedIn.Name = "UsedIn";
                usedIn.Title = "Used in";
                usedIn.IsLocal = true;
                usedIn.Value = electionId.ToString();
            }

            try
            {
                using (SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblItemAttributes WHERE iItemID=" + item.ID))
                {
                    while (rdr.Read())
                    {
                        if (item.Attributes == null)
                        {
                            item.Attributes = new List<ItemAttribute>();
                        }

                        int atrID = IntValue(rdr, "iAttributeID");
                        string atrValue = StringValue(rdr, "nValue");

                        // AttributeList must hold a definition for every attribute ID found on the
                        // item, normally loaded by GetItemAttributes. A missing definition leaves
                        // atrBase null, so the first member access throws and the catch below
                        // stops reading the remaining rows.
                        ItemAttribute atrBase = AttributeList.Find(x => x.ID == atrID);

                        // Duplicate rows for one attribute keep the first value read, and a second
                        // call on the same item adds no repeat stored attributes.
                        if (!item.Attributes.Exists(x => x.ID == atrID))
                        {
                            ItemAttribute atr = ItemAttribute.CreateInstance(atrID);

                            atr.Name = atrBase.Name;
                            atr.Title = atrBase.Title;
                            atr.Instruction = atrBase.Instruction;
                            atr.Description = atrBase.Description;
                            atr.InputMask = atrBase.InputMask;
                            atr.RegularExpression = atrBase.RegularExpression;

                            atr.Value = atrValue;
                            atr.RequiredOnScan = atrBase.RequiredOnScan;
                            atr.IsLocal = false;

                            item.Attributes.Add(atr);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Populates a supplied list of item attributes
        /// </summary>
        /// <param name="AttributeList">The list of attributes to populate</param>
        public void GetItemAttributes(List<MelraVia.MT.Entity.ItemAttribute> AttributeList)
        {
            SqliteDataReader rdr = null;
            try
            {
                rdr = GetSQLReader("SELECT * FROM tblAttributes ");

                while (rdr.Read())
                {
                    MelraVia.MT.Entity.ItemAttribute instance = MelraVia.MT.Entity.ItemAttribute.CreateInstance(Convert.ToInt32(rdr["iAttributeID"]));

                    instance.Name = StringValue(rdr, "nName");

                    instance.Description = StringValue(rdr, "nDescription");
                    instance.Instruction = StringValue(rdr, "nInstruction");
                    instance.Title = StringValue(rdr, "nTitle");

                    // Only a value the reader returns as a Boolean becomes true; NULL or any other
                    // type leaves RequiredOnScan false.
                    instance.RequiredOnScan = BoolValue(rdr, "bRequiredOnScan");

                    instance.InputMask = StringValue(rdr, "nMask");
                    instance.RegularExpression = StringValue(rdr, "nRegEx");

                    AttributeList.Add(instance);
                }
                return;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return;
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
        }

        /// <summary>
        /// Retrieves a collection of all items which are direct children of a given item
        /// </summary>
        /// <param name="ParentItem">The Parent item to base children on</param>
        /// <param name="ItemList">The collection to populate</param>
        public void GetItemChildren(Item ParentItem, List<Item> ItemList)
        {
            int ItemID = 0;
            int CurrentItemID = ParentItem.ID;
            int CurrentLocationID = ParentItem.CurrentLocation.ID;

            string sql = "select iItemID from tblItems where iParentItemID = ? ";

            int currentIndex = 0;
            bool done = false;

            try
            {
                VerifyConnection();
                // One prepared command is reused for every level; only the parent ID parameter is
                // rebound on each pass.
                using (SqliteCommand cmd = m_DeviceDBConnection.CreateCommand())
                {
                    cmd.CommandText = sql;
                    cmd.Parameters.Add(new SqliteParameter("@p1", CurrentItemID));
                    cmd.Prepare();
                    currentIndex = 0;
                    done = false;

                    while (!done)
                    {
                        cmd.Parameters[0].Value = CurrentItemID;

                        using (SqliteDataReader rdr = cmd.ExecuteReader())
                        {
                            while (rdr.Read())
                            {
                                ItemID = Convert.ToInt32(rdr["iItemID"]);

                                // Each ID enters the list at most once and each listed item is
                                // queried once, so the walk ends even if parent links form a loop.
                                if (!ItemList.Exists(x => x.ID == ItemID))
                                {
                                    // An ID that LookupItem cannot load is not added, so its own
                                    // children are never searched.
                                    Item child = LookupItem(ItemID, ParentItem.ElectionID);

                                    if (child != null)
                                    {
                                        ItemList.Add(child);
                                    }
                                }
                            }

                            // The list entry at currentIndex becomes the next parent. The loop
                            // stops once every entry has been queried, including entries the
                            // caller put in the list beforehand.
                            if (currentIndex < ItemList.Count)
                            {
                                CurrentItemID = ItemList[currentIndex].ID;
                                currentIndex++;
                            }
                            else
                            {
                                done = true;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }


        }

        /// <summary>
        /// Retrieves a Item collection of all items which are direct children of a given item and are not at the same location
        /// </summary>
        /// <param name="ParentItem">The Parent item to base children on</param>
        /// <param name="ItemList">The collection to populate</param>
        public void GetItemChildrenHavingDifferentLocation(Item ParentItem, List<Item> ItemList)
        {

            int ItemID = 0;
            int CurrentItemID = ParentItem.ID;
            int CurrentLocationID = ParentItem.CurrentLocation.ID;

            string where = "iParentItemID = ? AND iPysicalLocationID <> ?";
            SqliteCommand cmd = null;
            SqliteDataReader rdr = null;
            int currentIndex = 0;
            bool done = false;

            try
            {
                VerifyConnection();
                cmd = m_DeviceDBConnection.CreateCommand();
                cmd.CommandText = "select iItemID from tblItems where " + where;
                cmd.Parameters.Add(new SqliteParameter("@p1", CurrentItemID));
                cmd.Parameters.Add(new SqliteParameter("@p2", CurrentLocationID));
                cmd.Prepare();
                cmd.ExecuteNonQuery();

                currentIndex = 0;
                done = false;

                while (!done)
                {
                    cmd.Parameters[0].Value = CurrentItemID;
                    cmd.Parameters[1].Value = CurrentLocationID;

                    rdr = cmd.ExecuteReader();

                    while (rdr.Read())
                    {
                        ItemID = Convert.ToInt32(rdr["iItemID"]);

                        if (!ItemList.Exists(x => x.ID == ItemID))
                        {
                            Item child = LookupItem(ItemID, ParentItem.ElectionID);

                            if (child != null)
                            {
                                ItemList.Add(child);
                            }
                        }
                    }

                    rdr.Dispose();
                    rdr = null;

                    // Items loaded by LookupItem always have a Parent object (ID 0 when there is
                    // none), so the next parent is normally the list entry itself. A
                    // caller-supplied entry with a null Parent is queried as parent ID 0 instead.
                    CurrentItemID = 0;
                    if (currentIndex < ItemList.Count)
                    {
                        if (ItemList[currentIndex].Parent != null)
                        {
                            CurrentItemID = ItemList[currentIndex].ID;
                        }
                    }
                    else
                    {
                        done = true;
                    }
                    // The index advances after the check; the pass where it reaches ItemList.Count
                    // sets done and the loop ends.
                    currentIndex++;
                }
                return;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return;
            }
            finally
            {
                // The command is disposed here on every exit; each reader is disposed inside the
                // loop after its pass.
                if (cmd != null)
                {
                    cmd.Dispose();
                    cmd = null;
                }
            }

        }

        /// <summary>
        /// Populates a supplied list if item groups
        /// </summary>
        /// <param name="ItemGroupList"></param>
        public void GetItemGroups(List<MelraVia.MT.Entity.ItemGroup> ItemGroupList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblItemGroups ");

                while (rdr.Read())
                {
                    MelraVia.MT.Entity.ItemGroup instance = MelraVia.MT.Entity.ItemGroup.CreateInstance(Convert.ToInt32(rdr["iItemGroupID"]));
                    instance.Name = Convert.ToString(rdr["nName"]);

                    ItemGroupList.Add(instance);
                }
                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Gets the item type count assigned to a location at a specific location/precinct and specific election and item type
        /// </summary>
        /// <param name="ElectionID"></param>
        /// <param name="ItemTypeId"></param>
        /// <param name="ScanLocationID"></param>
        /// <param name="AssignLocationID"></param>
        /// <param name="AssignedCount"></param>
        /// <param name="AtLocationCount"></param>
        public void GetItemTypeCountAssignedToLocation(int ElectionID, int ItemTypeId, int ScanLocationID, int AssignLocationID, ref int AssignedCount, ref int AtLocationCount)
        {
            try
            {
                string sql = "select * from tblItems i join tblAssignedLocation_Election ia on i.iItemID = ia.iItemID ";
                sql = sql + "where i.iItemTypeID = " + ItemTypeId + " and ia.iLocationID = " + AssignLocationID + " and ia.iElectionID = " + ElectionID;

                SqliteDataReader rdr = GetSQLReader(sql);

                while (rdr.Read())
                {
                    AssignedCount = AssignedCount + 1;

                    // An item with a NULL physical location counts as assigned but never as at the
                    // location.
                    if (!rdr.IsDBNull(rdr.GetOrdinal("iPysicalLocationID")) && Convert.ToInt32(rdr["iPysicalLocationID"]) == ScanLocationID)
                    {
                        AtLocationCount = AtLocationCount + 1;
                    }
                }
                rdr.Close();

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Populates a supplied list of item types
        /// </summary>
        /// <param name="ItemTypeList"></param>
        public void GetItemTypes(List<ItemType> ItemTypeList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblItemTypes");

                while (rdr.Read())
                {
                    var instance = ItemType.CreateInstance(Convert.ToInt32(rdr["iItemTypeID"]));

                    instance.Name = Convert.ToString(rdr["nName"]);
                    instance.Category = (ItemCategories)Convert.ToInt32(rdr["iCategory"]);

                    ItemTypeList.Add(instance);
                }
                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Populates a collection of all Location Group objects, with the UNKNOWN and &lt;NONE&gt; groups placed last
        /// </summary>
        /// <param name="LocationGroupList"></param>
        public void GetLocationGroups(List<MelraVia.MT.Entity.LocationGroup> LocationGroupList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblLocationGroups ORDER BY nName");

                while (rdr.Read())
                {
                    var instance = MelraVia.MT.Entity.LocationGroup.CreateInstance(Convert.ToInt32(rdr["iLocationGroupID"]));
                    instance.Name = Convert.ToString(rdr["nName"]);

                    LocationGroupList.Add(instance);
                }
                rdr.Close();
                rdr.Dispose();

                //reorder so that the <none> or UNKNOWN groups is at the end
                MelraVia.MT.Entity.LocationGroup lg = null;

                //place unknown last
                lg = LocationGroupList.FirstOrDefault<MelraVia.MT.Entity.LocationGroup>(x => x.Name.ToUpper() == "UNKNOWN");
                if (lg != null)
                {
                    LocationGroupList.Remove(lg);
                    LocationGroupList.Add(lg);
                }

                //place none last
                lg = LocationGroupList.FirstOrDefault<MelraVia.MT.Entity.LocationGroup>(x => x.Name.ToUpper() == "<NONE>");
                if (lg != null)
                {
                    LocationGroupList.Remove(lg);
                    LocationGroupList.Add(lg);
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// gets locations
        /// </summary>
        /// <param name="LocationList">list of locations in the group</param>
        /// <param name="LocationGroupFilter">set to limit the display of the Group</param>
        /// <param name="FilterByName">set to limit the data to locations named like this param</param>
        /// <param name="MaxRows">set the number of locations to get, the first X.  0 means fetch everything</param>
        public void GetLocations(List<Location> LocationList, LocationGroup LocationGroupFilter, string FilterByName, int MaxRows)
        {
            string sql = null;
            object[] sqlParams = new object[0];
            int count = 0;

            SqliteDataReader rdr = null;

            try
            {
                VerifyConnection();

                if (LocationGroupFilter != null)
                {

                    // That method logs its own errors, so a failure there shows up here as an
                    // empty list and triggers the fallback query.
                    GetGroupLocationsForCurrentElection(LocationList, LocationGroupFilter, FilterByName, MaxRows);


                    // The test is on the whole list, so a list the caller passed in already filled
                    // skips the fallback and returns at once.
                    if (LocationList.Count == 0)
                    {
                        sql = "SELECT * FROM tblLocations where iLocationGroupID = " + LocationGroupFilter.ID.ToString();

                        // The fallback ignores a CurrentElection= filter: with
                        // "CurrentElection=12" it returns every location in the group, not only
                        // those of election 12.
                        if (FilterByName != string.Empty && !FilterByName.Contains("CurrentElection="))
                        {
                            FilterByName = FilterByName.Replace("'", "");
                            sql = sql + " AND nName LIKE ?";
                            sqlParams = new object[] { FilterByName + "%" };
                        }

                        sql = sql + " ORDER BY nName";

                        rdr = GetSQLReader(sql, sqlParams);
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    // With no group the name filter is not applied, but MaxRows still limits the
                    // rows read.
                    rdr = GetSQLReader("SELECT * FROM tblLocations");
                }

                count = 0;
                while (rdr.Read())
                {
                    Location l = Location.CreateInstance(IntValue(rdr, "iLocationID"));

                    l.Name = StringValue(rdr, "nName");
                    l.Details = StringValue(rdr, "nDetails");
                    l.LocationType = (LocationTypes)IntValue(rdr, "iLocationTypeID");
                    l.Group = LocationGroup.CreateInstance(IntValue(rdr, "iLocationGroupID"));
                    l.STAG = StringValue(rdr, "nTag");

                    LocationList.Add(l);

                    if (MaxRows > 0)
                    {
                        count++;
                        if (count == MaxRows)
                        {
                            break;
                        }
                    }
                }
                return;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return;
            }
            finally
            {
                if (rdr != null) rdr.Dispose();
            }
        }

        /// <summary>
        /// Gets the next transaction from the queue
        /// </summary>
        /// <returns>Queued transaction record</returns>
        public TxQueueRecord GetNextTransactionFromQueue()
        {
            TxQueueRecord result = null;
            int nextQueueID = -1;

            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT MIN(iTxID) FROM tblTxQueue");

                if (rdr.Read())
                {
                    nextQueueID = Convert.ToInt32(rdr[0]);
                }
                rdr.Close();

                rdr.Dispose();

                if (nextQueueID != -1)
                {
                    rdr = GetSQLReader("SELECT * FROM tblTxQueue WHERE iTxID = " + nextQueueID.ToString());

                    if (rdr.Read())
                    {
                        result = new TxQueueRecord();

                        result.ID = nextQueueID;
                        result.UID = Convert.ToInt32(rdr["iUserID"]);
                        result.Action = Convert.ToInt32(rdr["iActionID"]);
                        result.CreatedOn = Convert.ToDateTime(rdr["dtCreatedOn"]);
                        result.Data = Convert.ToString(rdr["nData"]);
                    }
                    rdr.Close();

                    rdr.Dispose();
                }
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Gets a list of all the statuses from the device database
        /// </summary>
        /// <param name="StatusList">List of status object.</param>
        public void GetStatuses(List<Status> StatusList)
        {
            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT * FROM tblStatus");

                while (rdr.Read())
                {
                    var instance = Status.CreateInstance(Convert.ToInt32(rdr["iStatusID"]));
                    instance.Name = Convert.ToString(rdr["nName"]);
                    StatusList.Add(instance);
                }
                rdr.Close();
                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }


        /// <summary>
        /// Returns the number of transactions in the queue
        /// </summary>
        /// <returns>An integer with the number of transactions in the queue</returns>
        public int GetTransactionCountFromQueue()
        {
            int result = 0;

            try
            {
                SqliteDataReader rdr = GetSQLReader("SELECT COUNT(*) FROM tblTxQueue");

                if (rdr.Read())
                {
                    result = Convert.ToInt32(rdr[0]);
                }

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            return result;
        }


        /// <summary>
        /// Gets user information for a user based upon login creds
        /// </summary>
        /// <param name="UserInstance">The user object with existing login and password credentials</param>
        public void GetUser(ref User UserInstance)
        {
            bool userLoaded = false;

            try
            {
                SqliteDataReader rdr =
                    GetSQLReader("SELECT iUserID,nName,nPassword,iLocationID,nLoginID,iRoleID FROM tblUsers where upper(nLoginID)=? AND upper(nPassword)=?",
                        new object[] { UserInstance.LoginID.ToUpper(), UserInstance.Password.ToUpper() });

                while (rdr.Read())
                {
                    userLoaded = true;
                    UserInstance.ID = Convert.ToInt32(rdr["iUserID"]);
                    UserInstance.Name = Convert.ToString(rdr["nName"]);
                    UserInstance.Location = Location.CreateInstance(Convert.ToInt32(rdr["iLocationID"]));
                    UserInstance.Precinct = Location.CreateInstance(Convert.ToInt32(rdr["iLocationID"]));
                    UserInstance.Role = UserRole.CreateInstance(Convert.ToInt32(rdr["iRoleID"]));
                    // Actions starts as a new empty list; GetUserActions relies on it existing and
                    // appends to it.
                    UserInstance.Role.Actions = new List<MelraViaAction>();
                    UserInstance.Barcode = "";
                    break;
                }
                rdr.Close();

                rdr.Dispose();
                return;
            }
            catch (Exception e)
            {
                Log(e.Message);
                return;
            }
            finally
            {
                if (!userLoaded)
                {
                    // The finally block runs after both returns, so the reset to null also covers
                    // the error path.
                    UserInstance = null;
                }
            }
        }

        /// <summary>
        /// Obtains all actions available for a specific user based upon role id
        /// </summary>
        /// <param name="UserInstance">The user object to be populated with actions</param>
        public void GetUserActions(User UserInstance)
        {
            try
            {
                string sql = "select * from tblRoleActions, tblActions " +
                                "where(tblRoleActions.iRoleID = " + UserInstance.Role.ID.ToString() + ") and tblRoleActions.iActionID = tblActions.iActionID " +
                                "order by tblRoleActions.iSortOrder";

                SqliteDataReader rdr = GetSQLReader(sql);

                while (rdr.Read())
                {
                    var instance = MelraViaAction.CreateInstance(Convert.ToInt32(rdr["iActionID"]));

                    instance.Name = Convert.ToString(rdr["nName"]);
                    instance.TargetStatus = Status.CreateInstance(Convert.ToInt32(rdr["iTargetStatusID"]));
                    instance.TargetLocation = Location.CreateInstance(Convert.ToInt32(rdr["iTargetLocationID"]));
                    instance.nInstructions = Convert.ToString(rdr["nInstructions"]);
                    instance.nExplanation = Convert.ToString(rdr["nExplanation"]);
                    instance.Flags = new List<ActionFlag>();

                    GetActionFlags(instance);
                    UserInstance.Role.Actions.Add(instance);
                }
                rdr.Close();

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Gets a collection of user events from the device database
        /// </summary>
        /// <param name="UserInstance">The  user for which the events are desired</param>
        public void GetUserEvents(User UserInstance)
        {
            try
            {
                SqliteDataReader rdr =
                    GetSQLReader("select * from tblEvents , tblRoleEvents where (tblEvents.iEventID = tblRoleEvents.iEventID And tblRoleEvents.iRoleID = " +
                            UserInstance.Role.ID.ToString() + ")");

                while (rdr.Read())
                {
                    var instance = Event.CreateInstance(Convert.ToInt32(rdr["iEventID"]));

                    instance.Name = Convert.ToString(rdr["nName"]);
                    instance.EventAction = (EventActions)Convert.ToInt32(rdr["iEventAction"]);
                    if (!rdr.IsDBNull(rdr.GetOrdinal("iActionID")))
                    {
                        instance.DefaultActionID = Convert.ToInt32(rdr["iActionID"]);
                    }
                    UserInstance.Role.Events.Add(instance);
                }
                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }
        }

        /// <summary>
        /// Save a download transaction, this can be done in parallel or serial, the application maintains order by using the transactions which have
        /// order defined.  This is maintained by the server.
        /// </summary>
        /// <param name="txWrapper">The transaction details to be processed</param>
        /// <param name="txInstance">The object which was serialized in the document description contained in the download object</param>
        /// <returns></returns>
        public bool HandleDownloadTransaction(DownloadDetailTransaction txWrapper, object txInstance)
        {
            bool result = false;

            if (txInstance is UserTransaction)
            {
                result = HandleUserTransaction((UserTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is AssetTransaction)
            {
                // Asset transactions ignore Cmd; they are always converted to an Item and written
                // through UpdateItem.
                result = UpdateItem(AssetTransactionToItemInstance((AssetTransaction)txInstance));
            }

            else if (txInstance is LocationGroupTransaction)
            {
                result = HandleLocationGroupTransaction((LocationGroupTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is LocationTransaction)
            {
                result = HandleLocationTransaction((LocationTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is ActionTransaction)
            {
                result = HandleActionTransaction((ActionTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is ItemAttributeTransaction)
            {
                result = HandleItemAttributeTransaction((ItemAttributeTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is ElectionTransaction)
            {
                result = HandleElectionTransaction((ElectionTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is ElectionLocationTransaction)
            {
                result = HandleElectionLocationTransaction((ElectionLocationTransaction)txInstance, txWrapper.Cmd);
            }

            else if (txInstance is ElectionLocationGroupTransaction)
            {
                result = HandleElectionLocationGroupTransaction((ElectionLocationGroupTransaction)txInstance, txWrapper.Cmd);
            }

            return result;
        }

        /// <summary>
        /// Finds and populates an item instance from the device database
        /// </summary>
        /// <param name="LookupKey">Dimension of search, either ID or STag</param>
        /// <returns>Item instance with the selected item</returns>
        public Item LookupItem(object LookupKey, int ElectionID)
        {
            Item result = null;
            int ID = 0;
            string Tag = string.Empty;

            try
            {
                SqliteDataReader rdr;

                // Only a boxed int takes the ID path. Anything else is cast to string, so a key of
                // another type, such as a long, throws InvalidCastException; the catch logs it and
                // null is returned.
                if (LookupKey is int)
                {
                    ID = (int)LookupKey;
                    rdr = GetSQLReader("SELECT * FROM tblItems WHERE iItemID=" + ID.ToString());
                }
                else
                {
                    Tag = (string)LookupKey;
                    rdr = GetSQLReader("SELECT * FROM tblItems WHERE nTag=?", new object[] { Tag });
                }

                // If several rows share a tag, each overwrites result, so the last row read is
                // returned.
                while (rdr.Read())
                {
                    result = new Item();
                    result.ID = Convert.ToInt32(rdr["iItemID"]);
                    result.STAG = Convert.ToString(rdr["nTag"]);
                    result.Name = Convert.ToString(rdr["nName"]);
                    result.Type = ItemType.CreateInstance(Convert.ToInt32(rdr["iItemTypeID"]));
                    result.Group = ItemGroup.CreateInstance(Convert.ToInt32(rdr["iItemGroupID"]));
                    result.Level = Convert.ToInt32(rdr["iLevel"]);
                    result.ElectionID = ElectionID;
                    // With a default of 0, an item with no assignment in this election gets a
                    // Location stub with ID 0.
                    result.AssignedToLocation = Location.CreateInstance(GetAssignmentID(result.ID, ElectionID, 0));
                    result.CurrentLocation = Location.CreateInstance(Convert.ToInt32(rdr["iPysicalLocationID"]));
                    result.CurrentStatus = Status.CreateInstance(Convert.ToInt32(rdr["iStatusID"]));

                    if (!rdr.IsDBNull(rdr.GetOrdinal("iParentItemID")))
                    {
                        result.Parent = Item.CreateInstance(Convert.ToInt32(rdr["iParentItemID"]));
                    }
                    else
                    {
                        // Because Parent is never null here, UpdateItem writes this 0 back into
                        // iParentItemID instead of taking its null-parent branch.
                        result.Parent = Item.CreateInstance(0);
                    }

                    result.Seal1 = Convert.ToString(rdr["nSeal1"]);
                    result.Seal2 = Convert.ToString(rdr["nSeal2"]);
                    result.Seal3 = Convert.ToString(rdr["nSeal3"]);
                    result.Seal4 = Convert.ToString(rdr["nSeal4"]);

                    //If Bad Date, me dinky little hack
                    try
                    {
                        // A NULL column leaves LastScan at the default DateTime, which UpdateItem
                        // writes back as NULL because its year is 1; only a value that fails to
                        // convert becomes today.
                        if (rdr["dLastScan"] != DBNull.Value)
                        { 
                            result.LastScan = Convert.ToDateTime(rdr["dLastScan"]);
                        }
                     }
                        catch
                        {
                        result.LastScan = DateTime.Today;
                    }

                    // Same rule as LastScan: NULL keeps the default date, and an unreadable value
                    // becomes today.
                    try
                    {
                        if (rdr["dVerifyDate"] != DBNull.Value)
                        {
                            result.VerifyDate = Convert.ToDateTime(rdr["dVerifyDate"]);
                        }
                    }
                    catch
                    {
                        result.VerifyDate = DateTime.Today;
                    }


                    result.HomeLocationID = Convert.ToInt32(rdr["iHomeLocationID"]);

                }

                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Finds and populates an location instance from the device database
        /// </summary>
        /// <param name="LookupKey">Dimension of search, either ID or STAG</param>
        /// <returns>Location instance with the selected item</returns>
        public Location LookupLocation(object LookupKey)
        {
            Location result = null;
            int ID = 0;
            string Tag = null;

            try
            {
                VerifyConnection();

                SqliteDataReader rdr;

                if (LookupKey is int)
                {
                    ID = (int)LookupKey;
                    rdr = GetSQLReader("SELECT * FROM tblLocations WHERE iLocationID=" + ID.ToString());

                }
                else
                {
                    Tag = (string)LookupKey;
                    rdr = GetSQLReader("SELECT * FROM tblLocations WHERE nTag=?", new object[] { Tag });
                }

                while (rdr.Read())
                {
                    int locationGroupID = Convert.ToInt32(rdr["iLocationGroupID"]);

                    result = Location.CreateInstance(Convert.ToInt32(rdr["iLocationID"]));

                    result.Name = Convert.ToString(rdr["nName"]);
                    result.Details = Convert.ToString(rdr["nDetails"]);
                    result.LocationType = (LocationTypes)Convert.ToInt32(rdr["iLocationTypeID"]);
                    result.Group = LocationGroup.CreateInstance(locationGroupID);
                    result.STAG = Convert.ToString(rdr["nTag"]);

                }
                rdr.Dispose();
            }
            catch (Exception e)
            {
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Only stored here; an open connection keeps its old string until ConnectToDatabase runs
        /// again. It must be set before the first query, since VerifyConnection connects with
        /// whatever value is here.
        /// </summary>
        public void SetConnectionString(string ConnectionString)
        {
            m_ConnectionString = ConnectionString;
        }

        /// <summary>
        /// Sets the newly registered Device ID
        /// </summary>
        /// <param name="LocalDeviceID"></param>
        /// <returns></returns>
        public bool SetLocalDeviceID(int LocalDeviceID)
        {
            bool result = true;

            try
            {
                VerifyConnection();

                SqliteCommand cmd = m_DeviceDBConnection.CreateCommand();
                cmd.CommandText = "UPDATE tblConfig SET iDeviceID=" + LocalDeviceID.ToString();
                cmd.ExecuteNonQuery();
                cmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }

            return result;
        }

        /// <summary>
        /// Sets a reference to the logger delegate
        /// </summary>
        /// <param name="loggingHandle"></param>
        public void SetLogger(LogMessageHandler loggingHandle)
        {
            m_logger = loggingHandle;
        }

        /// <summary>
        /// Updates the Item instance in the device database
        /// </summary>
        /// <param name="ItemInstance">The item whose data is to be updated against the device data</param>
        /// <returns></returns>
        public bool UpdateItem(Item ItemInstance)
        {
            bool result = true;
            SqliteTransaction dbTransaction = null;
            SqliteCommand cmd = null;
            SqliteCommand cmd2 = null;

            try
            {
                VerifyConnection();
                dbTransaction = m_DeviceDBConnection.BeginTransaction();
                cmd = m_DeviceDBConnection.CreateCommand();
                cmd.Transaction = dbTransaction;

                cmd.CommandText = "UPDATE tblItems SET iPysicalLocationID=?, iStatusID=?, iParentItemID=?, nSeal1=?, nSeal2=?, nSeal3=?, nSeal4=?, dLastScan=?, dVerifyDate=? ";
                cmd.CommandText = cmd.CommandText + " WHERE iItemID=?";

                // A null CurrentLocation, CurrentStatus or Parent is bound as a typed parameter
                // with no value assigned.
                if (ItemInstance.CurrentLocation == null)
                {
                    cmd.Parameters.Add("@p1", DbType.AnsiString);
                }
                else
                    cmd.Parameters.Add(new SqliteParameter("@p1", ItemInstance.CurrentLocation.ID));

                if (ItemInstance.CurrentStatus == null)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p2", DbType.AnsiString));
                }
                else
                    cmd.Parameters.Add(new SqliteParameter("@p2", ItemInstance.CurrentStatus.ID));

                if (ItemInstance.Parent == null)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p3", DbType.AnsiString));
                }
                else
                {
                    cmd.Parameters.Add(new SqliteParameter("@p3", ItemInstance.Parent.ID));
                }

                cmd.Parameters.Add(new SqliteParameter("@p4", ItemInstance.Seal1));
                cmd.Parameters.Add(new SqliteParameter("@p5", ItemInstance.Seal2));
                cmd.Parameters.Add(new SqliteParameter("@p6", ItemInstance.Seal3));
                cmd.Parameters.Add(new SqliteParameter("@p7", ItemInstance.Seal4));
                // Year 1 or less means the DateTime was never set (the default date), and it is
                // stored as NULL; LookupItem leaves NULL dates at that default, so the round trip
                // keeps them NULL.
                if (ItemInstance.LastScan.Year <= 1)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p8", DBNull.Value));
                }
                else
                {
                    cmd.Parameters.Add(new SqliteParameter("@p8", ItemInstance.LastScan));
                }

                if (ItemInstance.VerifyDate.Year <= 1)
                {
                    cmd.Parameters.Add(new SqliteParameter("@p9", DBNull.Value));
                }
                else
                {
                    cmd.Parameters.Add(new SqliteParameter("@p9", ItemInstance.VerifyDate));
                }

                cmd.Parameters.Add(new SqliteParameter("@p10", ItemInstance.ID));

                cmd.ExecuteNonQuery();

                // Only existing tblItemAttributes rows are changed, because an UPDATE inserts
                // nothing. The command is prepared once and rebound for each attribute. Entries
                // with ID 0 or less, such as the local UsedIn entry, are skipped.
                if (ItemInstance.Attributes != null && ItemInstance.Attributes.Count > 0)
                {
                    cmd.Parameters.Clear();
                    cmd.CommandText = "UPDATE tblItemAttributes SET nValue=? WHERE iItemID=? AND iAttributeID=?";
                    cmd.Parameters.Add(new SqliteParameter("@p1", ""));
                    cmd.Parameters.Add(new SqliteParameter("@p2", DbType.AnsiString));
                    cmd.Parameters.Add(new SqliteParameter("@p3", DbType.AnsiString));
                    cmd.Prepare();

                    foreach (ItemAttribute atr in ItemInstance.Attributes)
                    {
                        if (atr.ID > 0)
                        {
                            cmd.Parameters["@p1"].Value = atr.Value;
                            cmd.Parameters["@p2"].Value = ItemInstance.ID;
                            cmd.Parameters["@p3"].Value = atr.ID;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }

                if (ItemInstance.AssignedToLocation != null)
                {
                    cmd2 = m_DeviceDBConnection.CreateCommand();
                    cmd2.Transaction = dbTransaction;

                    // A default of -1 separates having no assignment row from an assignment to
                    // location 0. With no row a new one is inserted; otherwise the row for this
                    // item and election is updated.
                    if (GetAssignmentID(ItemInstance.ID, ItemInstance.ElectionID, -1) == -1)
                    {
                        cmd2.CommandText = "INSERT INTO tblAssignedLocation_Election (iLocationID, iItemID, iElectionID) " +
                                    "VALUES(" + ItemInstance.AssignedToLocation.ID.ToString() + "," + ItemInstance.ID.ToString() + "," + ItemInstance.ElectionID.ToString() + ")";
                    }
                    else
                    {
                        cmd2.CommandText = "UPDATE tblAssignedLocation_Election SET iLocationID=? WHERE iItemID=? AND iElectionID=?";
                        cmd2.Parameters.Add(new SqliteParameter("@p1", ItemInstance.AssignedToLocation.ID));
                        cmd2.Parameters.Add(new SqliteParameter("@p2", ItemInstance.ID));
                        cmd2.Parameters.Add(new SqliteParameter("@p3", ItemInstance.ElectionID));
                    }
                    cmd2.ExecuteNonQuery();
                }

                // Commit happens only after every statement has succeeded; the rollback in the
                // catch undoes the item row and attribute updates if a later step fails.
                dbTransaction.Commit();
            }
            catch (Exception e)
            {
                result = false;

                if (dbTransaction != null)
                {
                    dbTransaction.Rollback();
                }

                Log(e.Message);
            }
            finally
            {
                // The transaction and both commands are released on both the success and the
                // failure path.
                if (dbTransaction != null)
                {
                    dbTransaction.Dispose();
                }

                if (cmd != null)
                {
                    cmd.Dispose();
                }

                if (cmd2 != null)
                {
                    cmd2.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Uses the logger delegate, if present
        /// </summary>
        /// <param name="MessageToLog"></param>
        void Log(string MessageToLog)
        {
            if (m_logger != null)
            {
                m_logger(GetMethodName(2), MessageToLog);
            }
        }

        /// <summary>
        /// Reads the stack trace of an exception it throws and catches itself, and splits the text
        /// at each ')'. If there are more than AtLevel pieces, it keeps piece AtLevel, cuts it at
        /// its first '(' and returns the last space-separated word before that. Otherwise the whole
        /// trace text is returned.
        /// </summary>
        public string GetMethodName(int AtLevel = 2)
        {
            string info = string.Empty;

            try
            {
                throw new ApplicationException();
            }
            catch (Exception e)
            {
                info = e.StackTrace;
                string[] pieces = info.Split(new char[] { ')' });

                if (pieces.Length > AtLevel)
                {
                    info = pieces[AtLevel];
                    if (info.Contains(("(")))
                    {
                        info = info.Substring(0, info.IndexOf("(", StringComparison.OrdinalIgnoreCase));
                        pieces = info.Split(' ');
                        if (pieces.Length > 0)
                        {
                            info = pieces[pieces.Length - 1];
                        }
                    }
                }
            }

            return info;
        }

        #region "Private methods"

        /// <summary>
        /// Gets data reader for SQL passed in
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        SqliteDataReader GetSQLReader(string sql)
        {
            SqliteDataReader reader = null;

            VerifyConnection();

            using (SqliteCommand cmd = m_DeviceDBConnection.CreateCommand())
            {
                cmd.CommandText = sql;
                reader = cmd.ExecuteReader(CommandBehavior.Default);
            }

            return reader;

        }

        /// <summary>
        /// Gets data reader for SQL passed in, binding the supplied values to its parameters
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="Params"></param>
        /// <returns></returns>
        SqliteDataReader GetSQLReader(string sql, object[] Params)
        {
            SqliteDataReader reader = null;
            SqliteCommand cmd = null;

            CreateCommand(ref cmd, sql);

            try
            {
                PrepareCommand(ref cmd, Params);
                reader = cmd.ExecuteReader(CommandBehavior.Default);
            }
            finally
            {
                cmd.Dispose();
            }

            return reader;
        }

        /// <summary>
        /// Checks to see if a column is missing
        /// </summary>
        /// <param name="rdr"></param>
        /// <param name="ColumnName"></param>
        /// <returns></returns>
        bool MissingColumn(SqliteDataReader rdr, string ColumnName)
        {
            bool result = true;

            try
            {
                var value = rdr[ColumnName];
                result = false;
            }
            catch
            {
                //We do nothing, the column is missing.
            }

            return result;
        }

        /// <summary>
        /// Verify that the database has the correct schema current at any time.
        /// </summary>
        void CheckDatabase()
        {
            bool missingElectionID = false;
            bool missingDataVer = false;
            bool missingSchemaVer = false;

            using (SqliteDataReader rdr = GetSQLReader("SELECT * from tblConfig"))
            {
                // With no tblConfig row no column is flagged as missing, so an empty table is not
                // altered.
                if (rdr.Read())
                {
                    missingElectionID = MissingColumn(rdr, "DefaultElectionID");
                    missingDataVer = MissingColumn(rdr, "DataVersion");
                    missingSchemaVer = MissingColumn(rdr, "SchemaVersion");
                }
            }

            if (missingElectionID)
            {
                using (SqliteCommand cmd = new SqliteCommand("ALTER TABLE tblConfig ADD DefaultElectionID INT NULL", m_DeviceDBConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            if (missingDataVer)
            {
                using (SqliteCommand cmd = new SqliteCommand("ALTER TABLE tblConfig ADD DataVersion NVARCHAR(10) NULL", m_DeviceDBConnection))
                {
                    cmd.ExecuteNonQuery();
                }

                //Update to assumed 1.0 structure
                using (SqliteCommand cmd = new SqliteCommand("UPDATE TBLCONFIG SET DataVersion = 1.0", m_DeviceDBConnection))
                {
                    cmd.ExecuteNonQuery();
                }
            }

            if (missingSchemaVer)
            {
                using (SqliteCommand cmd = new SqliteCommand("ALTER TABLE tblConfig ADD SchemaVersion NVARCHAR(10) NULL", m_DeviceDBConnection))
                {
                    cmd.ExecuteNonQuery();
                }

                //Update to assumed 1.0 structure
                using (SqliteCommand cmd = new SqliteCommand("UPDATE TBLCONFIG SET SchemaVersion = 1.0", m_DeviceDBConnection))
                {
                    cmd.ExecuteNonQuery();
                }

            }
        }

        /// <summary>
        /// Verifies the Device DB connection and reconnects if not OK.
        /// </summary>
        void VerifyConnection()
        {
            if (m_DeviceDBConnection == null)
            {
                ConnectToDatabase();
            }
            else
            {
                if (m_DeviceDBConnection.State == ConnectionState.Closed ||
                    m_DeviceDBConnection.State == ConnectionState.Broken)
                {
                    m_DeviceDBConnection = null;
                    ConnectToDatabase();
                }
                else if (m_DeviceDBConnection.State != ConnectionState.Open)
                {
                    //Give it time to open, perhaps its in the open process?
                    Thread.Sleep(250);
                }
            }
        }

        /// <summary>
        /// Retrieve the transaction ID which should be assigned to the next transaction inserted into the device database
        /// </summary>
        /// <returns></returns>
        int GetNextID()
        {
            int result = 1;

			try
			{
                SqliteCommand cmd = new SqliteCommand("SELECT MAX(iTxID) FROM tblTxQueue", m_DeviceDBConnection);
                SqliteDataReader rdr = cmd.ExecuteReader();

				if (rdr.Read() && !rdr.IsDBNull(0))
				{
					result = Convert.ToInt32(rdr[0]);
					result++;
				}

                if (cmd != null) cmd.Dispose();
                if (rdr != null) rdr.Dispose();
            }
			catch (Exception e)
			{
				Log(e.Message);
			}

            return result;
        }

		/// <summary>
		/// Get the location the item is assigned to in the given election, or the default when there is none
		/// </summary>
		/// <param name="ItemID"></param>
		/// <param name="ElectionID"></param>
		/// <param name="DefaultID"></param>
		/// <returns></returns>
		int GetAssignmentID(int ItemID, int ElectionID, int DefaultID = 0)
		{
			int result = DefaultID;

			try
			{
                string sql = "SELECT * FROM tblAssignedLocation_Election  WHERE iItemID=" + ItemID.ToString() + " AND iElectionID=" + ElectionID.ToString();

				SqliteDataReader rdr = GetSQLReader(sql);

				if (rdr.Read())
				{
					result = Convert.ToInt32(rdr["iLocationID"]);
				}

                if (rdr != null) rdr.Dispose(); 
			}
			catch (Exception e)
			{
				Log(e.Message);
			}

			return result;
		}

        /// <summary>
        /// Encapsulate connecting and preparing the SqliteCommand
        /// </summary>
        /// <param name="cmd"></param>
        /// <param name="sql"></param>
        void CreateCommand(ref SqliteCommand cmd, string sql)
        {
			VerifyConnection();
			cmd = m_DeviceDBConnection.CreateCommand();
           	cmd.CommandText = sql;
		}

		/// <summary>
		/// Adds the supplied values as the positional parameters @p1..@pN of the command.
		/// </summary>
		/// <param name="Params"></param>
		void PrepareCommand(ref SqliteCommand cmd, object[] Params)
        {
            string sp = null;
            cmd.Parameters.Clear();

            for (int i = 1; i <= Params.Length; i++)
            {
                sp = "@p" + i.ToString();
                cmd.Parameters.Add(new SqliteParameter(sp, Params[i - 1]));
            }

            for (int i = 1; i <= Params.Length; i++)
            {
                sp = "@p" + i.ToString();
                cmd.Parameters[i - 1].Value = Params[i - 1];
            }
		}

		#region "Data Access overloads"

        /// <summary>
        /// Extracts a string value from a datareader object
        /// </summary>
        /// <param name="rdr"></param>
        /// <param name="Fieldname"></param>
        /// <returns></returns>
        string StringValue(SqliteDataReader rdr, string Fieldname)
        {
            string result = string.Empty;

            try
            {
                if (!rdr.IsDBNull(rdr.GetOrdinal(Fieldname)))
                {
                    result = rdr.GetString(rdr.GetOrdinal(Fieldname));
                }
            }

            catch (IndexOutOfRangeException e)
            {
                Log("Field not found: " + Fieldname + ". Exception: " + e.ToString());
            }

            catch (Exception e)
            {
                Log("Generic error for: " + Fieldname);
                Log(e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Extracts a string value from a supplied value
        /// </summary>
        /// <param name="val"></param>
        /// <returns></returns>
        string StringValue(string val)
        {
            string result = string.Empty;

            if (val != null)
            {
                result = val;
            }

            return result;
        }

        #endregion

        #region "Transaction handlers"

        /// <summary>
        /// Handle a user transaction, could be add change or delete user.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleUserTransaction(UserTransaction tx, int cmd)
        {
            bool result = true;

            try
            {
                VerifyConnection();

                SqliteCommand sqlcmd = m_DeviceDBConnection.CreateCommand();

                if (cmd == 1)
                {
                    sqlcmd.CommandText = "INSERT INTO tblUsers (iUserID, nName, nPassword, iLocationID, nLoginID, iRoleID) VALUES (?, ?, ?, ?, ?, ?)";
                    sqlcmd.Parameters.Add(new SqliteParameter("@p1", tx.UserID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p2", tx.Name));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p3", tx.Password));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p4", tx.LocationID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p5", tx.LoginID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p6", tx.RoleID));
                }
                else if (cmd == 2)
                {
                    sqlcmd.CommandText = "UPDATE tblUsers SET nName=?, nPassword=?, iLocationID=?, nLoginID=?, iRoleID=? WHERE iUserID=?";
                    sqlcmd.Parameters.Add(new SqliteParameter("@p1", tx.Name));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p2", tx.Password));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p3", tx.LocationID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p4", tx.LoginID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p5", tx.RoleID));
                    sqlcmd.Parameters.Add(new SqliteParameter("@p6", tx.UserID));

                }
                else if (cmd == 3)
                {
                    sqlcmd.CommandText = "DELETE FROM tblUsers WHERE iUserID = ?";
                    sqlcmd.Parameters.Add(new SqliteParameter("@p1", tx.UserID));
                }

                sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a location transaction, could be add change or delete location.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleLocationTransaction(LocationTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblLocations (iLocationID, nName, nDetails, iLocationTypeID, iLocationGroupID, nTag, nBarcode) VALUES ( ?, ?, ?, ?, ?, ?, ?)");
					PrepareCommand(ref sqlcmd, new Object[] { tx.ID, tx.Name, " ", tx.LocationTypeID, tx.LocationGroupID, tx.Barcode, tx.Barcode });
                }
                else if (cmd == 2)
                {
					CreateCommand(ref sqlcmd, "UPDATE tblLocations SET nName= ?, nDetails= ?, nTag= ?, nBarcode= ? WHERE iLocationID= ?");
					PrepareCommand(ref sqlcmd, new Object[] { tx.Name, " ", tx.Barcode, tx.Barcode, tx.ID });
                }
                else  if (cmd == 3)
                {
					CreateCommand(ref sqlcmd, "DELETE FROM tblLocations WHERE iLocationID = ?");
					PrepareCommand(ref sqlcmd, new Object[] { tx.ID });
                }

                sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a location group  transaction, could be add change or delete location group.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleLocationGroupTransaction(LocationGroupTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)   // Insert 
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblLocationGroups (iLocationGroupID, nName) VALUES ( ?, ?)");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ID, tx.Name });
                }
                else if (cmd == 2)  // Update 
                {
                    CreateCommand(ref sqlcmd, "UPDATE tblLocationGroups SET nName= ? WHERE iLocationGroupID= ?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.Name, tx.ID });
                }
                else  if (cmd == 3)  // Delete 
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblLocationGroups WHERE iLocationGroupID = ?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ID });
                }

                sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a Action  transaction, could be add change or delete action.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleActionTransaction(ActionTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)   // Insert 
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblActions (iActionID, nName, iTargetStatusID, iTargetLocationID, nInstructions, nExplanation) VALUES ( ?, ?, ?, ?, ?, ?)");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ID, tx.Name, tx.StatusID, tx.LocationID, tx.Instructions, tx.Explanation });
                }
                else if (cmd == 2)
				{
					CreateCommand(ref sqlcmd, "UPDATE tblActions SET nName= ?, iTargetStatusID= ?, iTargetLocationID= ?, nInstructions= ?, nExplanation= ? WHERE iActionID= ?");
					PrepareCommand(ref sqlcmd, new Object[] { tx.Name, tx.StatusID, tx.LocationID, tx.Instructions, tx.Explanation, tx.ID });
                }
                else  if (cmd == 3)
                {
					CreateCommand(ref sqlcmd, "DELETE FROM tblActions WHERE iActionID = ?");
					PrepareCommand(ref sqlcmd, new Object[] { tx.ID });
                }

				sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a election transaction, could be add change or delete election.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleElectionTransaction(ElectionTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblElections (iElectionID, nName) VALUES (?, ?)");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ElectionID, tx.Name });
                }
                else if (cmd == 2)
                {
                    CreateCommand(ref sqlcmd, "UPDATE tblElections SET nName=? WHERE iElectionID=?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.Name, tx.ElectionID });
                }
                else if (cmd == 3)
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblElections WHERE iElectionID = ?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ElectionID });
                }
                else if (cmd == 4)
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblElections");
                }

                sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a  transaction, could be add change or delete election location.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleElectionLocationTransaction(ElectionLocationTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblAssignedLocation_Election (iElectionID, iLocationID) VALUES (?,?)");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ElectionID, tx.LocationID });
                }
                else if (cmd == 2)
                {
                    CreateCommand(ref sqlcmd, "UPDATE tblAssignedLocation_Election SET iLocationID=?, iElectionID=? WHERE iElection=?");
                    PrepareCommand(ref sqlcmd, new Object[]{ tx.LocationID, tx.ElectionID, tx.ElectionID });
                }
                else if (cmd == 3)
                {
					CreateCommand(ref sqlcmd, "DELETE FROM tblAssignedLocation_Election WHERE iElectionID=? AND iLocationID=?");
					PrepareCommand(ref sqlcmd, new Object[]{ tx.ElectionID, tx.LocationID });
                }
                else if (cmd == 4)
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblAssignedLocation_Election");
                }

                sqlcmd.Prepare();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle a  transaction, could be add change or delete election location group.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleElectionLocationGroupTransaction(ElectionLocationGroupTransaction tx, int cmd)
        {
            bool result = true;
            SqliteCommand sqlcmd = null;

            try
            {
                if (cmd == 1)
                {
                    CreateCommand(ref sqlcmd, "INSERT INTO tblLocationGroups (iElectionID, iLocationGroupID) VALUES (?,?)");
                    PrepareCommand(ref sqlcmd, new Object[]{ tx.ElectionID, tx.LocationGroupID });
                }
                else if (cmd == 2)
                {
                    CreateCommand(ref sqlcmd, "UPDATE tblLocationGroups SET iElectionID=?, iElectionID=? WHERE iLocationGroup=?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ElectionID, tx.ElectionID, tx.LocationGroupID }); 
                }
                else if (cmd == 3)
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblLocationGroups WHERE iElectionID=? AND iLocationGroupID=?");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ElectionID, tx.LocationGroupID });
                }
                else if (cmd == 4)
                {
                    CreateCommand(ref sqlcmd, "DELETE FROM tblLocationGroups");
                }

                sqlcmd.Prepare();
				sqlcmd.ExecuteNonQuery();
				sqlcmd.Dispose();
            }
            catch (Exception e)
            {
                result = false;
                Log(e.Message);
            }
            return result;
        }

        /// <summary>
        /// Handle an item attribute transaction, could be add change or delete item attribute.
        /// </summary>
        /// <param name="tx"></param>
        /// <param name="cmd"></param>
        /// <returns></returns>
        bool HandleItemAttributeTransaction(ItemAttributeTransaction tx, int cmd)
        {
            bool result = true;
			SqliteCommand sqlcmd = null;

			try
			{
				if (cmd == 1)
				{
					CreateCommand(ref sqlcmd, "INSERT INTO tblItemAttributes (iItemID, iAttributeID, nValue) VALUES ( ? , ? , ? )");
                    PrepareCommand(ref sqlcmd, new Object[] { tx.ItemID, tx.ID, tx.Value });
                }
				else if (cmd == 2)
				{
					CreateCommand(ref sqlcmd, "UPDATE tblItemAttributes SET nValue= ? WHERE iItemID= ? AND iAttributeID= ? ");
					PrepareCommand(ref sqlcmd, new Object[] { tx.Value, tx.ItemID, tx.ID });
                }
                else if (cmd == 3)
				{
					CreateCommand(ref sqlcmd, "DELETE FROM tblItemAttributes WHERE iItemID= ? AND iAttributeID= ? ");
					PrepareCommand(ref sqlcmd, new Object[] { tx.ItemID, tx.ID });
				}

				sqlcmd.Prepare();
				sqlcmd.ExecuteNonQuery();
			}
			catch (Exception e)
			{
				result = false;
				Log(e.Message);
			}
            finally
            {
                if (sqlcmd != null)
                {
                    sqlcmd.Dispose();
                }
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Returns true only when the column holds a value the reader returns as a Boolean. A NULL
        /// column leaves ReaderValue null, so the type test throws, the general catch logs it, and
        /// the result stays false. A missing column is logged and also gives false.
        /// </summary>
        Boolean BoolValue(SqliteDataReader rdr, string Fieldname)
        {
            Boolean result = false;
            Object ReaderValue = null;

            try
            {
                if (!rdr.IsDBNull(rdr.GetOrdinal(Fieldname)))
                {
                    ReaderValue = rdr.GetValue(rdr.GetOrdinal(Fieldname));
                }

                if (typeof(Boolean) == ReaderValue.GetType())
                {
                    result = (Boolean)ReaderValue;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                Log("Field not found: " + Fieldname);
                Log(e.ToString());
            }
            catch (Exception e)
            {
                Log("Generic error for: " + Fieldname);
                Log(e.ToString());
            }

            return result;
        }

        /// <summary>
        /// Reads the column with GetInt32; NULL gives 0, and a missing column or an unreadable
        /// value is logged and gives 0.
        /// </summary>
        int IntValue(SqliteDataReader rdr, string Fieldname)
        {
            int result = 0;

            try
            {
                if (!rdr.IsDBNull(rdr.GetOrdinal(Fieldname)))
                {
                    result = rdr.GetInt32(rdr.GetOrdinal(Fieldname));
                }
            }

            catch (IndexOutOfRangeException e)
            {
                Log("Field not found: " + Fieldname + ". Exception: " + e.ToString());
            }

            catch (Exception e)
            {
                Log("Generic error for: " + Fieldname);
                Log(e.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Converts (Shallow) an asset transaction instance into an Item instance.
        /// </summary>
        /// <param name="tx"></param>
        /// <returns></returns>
        Item AssetTransactionToItemInstance(AssetTransaction tx)
        {
            // An item this device does not hold still takes the election's assignment; its own
            // row is not there to update.
            Item result = LookupItem(tx.ItemID, tx.ElectionID) ?? Item.CreateInstance(tx.ItemID);

            // Every field that UpdateItem writes is then taken from the transaction, and
            // Attributes is set to an empty list, so UpdateItem changes no attribute rows for
            // asset transactions.
            result.AssignedToLocation = Location.CreateInstance(tx.AssignedToLocation);
            result.Attributes = new List<ItemAttribute>();
            result.CurrentLocation = Location.CreateInstance(tx.PhysicalLocation);
            result.CurrentStatus = Status.CreateInstance(tx.StatusID);
            result.ElectionID = tx.ElectionID;
            result.LastScan = tx.ScanDate;
            // A ParentID of 0 still gives a non-null Parent stub, so UpdateItem stores 0 rather
            // than taking its null-parent branch.
            result.Parent = Item.CreateInstance(tx.ParentID);
            result.Seal1 = StringValue(tx.Seal1);
            result.Seal2 = StringValue(tx.Seal2);
            result.Seal3 = StringValue(tx.Seal3);
            result.Seal4 = StringValue(tx.Seal4);
            result.VerifyDate = tx.VerifyDate;

            return result;
        }

        #endregion

        /// <summary>
        /// Empty until SetConnectionString is called; ConnectToDatabase opens whatever this holds.
        /// </summary>
        string m_ConnectionString = string.Empty;

        /// <summary>
        /// The single connection shared by all methods; VerifyConnection replaces it when it is
        /// null, Closed or Broken.
        /// </summary>
        SqliteConnection m_DeviceDBConnection = null;
        /// <summary>
        /// Optional logging callback set by SetLogger; Log does nothing while it is null.
        /// </summary>
        LogMessageHandler m_logger = null;
        /// <summary>
        /// Set the first time ConnectToDatabase opens successfully, so CheckDatabase runs only once
        /// for this instance.
        /// </summary>
        Boolean m_Checked = false;

    }
}
