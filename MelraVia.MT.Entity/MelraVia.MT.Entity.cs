/*
 * Defines plain data types: transaction classes that carry values in public fields or
 * auto-properties, and parent entities such as Election, Location and User, each with a
 * CreateInstance factory that sets only ID. It also holds enums for event actions, item categories
 * and location types, and an exception wrapper. Most ToString overrides return Name.ToUpper(), so
 * they throw while Name is null, as it is on any object fresh from CreateInstance. Several
 * properties have a public setter and a private getter, so code outside the class can assign them
 * but never read them back.
 */
using System;
using System.Collections.Generic;

namespace MelraVia.MT.Entity
{
    #region --- Misc Entities ---

    /// <summary>
    /// Entry type held in MelraViaAction.Flags; ToString gives the upper-cased Name.
    /// </summary>
    public class ActionFlag
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString() { return Name.ToUpper(); }
    }


    /// <summary>
    /// Wraps another exception together with extra text lines and reports the source's stack trace
    /// in place of the wrapper's own.
    /// </summary>
    public class MelraViaException : Exception
    {
        /// <summary>
        /// Extra lines from the constructor's params array; ToString appends them after the inner
        /// messages.
        /// </summary>
        private List<string> info = new List<string>();
        /// <summary>
        /// Captured once in the constructor; if the source exception was never thrown, its
        /// StackTrace is null, and so is this value.
        /// </summary>
        private string stacktrace = string.Empty;

        /// <summary>
        /// The base message is always the fixed text "MelraVia Exception"; the real cause travels
        /// as InnerException. sourceException must not be null, since its stack trace is read
        /// below.
        /// </summary>
        public MelraViaException(Exception sourceException, params string[] infoOptional) : base("MelraVia Exception", sourceException)
        {
            // A params array is null only when a caller passes null explicitly; calling with no
            // extra arguments gives an empty array instead.
            if (infoOptional != null)
            {
                foreach (string o in infoOptional)
                    info.Add(o);
            }

            stacktrace = sourceException.StackTrace;
        }

        /// <summary>
        /// Returns the copy taken from the source exception, so a log shows where the original
        /// failure happened rather than where it was wrapped.
        /// </summary>
        public override string StackTrace
        {
            get
            {
                return stacktrace;
            }
        }

        /// <summary>
        /// Reports at most two levels of inner messages; deeper causes are not shown. Example:
        /// "MelraVia Exception: Out of memory--&gt; INNER EXCEPTION: Value cannot be null."
        /// followed by any info lines.
        /// </summary>
        public override string ToString()
        {
            string buff = base.Message + ": ";
            if (this.InnerException != null)
            {
                //E.g. SystemException, OutOfMemory
                buff += this.InnerException.Message;
                if (this.InnerException.InnerException != null)
                {
                    //E.g. ArgumentNullException
                    buff += "--> INNER EXCEPTION: " + this.InnerException.InnerException.Message;
                }
            }

            // The marker is followed directly by a line break, so with info {"a","b"} the tail
            // reads "--> MelraVia INFO: \r\na\r\nb".
            if (info.Count > 0)
            {
                buff += "--> MelraVia INFO: ";
                foreach (string s in info)
                    buff = buff + "\r\n" + s;
            }
            return buff;
        }
    }

    public class MelraViaRegistrationEventArgs : EventArgs
    {
        /// <summary>
        /// Write-only outside the class: the getter is private and nothing here reads it.
        /// </summary>
        public DateTime ServerTime { set; private get; }
    }
    #endregion

    #region --- Transaction Entities ---

    /// <summary>
    /// Only fields with no checks, so the bools start false, the ints zero and the strings null
    /// until assigned.
    /// </summary>
    public class DeviceStatusTransaction
    {
        public int ID;
        public string Msg;
        public int PriorityCode;
        public bool Lockout;
        public bool Reboot;
        public bool Updates;
        public bool Download;
        public bool DownloadData;
        public bool UploadDiagnostics;
        public bool UploadLogfile;
        public DateTime ServerTime;
        public string GatewayVersion;
        public int MaxDownloadCount;
    }

    public class DiagnosticTransaction
    {
        public int DeviceID { get; set; }
        public string Name { get; set; }
        public string ServerURI { get; set; }
        public string OS { get; set; }
        public string OSVersion { get; set; }
        public string DB { get; set; }
        public string DBVersion { get; set; }
        public string MTVersion { get; set; }
        public string MTDBVersion { get; set; }
        public string AppLoaderVersion { get; set; }
        public int CurrentUser { get; set; }
    }

    /// <summary>
    /// Passed as txWrapper to IDeviceDAL.HandleDownloadTransaction, alongside a separate object
    /// instance.
    /// </summary>
    public class DownloadDetailTransaction
    {
        public int ID;
        public int Cmd;
        public string ObjectType;
	    public string Data;
    }

    /// <summary>
    /// Any DateTime property left unset holds DateTime.MinValue, not null.
    /// </summary>
    public class AssetTransaction
    {
        public int DeviceID { get; set; }
        public int ElectionID { get; set; }
        public int UserID { get; set; }
        public int ParentID { get; set; }
        public int ItemID { get; set; }
        public int AssignedToLocation { get; set; }
        public int PhysicalLocation { get; set; }
        public int StatusID { get; set; }
        public int ActionID { get; set; }
        public string Seal1 { get; set; }
        public string Seal2 { get; set; }
        public string Seal3 { get; set; }
        public string Seal4 { get; set; }
        public DateTime ScanDate { get; set; }
        public DateTime VerifyDate { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Data { get; set; }
    }

    public class LogTransaction
    {
        public int DeviceID { get; set; }
        public int UserID { get; set; }
        public int LogType { get; set; }
        public DateTime Timestamp { get; set; }
        public string Description { get; set; }
    }

    /// <summary>
    /// The explicit backing fields behave the same as auto-properties; the same holds for the two
    /// classes below.
    /// </summary>
    public class ElectionTransaction
    {
        public int ElectionID { get { return _electionID; } set { _electionID = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        private int _electionID; private string _name;
    }

    public class ElectionLocationTransaction
    {
        public int ElectionID { get { return _electionID; } set { _electionID = value; } }
        public int LocationID { get { return _locationID; } set { _locationID = value; } }
        private int _electionID; private int _locationID;
    }

    public class ElectionLocationGroupTransaction
    {
        public int ElectionID { get { return _electionID; } set { _electionID = value; } }
        public int LocationGroupID { get { return _locationGroupID; } set { _locationGroupID = value; } }
        private int _electionID; private int _locationGroupID;
    }

    public class ItemAttributeTransaction
    {
        public int ID { get; set; }
        public int ItemID { get; set; }
        public string Value { get; set; }
        public int MoveFromLocation { get; set; }
        public int MoveToLocation { get; set; }
    }

    /// <summary>
    /// Type returned by IDeviceDAL.GetNextTransactionFromQueue.
    /// </summary>
    public class TxQueueRecord
    {
        public int ID { get; set; }
        public int Action { get; set; }
        public int UID { get; set; }
        public DateTime CreatedOn { get; set; }

        public string Data { get; set; }
    }

    /// <summary>
    /// Passed to IDeviceDAL.GetDeviceConfiguration; Name, DataVersion and SchemaVersion can be set
    /// but not read from outside this class.
    /// </summary>
    public class DeviceConfiguration
    {
        public int DeviceID { get; set; }
        public string Name { set; private get; }
        public string ServerURI { get; set; }
        public int DefaultElectionID { get; set; }
        public string DataVersion { set; private get; }
        public string SchemaVersion { set; private get; }
    }
    #endregion

    #region --- Parent Entities ---

    public class Election
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString() { return Name.ToUpper(); }
        /// <summary>
        /// Example: CreateInstance(7) yields ID 7 with Name null, so calling ToString on it throws
        /// until a name is assigned.
        /// </summary>
        public static Election CreateInstance(int InstanceID)
        {
            return new Election() { ID = InstanceID };
        }
    }

    public class LocationGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString() { return Name.ToUpper(); }
        public static LocationGroup CreateInstance(int InstanceID)
        {
            return new LocationGroup() { ID = InstanceID};
        }
    }

    public class ItemGroup
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public override string ToString() { return Name.ToUpper(); }
        public static ItemGroup CreateInstance(int InstanceID)
        {
            return new ItemGroup() { ID = InstanceID };
        }
    }

    public class Location
    {
        public int ID { get; set; }
        /// <summary>
        /// Holds a LocationTypes value; like Details, it can be assigned but not read from outside
        /// the class.
        /// </summary>
        public LocationTypes LocationType { set; private get; }
        public string Name { get; set; }
        public string STAG { get; set; }
        public string Details { set; private get; }
        /// <summary>
        /// Null on instances from CreateInstance, which sets only ID.
        /// </summary>
        public LocationGroup Group { get; set; }
        public override string ToString() { return Name.ToUpper(); }
        public static Location CreateInstance(int InstanceID)
        {
            return new Location() { ID = InstanceID };
        }

        //This is only true if all descendent locations in this hierarchy have been loaded
        public bool Loaded { get; set; }
    }

    /// <summary>
    /// Unlike its neighbours, Status has no ToString override, so it prints as its type name.
    /// </summary>
    public class Status
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public static Status CreateInstance(int InstanceID)
        {
            return new Status() { ID = InstanceID};
        }
    }

    /// <summary>
    /// Role and Name wrap explicit fields but behave like auto-properties.
    /// </summary>
    public class User
    {
        string userName;
        UserRole userRole;

        public int ID { get; set; }
        public UserRole Role
        {
            get
            {
                return userRole;
            }
            set { userRole = value;}
        }
        public string Name
        {
            get
            {
                return userName;
            }
            set { userName = value; }
        }
        /// <summary>
        /// Location and Precinct both hold Location objects and stay null until assigned.
        /// </summary>
        public Location Location { get; set; }
        public Location Precinct { get; set; }
        public string LoginID { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Barcode can be set but not read from outside the class.
        /// </summary>
        public string Barcode { set; private get; }
        public override string ToString() { return Name.ToUpper(); }
    }

    public class MelraViaAction
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public Status TargetStatus { get; set; }
        public Location TargetLocation { get; set; }
        /// <summary>
        /// The class never creates this list, so Flags is null until one is assigned, including
        /// after CreateInstance.
        /// </summary>
        public List<ActionFlag> Flags { get; set; }
        public string nInstructions { get; set; }
        public string nExplanation { get; set; }
        public override string ToString() { return Name.ToUpper(); }
        public static MelraViaAction CreateInstance(int InstanceID)
        {
            return new MelraViaAction() { ID = InstanceID};
        }
    }

    /// <summary>
    /// Events is created in the constructor and has no setter, so it is never null and every caller
    /// adds to the same list; Actions, by contrast, starts null.
    /// </summary>
    public class UserRole
    {
        List<Event> userRoleEvents;
        public UserRole()
        {
            userRoleEvents = new List<Event>();
        }
        public List<Event> Events
        {
            get
            {
                return userRoleEvents;
            }
        }
        public List<MelraViaAction> Actions { get; set; }

        public int ID { get; set; }
        public static UserRole CreateInstance(int InstanceID)
        {
            return new UserRole() { ID = InstanceID };
        }
    }
    #endregion

    #region Transactions

    /// <summary>
    /// Numbering starts at 1, so default(EventActions), which is 0, matches no named member.
    /// </summary>
    public enum EventActions
    {
        ChangeStatus = 1,
        LookupItem = 2,
        AssignToLocation = 3,
        ChangeElection = 4,
        ChangePrecinct = 5,
        ChangeLocation = 6
    }

    /// <summary>
    /// StatusID and LocationID are bare ints here, while MelraViaAction holds Status and Location
    /// objects.
    /// </summary>
    public class ActionTransaction
    {
        public int ID;
        public string Name;
        public int StatusID;
        public int LocationID;
        public string Instructions;
        public string Explanation;
    }

    /// <summary>
    /// As with EventActions, 0 is not a named value, so an unset field of this type matches no
    /// member.
    /// </summary>
    public enum ItemCategories
    {
        Serialized = 1,
        NotSerialized = 2,
        Consumable = 3,
    }

    public class LocationGroupTransaction
    {
        public int ID;
        public string Name;
    }

    public class LocationTransaction
    {
        public int ID;
        public string Name;
        public int LocationTypeID;
        public int LocationGroupID;
        public string Barcode;
    }

    /// <summary>
    /// LocationID and RoleID are ints, while User holds Location and UserRole objects.
    /// </summary>
    public class UserTransaction
    {
        public int UserID;
        public string Name;
        public string Password;
        public string LoginID;
        public int LocationID;
        public int RoleID;
    }
    #endregion

    #region --- Reference Data ---
    /// <summary>
    /// Other sits at 9999, apart from the run 1 to 5; any other int can still be cast to this type
    /// without an error.
    /// </summary>
    public enum LocationTypes
    {
        Warehouse = 1,
        Precinct = 2,
        PollingPlace = 3,
        Office = 4,
        Truck = 5,
        Other = 9999
    }
    #endregion

}
