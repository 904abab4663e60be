/*
 * Runs a tracking device's engine: one static instance owns the DataAccess cache, a CommController
 * and the ScannerDevice bag, and callers reach it through Instance(). Load must run first; it
 * connects the data layer to the comm controller, loads configuration and picks the current
 * election, and StartTask then starts two thread-pool timers. The comm timer callback polls device
 * status, applies a downloaded data batch, pulls server updates and uploads queued transactions,
 * then re-arms itself for 20 s, or 1 s while work remains. The slower timer counts inactivity and
 * raises status events. Shared state such as the DAL, transactionQueueDirty and
 * bootDueToDataChange is guarded by the static syncLock, and results reach callers through the
 * events declared here.
 */
using System;
using System.Timers;
using System.Threading;
using MelraVia.MT.Entity;
using MelraVia.MT.DAL;
using MelraVia.MT.Communication;
using System.Collections.Generic;
using Newtonsoft.Json;
using MelraVia.MT.BLL;
using MelraVia.MT.Shared;

namespace MelraVia.MT
{
    public class MaterialTrackerEngine : IDisposable
    {
        /// <summary>
        /// Cache and lookup layer; Load attaches it to the comm controller's device access layer
        /// before any lookup runs through it.
        /// </summary>
        private DataAccess da;

        #region event handling

        /// <summary>
        /// Result of CanNavigate, telling the caller which screen an action should open.
        /// </summary>
        public enum NavigateOption { 
            None = 0, 
            ToLookupScreen = 1, 
            ToScannerScreen = 2, 
            Other = 3
        }

        public delegate void OnEngineErrorHandler(String ErrorMessage);
        public delegate void OnInactivityHandler(object sender, EventArgs e);
        public delegate void OnLockoutHandler(object sender, EventArgs e);
        public delegate void OnMessageHandler(object sender, EventArgs e);
        public delegate void OnProgressHandler(object sender, EventArgs e);
        public delegate void OnRebootHandler(object sender, EventArgs e);
        public delegate void OnRegistrationHandler(object sender, MelraViaRegistrationEventArgs e);
        public delegate void OnStatusHandler(object sender, EventArgs e);

        /// <summary>
        /// Numeric values match the server's PRIORITYCODE; ResolvePriorityOption maps 1 to
        /// UploadFirst and every other code to DownloadFirst.
        /// </summary>
        private enum PriorityOption { UploadFirst = 1, DownloadFirst = 2 };
        /// <summary>
        /// Show and Hide also set the busy flag, which gates progress counting in
        /// Comm_DownloadDetailTransactionEvent; Update only notifies.
        /// </summary>
        public enum ProgressOptions { Show = 1, Update = 2, Hide = 3 };
        public enum ServerAPI { ClearDownloadFlag = 1 };

        public event OnStatusHandler StatusEvent;
        public event OnMessageHandler MessageEvent;
        public event OnRebootHandler RebootEvent;
        public event OnLockoutHandler LockoutEvent;
        public event OnInactivityHandler InactivityEvent;
        public event OnEngineErrorHandler ErrorEvent;
        /// <summary>
        /// A private delegate field rather than an event, so only this class can assign it;
        /// OnRegistrationEvent clears it after one call.
        /// </summary>
        private OnRegistrationHandler RegistrationEvent;
        public event OnProgressHandler ProgressEvent;

        /// <summary>
        /// The sender argument is not used; handlers always get the engine itself. The lock keeps
        /// calls from the two timer threads from running handlers at the same time.
        /// </summary>
        public void OnStatusEvent(object sender) 
        {
            if (StatusEvent != null)
            {
                lock (callbackStatusEventLock)
                {
                    StatusEvent(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Passes the server time from a device status poll to the registration handler, then
        /// clears the handler so later polls do not raise it again.
        /// </summary>
        public void OnRegistrationEvent(DeviceStatusTransaction sender)
        {
            if (RegistrationEvent != null)
            {
                lock (callbackRegistrationEventLock)
                {
                    MelraViaRegistrationEventArgs ae = new MelraViaRegistrationEventArgs();
                    ae.ServerTime = sender.ServerTime;
                    RegistrationEvent(this, ae);
                    RegistrationEvent = null;
                }
            }
        }

        /// <summary>
        /// Sets the background process message and indicates whether the circular indicator is displayed or not.
        /// This event is fired from the background loop and it can be handled by the GUI to update its components accordingly.
        /// </summary>
        public void OnProgressEvent(ProgressOptions progress)
        {
            // busy only changes while a handler is attached; with no subscriber it stays false and
            // download detail events skip the percent calculation.
            if (ProgressEvent != null)
            {
                lock (callbackProgressEventLock)
                {
                    switch (progress)
                    {
                        case ProgressOptions.Show:
                            this.busy = true;
                            break;
                        case ProgressOptions.Hide:
                            this.busy = false;
                            break;
                    }
                    // Handlers receive the ProgressOptions value as the sender, not the engine.
                    ProgressEvent(progress, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Raised from BackgroundTask when the inactivity counter wraps; not locked, unlike the
        /// status and progress events.
        /// </summary>
        public void OnInactivityEvent()
        {
            if (InactivityEvent != null)
            {
                InactivityEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Exceptions thrown by an error handler go back to the caller; from BackgroundCommTask
        /// that means into its catch or finally blocks.
        /// </summary>
        public void OnErrorEvent(String Message)
        {
            try
            {
                if (ErrorEvent != null)
                {
                    lock (callbackErrorEventLock)
                    {
                        ErrorEvent(Message);
                    }
                }
            }
            catch 
            { 
                throw; 
            }
        }

        /// <summary>
        /// The message text is passed as the sender argument, as in the reboot and lockout events
        /// below.
        /// </summary>
        public void OnMessageEvent(String Message) 
        {
            if (MessageEvent != null)
            {
                MessageEvent(Message, new EventArgs());
            }
        }

        /// <summary>
        /// Installed as the DAL's logger in Load; for example ("LookupUser", "timeout") is reported
        /// as "LookupUser: timeout".
        /// </summary>
        public void OnDalLogger(String MethodName, String ErrorMessage)
        {
            OnErrorEvent(MethodName + ": " + ErrorMessage);
        }

        public void OnRebootEvent(String DisplayMessage)
        {
            if (RebootEvent != null)
            {
                RebootEvent(DisplayMessage, new EventArgs());
            }
        }

        public void OnLockoutEvent(String DisplayMessage)
        {
            if (LockoutEvent != null)
            {
                LockoutEvent(DisplayMessage, new EventArgs());
            }
        }

        /// <summary>
        /// Disposes the static timers, which are shared by every engine instance, and reports any
        /// failure through the error event.
        /// </summary>
        void IDisposable.Dispose()
        {
            try
            {
                if (thrdCommTimer != null)
                {
                    thrdCommTimer.Dispose();
                }

                if (thrdTimer != null)
                {
                    thrdTimer.Dispose();
                }
            }
            catch (Exception ex)
            {
                OnErrorEvent("Engine.Dispose error: " + ex.ToString());
            }
        }

        #endregion event handling

        #region properties
        
        /// <summary>
        /// Pass-through views of lists held in the DAL cache; they are not copied.
        /// </summary>
        public List<Status> Statuses
        {
            get { return this.da.Statuses; }
        }

        public List<LocationGroup> LocationGroups
        {
            get { return this.da.LocationGroups; }
        }

        public List<MelraVia.MT.Entity.Election> Elections
        {
            get { return this.da.Elections; }
        }

        /// <summary>
        /// Exposed publicly as ShoppingBag; its add and remove events drive the uiMessages counts.
        /// </summary>
        private ScannerDevice scanner { get; set; }
        public CommController Comm { get; set; }

        public MelraVia.MT.Entity.User CurrentUser { get; set; }
        public MelraVia.MT.Entity.Event CurrentEvent { get; set; }
        public MelraVia.MT.Entity.Election CurrentElection { get; set; }
        public MelraVia.MT.Entity.MelraViaAction CurrentAction { get; set; }

        /// <summary>
        /// While true, BackgroundCommTask still polls status but skips
        /// HandleDeviceStatusTransaction, so registration, lockout, reboot and download orders from
        /// that poll are not applied.
        /// </summary>
        public bool DownloadInProgress { get; set; }

        /// <summary>
        /// Filled by the shopping bag handlers, read through HasGuiMessages and GetGuiMessage, and
        /// emptied by ClearCache.
        /// </summary>
        private List<string> uiMessages = new List<string>();

        /// <summary>
        /// Set by each comm pass from the status poll, and forced to false when a pass throws.
        /// </summary>
        public bool Online
        {
            get
            {
                return deviceOnline;
            }
        }

        public ScannerDevice ShoppingBag
        {
            get
            {
                return scanner;
            }
        }

        /// <summary>
        /// Version of the Material Tracker DLL
        /// </summary>
        private string mtVersion = string.Empty;

        public string MTVersion
        {
            get { return this.mtVersion; }
            set { this.mtVersion = value; }
        }

        #endregion properties

        #region public methods

        /// <summary>
        /// The static engine field runs this during type initialization; the scanner and comm
        /// controller exist before any event wiring below.
        /// </summary>
        public MaterialTrackerEngine()
        {
            scanner = new ScannerDevice(this);
            Comm = new CommController();

            try
            {
                da = new DataAccess();
            }
            catch (Exception) { }

            // These handlers rebuild the count message in uiMessages whenever the bag changes.
            scanner.OnShoppingBagAddEvent += new ScannerDevice.OnShoppingBagAddHandler(scanner_OnShoppingBagAddEvent);
            scanner.OnShoppingBagRemoveEvent += new ScannerDevice.OnShoppingBagRemoveHandler(scanner_OnShoppingBagRemoveEvent);

            // so that we can reset the inactivity timer
            Comm.OnUploadedEvent += new CommController.OnUploadedHandler(Comm_OnUploadedEvent);
        }

        /// <summary>
        /// Completes the loading of the device and DAL. 
        /// </summary>
        public void Load()
        {
            // Steps must stay in this order: the DAL section of the comm controller is initiated
            // and handed to da before da.Load reads the configuration record, and DeviceID and
            // ServerURI are copied into Comm.CFG before the REST layer section is initiated.
            this.shuttingDown = false;

            // must be here before Load() for unit testing
            Comm.InitiateCommController(CommController.InitiateSections.DataAccessLayerSection);
            da.DataAccessLayer = Comm.DeviceAccessLayer;

            dalLogger = OnDalLogger;
            da.DataAccessLayer.SetLogger(dalLogger);
            da.Load();

            Comm.CFG.DeviceID = da.DeviceConfigurationRecord.DeviceID;
            Comm.CFG.RestClientBaseAddress = da.DeviceConfigurationRecord.ServerURI;

            da.SetupData();
            Comm.InitiateCommController(CommController.InitiateSections.RESTLayerSection);

            // Use ElectionID from the configuration record. 
            // If the element does not exist, use the first one in the list.
            // However if there are no elections, then set CurrentElection with a dummy election.
            if (da.DeviceConfigurationRecord.DefaultElectionID > 0 &&
                da.Elections.Exists(e => e.ID == da.DeviceConfigurationRecord.DefaultElectionID))
                this.CurrentElection = da.Elections.Find(e => e.ID == da.DeviceConfigurationRecord.DefaultElectionID);

            // For example, DefaultElectionID 7 with an election 7 in the list selects it; ID 0 or
            // a missing 7 falls back to the first election; an empty list yields the placeholder
            // with ID 0.
            if (this.CurrentElection == null && da.Elections.Count > 0)
                this.CurrentElection = da.Elections[0];
            else if (this.CurrentElection == null)
                this.CurrentElection = new MelraVia.MT.Entity.Election { ID = 0, Name = "INVALID OR MISSING ELECTION" };

            // Results are discarded; each call runs one lookup under syncLock and resets the
            // inactivity counter.
            this.LocateItem("1");
            this.LocateLocation("1");

            // A stored device ID of 0 leaves the device unregistered until a status poll returns a
            // positive ID.
            this.deviceRegistered = (Comm.CFG.DeviceID != 0);
        }

        /// <summary>
        /// Clears the cached item list and pending GUI messages; the location list and the shopping
        /// bag are left as they are.
        /// </summary>
        public void ClearCache()
        {
            da.ItemsList.Clear();
            uiMessages.Clear();
        }

        public MelraVia.MT.Entity.User UserLogin(string userName, string userPassword)
        {
            // Checks run in order: unregistered device, locked device, then credentials; the first
            // two return CurrentUser unchanged and only raise a message.
            if (this.deviceRegistered == false)
            {
                this.OnMessageEvent("This device has not been registered yet. Please wait or contact the administrator.");
            }
            else if (this.deviceLocked == true)
            {
                this.OnMessageEvent("The administrator has locked this device.");
            }
            else
            {
                CurrentUser = da.LookupUser(userName, userPassword);

                if (CurrentUser == null)
                {
                    this.OnMessageEvent("Login failed. Please check your Login ID and Password.");
                }
            }

            return this.CurrentUser;
        }

        /// <summary>
        /// Empties the item cache, messages and the whole bag before dropping the user.
        /// </summary>
        public void UserLogout()
        {
            MaterialTrackerEngine.engine.ClearCache();
            scanner.Clear(ScannerDevice.ClearShoppingBagOptions.Full);
            this.CurrentUser = null;
        }

        public bool CallServerAPI(ServerAPI PredefinedAPI)
        {
            // Returns true for any ServerAPI value without a case below; the call runs under
            // syncLock so it does not interleave with other syncLock holders.
            bool rv = true;

            lock (syncLock)
            {
                switch (PredefinedAPI)
                {
                    case ServerAPI.ClearDownloadFlag:
                        rv = Comm.ClearDeviceDownloadFlag();
                        break;
                }
            }
            return rv;
        }
 
        /// <summary>
        /// The lookup is scoped to CurrentElection.ID, so CurrentElection must already be set, as
        /// Load does.
        /// </summary>
        public Item LocateItem(object SID)
        {
            Item item = null;
            engine.ResetInactivityCounter();

            lock (syncLock)
            {
                item = da.LookupItem(SID, engine.CurrentElection.ID);
            }

            return item;
        }
        
        public Location LocateLocation(object SID)
        {
            Location loc = null;
            engine.ResetInactivityCounter();

            lock (syncLock)
            {
                loc = da.LookupLocation(SID);
            }

            return loc;
        }

        /// <summary>
        /// The FilterByName argument is replaced by an election filter; for election 12 the DAL
        /// receives "CurrentElection=12". The cached list is returned after the lock is released.
        /// </summary>
        public List<Location> CacheLocationsByGroup(LocationGroup group, string FilterByName, int MaxRows, bool RefreshList)
        {
            lock (syncLock)
            {
                FilterByName = "CurrentElection=" + engine.CurrentElection.ID.ToString();
                da.CacheLocationsByGroup(group, FilterByName, MaxRows, RefreshList);
            }

            return da.LocationsList;
        }

        public void SetCurrentEvent(Event evt)
        {
            // Matches by name among the current user's role events; CurrentUser must be set, and
            // CurrentEvent becomes null when no name matches.
            this.CurrentEvent = CurrentUser.Role.Events.Find(e => e.Name == evt.Name);
        }

        /// <summary>
        /// Queues a transaction for each item that is not a seal and updates the item locally.
        /// The queued transactions are uploaded by the engine inside 
        /// the background communication task.
        /// </summary>
        internal void CreateTransactions(MelraViaAction action, List<Item> finalItems)
        {
            // Each non-seal item is stamped with the current election, serialized to JSON and
            // queued with the action and user IDs; the local item is updated only when queueing
            // succeeded. Seals are skipped entirely.
            lock (syncLock)
            {
                foreach (Item destination in finalItems)
                {
                    if (destination.IsSeal == false)
                    {
                        destination.ElectionID = engine.CurrentElection.ID;
                        // wrap it in a transaction or forget it
                        if (engine.da.DataAccessLayer.AddTransactionToQueue(action.ID, engine.CurrentUser.ID,
                            JsonConvert.SerializeObject(destination)))
                        { 
                            engine.da.DataAccessLayer.UpdateItem(destination);
                        }
                    }
                }

                // Set even when nothing was queued, so the next comm pass can re-arm at 1 s
                // instead of 20 s.
                engine.transactionQueueDirty = true;
            }
        }

        public NavigateOption CanNavigate(MelraViaAction action)
        {
            // A null action gives None, the PopupLocationNumberOverride flag gives ToLookupScreen,
            // and any other action goes to the scanner screen.
            NavigateOption rv = NavigateOption.ToScannerScreen;
            if (action == null)
            {
                rv = NavigateOption.None;
            }
            else if (FlagProcessor.HasSpecialFlag(action, FlagProcessor.SpecialFlags.PopupLocationNumberOverride))
            {
                rv = NavigateOption.ToLookupScreen;
            }

            return rv;
        }

        public bool HasGuiMessages
        {
            get { return uiMessages.Count > 0; }
        }

        /// <summary>
        /// Indices at or past the message count return an empty string instead of throwing.
        /// </summary>
        public string GetGuiMessage(int MessageNo)
        {
            string msg = string.Empty;
            if (MessageNo < uiMessages.Count)
            {
                msg = uiMessages[MessageNo];
            }
            return msg;
        }

        #endregion public methods

        #region private members

        /// <summary>
        /// Created during type initialization; Instance and MTApp.Engine return it, and the static
        /// timer callbacks reach all engine state through it.
        /// </summary>
        private static MaterialTrackerEngine engine = new MaterialTrackerEngine();
        /// <summary>
        /// Both timers are static; each callback stops its own timer on entry and re-arms it on
        /// exit, so callbacks of one timer do not overlap.
        /// </summary>
        private static System.Threading.Timer thrdTimer = null;
        private static System.Threading.Timer thrdCommTimer = null;

        public LogMessageHandler dalLogger;

        /// <summary>
        /// Guards DAL access and transactionQueueDirty; the comm controller receives it too so its
        /// own queue work shares the same lock.
        /// </summary>
        private static object syncLock = new object();
        private static object inactivityLock = new object();
        private static object callbackStatusEventLock = new object();
        private static object callbackRegistrationEventLock = new object();
        private static object callbackProgressEventLock = new object();
        private static object callbackErrorEventLock = new object();

        /// <summary>
        /// Filled by DownloadDataBatchFile through ref during a status poll, then read by
        /// HandleDeviceThatIsRegistered to process and delete the file.
        /// </summary>
        private static string dataBatchFileName = string.Empty;

        private static string popupMessage = string.Empty;

        private bool shuttingDown;

        /// <summary>
        /// Counts BackgroundTask ticks since the last activity; guarded by inactivityLock, not
        /// syncLock.
        /// </summary>
        private int inactivityCounter;
        private bool deviceRegistered;
        private bool deviceOnline;
        private bool deviceLocked;
        /// <summary>
        /// Set after the first diagnostics upload on an online pass; later uploads happen only when
        /// the server orders them.
        /// </summary>
        private bool diagnosticsUploaded;
        /// <summary>
        /// Set by download detail events for action, client profile or election data; the comm pass
        /// raises the reboot prompt and clears it.
        /// </summary>
        private bool bootDueToDataChange;
        /// <summary>
        /// Marks transactions queued since the last pass; it shortens the comm interval and, under
        /// UploadFirst, interrupts the download loop.
        /// </summary>
        private bool transactionQueueDirty;
        private bool busy;
        /// <summary>
        /// Last whole percent reported; an Update progress event fires only when the computed
        /// percent differs from it.
        /// </summary>
        private int progressPercent;
        private bool dataBatchFileExists;
        private int dataBatchFileRecordCount;
        private int dataBatchFileRecordIndex;
        private string progressMessage = string.Empty;
        /// <summary>
        /// Stays DownloadFirst until a status poll supplies a priority code.
        /// </summary>
        private PriorityOption deviceCommPriority = PriorityOption.DownloadFirst; 

        private void scanner_OnShoppingBagAddEvent(Item addedItem)
        {
            // Messages are cleared on every add, but a new count line is added only when the
            // current action has ShowItemTypeCountAtLocation; this path needs CurrentUser and its
            // Location set.
            uiMessages.Clear();
            if (FlagProcessor.HasSpecialFlag(CurrentAction, FlagProcessor.SpecialFlags.ShowItemTypeCountAtLocation))
            {
                int assignedCount = 0;
                int locationCount = 0;
                lock (syncLock)
                {
                    da.GetItemTypeCountAssignedToLocation(engine.CurrentElection.ID, addedItem.Type.ID,
                        engine.CurrentUser.Location.ID, addedItem.AssignedToLocation.ID, ref assignedCount, ref locationCount);
                }
                // For example, the DAL reporting 3 assigned and 5 at location, with 2 items of
                // this type in the bag, gives "ASSIGNED: 3" and "AT LOCATION: 7".
                locationCount += engine.scanner.CountItemTypeInBag(addedItem);
                uiMessages.Add("     ASSIGNED: " + assignedCount.ToString() + "         AT LOCATION: " + locationCount.ToString());
            }
        }

        private void scanner_OnShoppingBagRemoveEvent(Item removedItem)
        {
            // Unlike the add handler, messages are cleared only under the count flag, and
            // recomputed only while the bag still has items and the removed item's type matches
            // the last scanned item's type.
            if (FlagProcessor.HasSpecialFlag(CurrentAction, FlagProcessor.SpecialFlags.ShowItemTypeCountAtLocation))
            {
                uiMessages.Clear();
                if (engine.scanner.LastScannedItem != null && engine.scanner.Items.Count > 0 &&
                    removedItem.Type.ID == engine.scanner.LastScannedItem.Type.ID)
                {
                    int assignedCount = 0;
                    int locationCount = 0;
                    lock (syncLock)
                    {
                        da.GetItemTypeCountAssignedToLocation(engine.CurrentElection.ID, removedItem.Type.ID,
                            engine.CurrentUser.Location.ID, removedItem.AssignedToLocation.ID, ref assignedCount, ref locationCount);
                    }
                    locationCount += engine.scanner.CountItemTypeInBag(removedItem);
                    uiMessages.Add("     ASSIGNED: " + assignedCount.ToString() + "         AT LOCATION: " + locationCount.ToString());
                }
            }
        }

        /// <summary>
        /// Uploads count as activity, so the inactivity timeout restarts after each one.
        /// </summary>
        private void Comm_OnUploadedEvent(object sender, EventArgs e)
        {
            ResetInactivityCounter();
        }

        /// <summary>
        /// Attached only while a data batch is processed or server updates are downloaded. Each
        /// detail record is saved under syncLock, and a reboot-worthy type raises the flag for the
        /// current comm pass to act on.
        /// </summary>
        private static void Comm_DownloadDetailTransactionEvent(DownloadDetailTransaction TransactionWrapper,
            object Tx, ref bool Success)
        {
            engine.ResetInactivityCounter();

            lock (syncLock)
            {
                // save transaction
                engine.da.SaveDownloadTransaction(TransactionWrapper, Tx, ref Success);
                // Once a reboot-worthy change is seen the flag stays set until the comm loop asks
                // for the reboot; only action, client profile and election data trigger it.
                if (engine.bootDueToDataChange == false)
                {
                    if (TransactionWrapper.ObjectType == "ActionTransaction" ||
                        TransactionWrapper.ObjectType == "ClientProfileTransaction" ||
                        TransactionWrapper.ObjectType == "ElectionTransaction")
                    {
                        engine.bootDueToDataChange = true;
                    }
                }
            }

            // Progress is the truncated ratio of processed to counted records; with 3 records the
            // percents are 33, 66 and 100, so an Update event fires on each record, while with
            // 1000 records it fires about every tenth.
            if (engine.busy)
            {
                engine.dataBatchFileRecordIndex++;
                int pct = (int)(((double)engine.dataBatchFileRecordIndex / (double)engine.dataBatchFileRecordCount) * 100);
                if (pct != engine.progressPercent)
                {
                    engine.progressPercent = pct;
                    engine.OnProgressEvent(MaterialTrackerEngine.ProgressOptions.Update);
                }
            }
        }

        private static PriorityOption ResolvePriorityOption(int option)
        {
            // For example, codes 1 gives UploadFirst, while 2, 0 or any unknown value gives
            // DownloadFirst.
            PriorityOption rv = PriorityOption.DownloadFirst;
            if (option == (int)PriorityOption.UploadFirst)
                rv = PriorityOption.UploadFirst;

            return rv;
        }

        /// <summary>
        /// S 1001 REGISTERED|True
        /// S 1001 LOCKOUT|False
        /// S 1001 ONLINE|True
        /// S 1001 GATEWAYVERSION|6.0.9.0
        /// S 1001 MAXDOWNLOADCOUNT|2500
        /// S 1001 DIAGNOSTICS|False
        /// S 1001 LOGFILE|False
        /// S 1001 REBOOT|False
        /// S 1001 DOWNLOAD|False
        /// S 1001 DOWNLOADDATA|False
        /// S 1001 PRIORITYCODE|2
        /// S 1004 UPDATES|True
        /// </summary>
        /// <param name="DeviceStatus"></param>
        /// <returns></returns>
        private static bool HandleDeviceStatusTransaction(DeviceStatusTransaction DeviceStatus)
        {
            // A null status is reported and treated as a failed registration without touching any
            // engine state.
            if (DeviceStatus == null)
            {
                engine.OnErrorEvent("HandleDeviceStatusTransaction(DeviceStatusTransaction DeviceStatus) null parameter: DeviceStatus is null.");
                return false;
            }

            // Registration follows the returned ID alone; an ID of 0 clears deviceRegistered even
            // if it was set before.
            bool success = DeviceStatus.ID > 0;

            // if DeviceStatus.ID == 0, we will only know after downloading the device status transactions
            engine.deviceRegistered = success;

            engine.deviceLocked = DeviceStatus.Lockout;
            engine.deviceCommPriority = ResolvePriorityOption(DeviceStatus.PriorityCode);
            engine.Comm.CFG.MaxDownloadCount = DeviceStatus.MaxDownloadCount;
            if (engine.Comm.CFG.GatewayVersion == null && DeviceStatus.GatewayVersion != null)
            {
                engine.Comm.CFG.GatewayVersion = new Version(DeviceStatus.GatewayVersion);
            }
            else if (engine.Comm.CFG.GatewayVersion == null)
            {
                engine.Comm.CFG.GatewayVersion = new Version("1.0.0.0");
            }

            /// 
            /// inform the Gateway view about the status of the device's registration
            /// 
            engine.OnRegistrationEvent(DeviceStatus);

            /// 
            /// DeviceID has been brought back by the S 1001 REGISTERED message. Save it to configuration file
            /// 
            if (DeviceStatus.ID != engine.Comm.CFG.DeviceID)
            {
                engine.Comm.DeviceAccessLayer.SetLocalDeviceID(DeviceStatus.ID);
                engine.Comm.CFG.DeviceID = DeviceStatus.ID;
            }

            // Messages and lockout reach the GUI only while a user is logged in.
            if (DeviceStatus.Msg.Length > 0 && engine.CurrentUser != null)
            {
                engine.OnMessageEvent(DeviceStatus.Msg);
            }

            if (DeviceStatus.Lockout && engine.CurrentUser != null)
            {
                engine.OnLockoutEvent(DeviceStatus.Msg);
            }

            if (DeviceStatus.Reboot)
            {
                // With a user logged in, a nonempty message was already raised above, so it is
                // raised here only when nobody is logged in.
                if (engine.CurrentUser == null) engine.OnMessageEvent(DeviceStatus.Msg);
                engine.OnRebootEvent(DeviceStatus.Msg);
            }

            if (DeviceStatus.Download)
            {
                try
                {
                    // The download order is passed on as the command "X <ESN> DOWNLOAD <server
                    // address>", then the comm thread waits one second.
                    ProcessCommunicator pc = new ProcessCommunicator();
                    pc.SendToServer("X " + engine.Comm.CFG.DeviceESN + " DOWNLOAD " + engine.Comm.CFG.RestClientBaseAddress);
                    Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    engine.OnErrorEvent("HandleDeviceStatusTransaction(DeviceStatusTransaction DeviceStatus) error: " + ex.ToString());
                }
            }

            if (DeviceStatus.DownloadData)
            {
                // Show the circular progress indicator during data batch download
                try
                {
                    engine.progressMessage = "Downloading data...";
                    engine.progressPercent = 0;
                    engine.OnProgressEvent(MaterialTrackerEngine.ProgressOptions.Show);

                    // The returned flag is consumed later in the same pass by
                    // HandleDeviceThatIsRegistered, which runs only while the device is
                    // registered.
                    engine.dataBatchFileExists = engine.Comm.DownloadDataBatchFile(ref dataBatchFileName);

                    engine.OnProgressEvent(MaterialTrackerEngine.ProgressOptions.Hide);
                }
                catch (Exception ex)
                {
                    engine.OnErrorEvent("HandleDeviceStatusTransaction(DeviceStatusTransaction DeviceStatus) error: " + ex.ToString());
                }
            }

            return success;
        }
        #endregion private members

        #region engine tasks

        /// <summary>
        /// Engine Task Loop
        /// </summary>
        /// <param name="args"></param>
        private static void BackgroundTask(object args)
        {
            // The timer is stopped first so a slow tick cannot overlap the next one, then re-armed
            // for 50 s only when not shutting down.
            thrdTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            if (engine.ShuttingDown == false)
            {
                // With 50 s ticks, about 51 ticks without a reset, roughly 42 minutes, raise one
                // inactivity event, after which counting starts again from zero.
                bool stillActive = engine.IncrementInactivityCounter();
                if (stillActive == false)
                {
                    engine.OnInactivityEvent();
                }

                engine.OnStatusEvent(null);

                thrdTimer.Change(50000, 50000);
            }
            else
            {
                thrdTimer.Dispose();
            }
        }

        /// <summary>
        /// Runs on the comm thread every pass while registered; it applies a pending data batch
        /// first, then any diagnostics or log file upload ordered by the latest status.
        /// </summary>
        private void HandleDeviceThatIsRegistered(DeviceStatusTransaction StatusTransaction)
        {
            /// 
            /// Process device's data batch (if any)
            /// 
            if (engine.dataBatchFileExists == true)
            {
                // Show the circular progress indicator during data batch loading
                engine.progressMessage = "Updating";
                engine.progressPercent = 0;

                engine.OnProgressEvent(MaterialTrackerEngine.ProgressOptions.Show);
                engine.dataBatchFileRecordIndex = 0;
                // This record count is the denominator for the percent computed in
                // Comm_DownloadDetailTransactionEvent; the index restarts at 0 for each batch.
                engine.dataBatchFileRecordCount = engine.Comm.ProcessDataBatchFileCountRecords(dataBatchFileName);

                // The handler is attached only while the batch file is processed, so detail events
                // count toward the batch progress only during this step; it comes off even when
                // processing throws.
                engine.Comm.DownloadDetailTransactionEvent += new CommController.OnDownloadDetailTransaction(Comm_DownloadDetailTransactionEvent);
                try
                {
                    engine.Comm.ProcessDataBatchFile(dataBatchFileName);
                    /// delete after using
                    engine.Comm.DeleteDataBatchFile(dataBatchFileName);
                }
                finally
                {
                    /// must reset once loaded or it'll repeat and reboot
                    engine.dataBatchFileExists = false;
                    engine.Comm.DownloadDetailTransactionEvent -= new CommController.OnDownloadDetailTransaction(Comm_DownloadDetailTransactionEvent);
                    engine.OnProgressEvent(MaterialTrackerEngine.ProgressOptions.Hide);
                }
            }

            /// 
            /// Take action if the server ordered it:
            /// CurrentTransaction.UploadDiagnostics
            /// CurrentTransaction.UploadLogfile
            ///
            if (StatusTransaction.UploadDiagnostics == true)
            {
                // This call may also set diagnosticsUploaded from the upload result.
                engine.UploadDiagnosticsData();
            }

            if (StatusTransaction.UploadLogfile == true)
            {
                engine.Comm.UploadLogfile(engine.Comm.CFG.LocalLogfile);
            }
        }

        private static bool UploadTransactions(bool ServerUpdatesExists, ref int QueuedCount)
        {
            // Upload is attempted only when registered, online and not locked; otherwise
            // QueuedCount keeps its value and still decides the result.
            bool success = true;

            if (engine.deviceRegistered && engine.deviceOnline && !engine.deviceLocked)
            {
                engine.Comm.UploadTransactions(ServerUpdatesExists, syncLock, ref QueuedCount);
            }

            // Anything left queued makes the result false and marks the queue dirty; for example
            // 10 queued and all posted gives true, while 3 left gives false.
            if (QueuedCount > 0)
            {
                success = false;

                lock (syncLock)
                {
                    engine.transactionQueueDirty = true;
                }
            }

            return success;
        }

        private static void BackgroundCommTask(object args)
        {
            // Each pass starts with a 20 s schedule; only a pass that still has updates or queued
            // work and a clean upload shortens it to 1 s.
            DeviceStatusTransaction StatusTransaction = new DeviceStatusTransaction();
            bool continueLoop = true;
            bool ServerUpdatesExists = false;
            int dueTime = 20000;
            int period = 20000;
            int QueuedCount = 0;

            // The timer is stopped during the pass and re-armed in finally, so passes never
            // overlap.
            thrdCommTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);

            try
            {
                // The flag marks what was queued since the last pass: this pass counts and posts the
                // queue, and a save while it runs or a transaction left unposted sets it again.
                lock (syncLock)
                {
                    engine.transactionQueueDirty = false;
                }
                // The status poll fills StatusTransaction and QueuedCount; a false result means
                // offline and skips the network steps below.
                engine.deviceOnline = engine.Comm.GetDeviceStatus(ref StatusTransaction, syncLock, ref QueuedCount);
                // Takes care of device registration event and ESN update
                if (engine.deviceOnline && !engine.DownloadInProgress)
                    HandleDeviceStatusTransaction(StatusTransaction);

                // deviceRegistered may have been set a moment ago by HandleDeviceStatusTransaction
                // in this same pass.
                if (engine.deviceRegistered)
                {
                    engine.HandleDeviceThatIsRegistered(StatusTransaction);
                }

                /// 
                /// 0 is the default but if communication controller or uper layer set this
                /// to a valid id, then allow communication.
                /// 
                if (engine.deviceOnline == false &&
                    engine.deviceRegistered == false &&
                    engine.Comm.CFG.DeviceID != 0)
                {
                    engine.deviceRegistered = true;
                }

                /// 
                /// When on the network do stuff...
                ///  
                if (engine.deviceRegistered && engine.deviceOnline == true)
                {
                    // The flag is forced to true even if the upload failed, so only the first
                    // online pass attempts diagnostics from here.
                    if (engine.diagnosticsUploaded == false)
                    {
                        /// 
                        /// Upload Diagnostic data after registration and initial download
                        /// 
                        engine.UploadDiagnosticsData();
                        engine.diagnosticsUploaded = true;
                    }

                    ServerUpdatesExists = StatusTransaction.Updates;

                    /// 
                    /// If uploads have priority and transactions are queued, upload them before receiving updates
                    /// 
                    if (engine.deviceCommPriority == PriorityOption.UploadFirst && QueuedCount > 0)
                    {
                        // False is passed for server updates because the download step has not run
                        // yet in this pass.
                        continueLoop = MaterialTrackerEngine.UploadTransactions(false, ref QueuedCount);
                    }

                    if (ServerUpdatesExists)
                    {
                        engine.Comm.DownloadDetailTransactionEvent += new CommController.OnDownloadDetailTransaction(Comm_DownloadDetailTransactionEvent);
                        // Downloads repeat while the server reports more updates; UploadFirst
                        // breaks out as soon as new local transactions are queued. The handler
                        // comes off even when a download throws.
                        try
                        {
                            // Each DownloadUpdates call reports whether the server still has more,
                            // and counts as activity for the inactivity timer.
                            while (ServerUpdatesExists)
                            {
                                ServerUpdatesExists = engine.Comm.DownloadUpdates();
                                engine.ResetInactivityCounter();

                                /// 
                                /// if PriorityOption.Upload and we're transactionQueueDirty, then break out so we can upload
                                /// otherwise we will indefinitely download till it closes up
                                /// 
                                if (engine.transactionQueueDirty && engine.deviceCommPriority == PriorityOption.UploadFirst)
                                    break;
                            }
                        }
                        finally
                        {
                            engine.Comm.DownloadDetailTransactionEvent -= new CommController.OnDownloadDetailTransaction(Comm_DownloadDetailTransactionEvent);
                        }
                    }

                    // Whatever remains queued is uploaded after downloading; ServerUpdatesExists
                    // stays true if the loop broke early for UploadFirst.
                    if (QueuedCount > 0)
                    {
                        continueLoop = MaterialTrackerEngine.UploadTransactions(ServerUpdatesExists, ref QueuedCount);
                    }

                    /// 
                    /// If one or more of the three processes (server items version, server actions configuration, server user profile) 
                    /// requested an immediate reboot because the requests cached in the DAL are
                    /// currently in use by the system, at this point those requests are replayed.
                    /// 
                    if (engine.bootDueToDataChange)
                    {
                        engine.OnMessageEvent("The system received data updates that require a reboot. Press OK to reboot now.");
                        engine.OnRebootEvent(string.Empty);
                        engine.bootDueToDataChange = false;
                    }

                    // For example, updates still pending with a clean upload re-arm at 1 s, while
                    // a failed upload leaves continueLoop false and keeps 20 s.
                    if (((ServerUpdatesExists || engine.transactionQueueDirty) & continueLoop))
                    {
                        dueTime = 1000;
                        period = 1000;
                    }
                }

                GC.Collect();
            }
            catch (Exception ex)
            {
                //
                // handle background thread terminations outside of the driver's context
                // 
                engine.deviceOnline = false;
                engine.OnErrorEvent("BackgroundCommTask(object args) error: " + ex.ToString());
            }
            finally
            {
                try
                {
                    // During shutdown the timer is disposed and nulled, so PauseTask and
                    // ResumeTask then skip it.
                    if (engine.ShuttingDown == false)
                    {
                        thrdCommTimer.Change(dueTime, period);
                    }
                    else
                    {
                        thrdCommTimer.Dispose();
                        thrdCommTimer = null;
                    }
                }
                catch (Exception ex)
                {
                    engine.OnErrorEvent("BackgroundCommTask(object args) error inside finally block: " + ex.ToString());
                }
            }
        }

        private void UploadDiagnosticsData()
        {
            // With no user logged in the diagnostics upload is sent with user ID 0.
            int UserID = 0;
            if (engine.CurrentUser != null) UserID = engine.CurrentUser.ID;
            engine.diagnosticsUploaded = engine.Comm.UploadDiagnostics(UserID, engine.mtVersion);
        }

        /// <summary>
        /// Status handle when user is present at the device
        /// </summary>
        /// <returns></returns>
        private bool IncrementInactivityCounter()
        {
            // Returns false only on the tick that finds the counter at 50, and resets it to 0 on
            // that tick.
            bool rv = true;
            lock (inactivityLock)
            {
                if (inactivityCounter == 50)
                {
                    inactivityCounter = 0;
                    rv = false;
                }
                else
                {
                    inactivityCounter++;
                }
            }

            return rv;
        }

        /// <summary>
        /// Resets the inactivity counter
        /// </summary>
        public void ResetInactivityCounter()
        {
            lock (inactivityLock)
            {
                inactivityCounter = 0;
            }
        }

        public void StartTask(bool Resident)
        {
            // The comm task starts first at 2 s, the background task at 10 s.
            this.StartCommunicationTask();

            this.StartBackgroundTask();
        }

        private void StartBackgroundTask()
        {
            // The period is given here, but each callback also stops and re-arms the timer itself.
            thrdTimer = new System.Threading.Timer(new TimerCallback(MaterialTrackerEngine.BackgroundTask), this, 10000, 50000);
        }

        private void StartCommunicationTask()
        {
            // The initial 5 s period applies only until the first pass, which sets its own 20 s or
            // 1 s schedule in finally.
            thrdCommTimer = new System.Threading.Timer(new TimerCallback(MaterialTrackerEngine.BackgroundCommTask), this, 2000, 5000);
        }

        public bool ShuttingDown
        {
            get { return shuttingDown; }
        }
        
        /// <summary>
        /// Stops both timers without disposing them; a comm pass already running re-arms its timer
        /// in its finally block.
        /// </summary>
        public void PauseTask()
        {
            try
            {
                if (thrdTimer != null)
                {
                    thrdTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                if (thrdCommTimer != null)
                {
                    thrdCommTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }
            }
            catch (Exception ex)
            {
                engine.OnErrorEvent("PauseTask() error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Restarts the background task at 10 s then every 50 s, and the comm task after 5 s; each
        /// comm pass then picks its own interval.
        /// </summary>
        public void ResumeTask()
        {
            try
            {
                if (thrdTimer != null)
                {
                    thrdTimer.Change(10000, 50000);
                }

                if (thrdCommTimer != null)
                {
                    thrdCommTimer.Change(5000, 5000);
                }
            }
            catch (Exception ex)
            {
                engine.OnErrorEvent("ResumeTask() error: " + ex.ToString());
            }
        }

        #endregion engine tasks

        #region public static members
        
        /// <summary>
        /// Always returns the single engine built at type initialization.
        /// </summary>
        public static MaterialTrackerEngine Instance()
        {
            return engine;
        }

        #endregion public static members
    }
}
