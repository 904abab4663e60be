/*
 * Moves data between a device's local store (IDeviceDAL) and a server (IRestClient). Both
 * collaborators can be injected with the Set methods or loaded by reflection through
 * InitiateCommController, using names read from CFG. That has to happen before any upload or
 * download, because those methods use the fields directly. Uploading drains the local queue one
 * record at a time and deletes each record only after the server accepts it. Downloading pulls
 * DownloadDetail records, builds an entity object from each one's type name and JSON, and hands it
 * to the DownloadDetailTransactionEvent subscriber, whose success flag decides whether the record
 * is deleted on the server. Batch files give a line-based route to the same event.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Reflection;
using System.Threading;

using Newtonsoft.Json;

using MelraVia.MT.Entity;
using MelraVia.MT.Interfaces;

namespace MelraVia.MT.Communication
{
    public class CommController
    {
        #region MemberVars

        /// <summary>
        /// Created eagerly, so CFG is never null, and callers set its values in place before
        /// loading.
        /// </summary>
        private CommConfiguration cfg = new CommConfiguration();

        /// <summary>
        /// The LoadDAL catch block checks which of these reflection results is still null to tell
        /// which loading step failed.
        /// </summary>
        private Assembly DALAsm;
        private Module DALModule;
        private Type DALType;
        private IDeviceDAL DeviceDAL;

        private Assembly WEBAsm;
        private Module WEBModule;
        private Type WEBType;
        private IRestClient RestClient;

        /// <summary>
        /// Found from a compiled-in entity type. EntityModule is then used to resolve the
        /// ObjectType names of downloaded records.
        /// </summary>
        private Assembly EntityAsm;
        private Module EntityModule;
        private Type EntityType;

        #endregion MemberVars

        #region Properties

        public CommConfiguration CFG { get { return this.cfg; } }
        public IDeviceDAL DeviceAccessLayer { get { return this.DeviceDAL; } }

        #endregion Properties

        #region Events

        /// <summary>
        /// The subscriber gets the record wrapper and the populated entity. It sets Success to true
        /// to mark the record as processed; leaving it false stops the current download batch.
        /// </summary>
        public delegate void OnDownloadDetailTransaction(
            DownloadDetailTransaction TransactionWrapper,
            object Tx,
            ref bool Success
        );
        public event OnDownloadDetailTransaction DownloadDetailTransactionEvent;

        public delegate void OnUploadedHandler(object sender, EventArgs e);
        /// <summary>
        /// Raised with a null sender and null args after each uploaded record has been removed from
        /// the local queue.
        /// </summary>
        public event OnUploadedHandler OnUploadedEvent;

        #endregion Events

        /// <summary>
        /// Each value selects exactly one step, so a full start-up means one call per section, with
        /// the data-access and REST sections first.
        /// </summary>
        public enum InitiateSections
        {
            DataAccessLayerSection = 1,
            RESTLayerSection = 2,
            SendCachedMessages = 3,
            DeviceStatus = 4
        }

        #region Methods

        public void InitiateCommController(InitiateSections InitiateSection)
        {
            if (InitiateSection == InitiateSections.DataAccessLayerSection)
            {
                LoadDAL();
            }

            if (InitiateSection == InitiateSections.RESTLayerSection)
            {
                LoadREST();
            }

            // The counts filled in by the two helpers below are thrown away. Each helper gets a
            // fresh lock object, so these calls don't synchronise with other users of the DAL.
            int queuedCount = 0;
            if (InitiateSection == InitiateSections.SendCachedMessages)
            {
                UploadTransactions(false, new object(), ref queuedCount);
            }

            if (InitiateSection == InitiateSections.DeviceStatus)
            {
                DeviceStatusTransaction status = new DeviceStatusTransaction();
                GetDeviceStatus(ref status, new object(), ref queuedCount);
            }
        }

        /// <summary>
        /// A client set here makes LoadREST skip reflection entirely, because LoadREST only builds
        /// a client when none exists. In that case the caller must set the base address itself.
        /// </summary>
        public void SetRestClient(IRestClient client)
        {
            this.RestClient = client;
        }

        public void SetDeviceDAL(IDeviceDAL dal)
        {
            this.DeviceDAL = dal;
        }

        private void LoadREST()
        {
            try
            {
                if (RestClient == null)
                {
                    WEBAsm = Assembly.LoadFrom(this.cfg.RestClientAssemblyName);

                    // The class is searched only in the assembly's first module. If the name isn't
                    // found, GetType returns null and Activator.CreateInstance throws.
                    WEBModule = WEBAsm.GetModules()[0];
                    WEBType = WEBModule.GetType(this.cfg.RestClientClassTypName);

                    RestClient = (IRestClient)Activator.CreateInstance(WEBType);

                    RestClient.SetBaseAddress(this.cfg.RestClientBaseAddress);
                }
            }
            catch (System.Exception e)
            {
                System.Console.WriteLine(e.ToString());
                throw;
            }
        }

        private void LoadDAL()
        {
            try
            {
                if (DeviceDAL == null)
                {
                    DALAsm = Assembly.LoadFrom(this.cfg.DeviceDALAssemblyName);

                    DALModule = DALAsm.GetModules()[0];
                    DALType = DALModule.GetType(this.cfg.DeviceDALClassTypName);

                    DeviceDAL = (IDeviceDAL)Activator.CreateInstance(DALType);

                    DeviceDAL.SetConnectionString(this.cfg.DeviceDALConnectString);
                }
            }
            catch (Exception ex)
            {
                // Checked in loading order, so the first field still null names the step that
                // failed. For example, an assembly that loaded but doesn't contain the class
                // leaves DALType null, and the message then adds the module and class name. If all
                // three are set, the failure came from creating, casting or configuring the
                // instance, and the original exception is rethrown.
                if (DALAsm == null)
                {
                    throw new ApplicationException("DALAsm is null. DeviceDALAssemblyName = "
                        + this.cfg.DeviceDALAssemblyName, ex);
                }

                if (DALModule == null)
                {
                    throw new ApplicationException("DALModule is null. DeviceDALAssemblyName = "
                        + this.cfg.DeviceDALAssemblyName, ex);
                }

                if (DALType == null)
                {
                    throw new ApplicationException("DALType is null. DeviceDALAssemblyName = "
                        + this.cfg.DeviceDALAssemblyName + "; DALModule = " + DALModule.Name
                        + "; DeviceDALClassTypName = " + this.cfg.DeviceDALClassTypName, ex);
                }

                throw;
            }
        }

        private void LoadEntityAssembly()
        {
            try
            {
                // Cached entity fields are cleared first, so every call resolves the assembly
                // again.
                if (EntityAsm != null)
                {
                    EntityType = null;
                    EntityModule = null;
                    EntityAsm = null;
                }

                if (EntityAsm == null)
                {
                    EntityAsm = Assembly.GetAssembly(typeof(MelraVia.MT.Entity.User));
                    EntityModule = EntityAsm.GetModules()[0];
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the queue size under syncLock, then repeatedly fetches the next record, sends it
        /// and deletes it. It returns the number sent so far at the first rejected send or failed
        /// delete, and exceptions from sending propagate. QueuedCount goes back to the caller,
        /// counting down with each success. Example: with 3 queued and the second send rejected, it
        /// returns 1 and QueuedCount is 2.
        /// </summary>
        public int UploadTransactions(
            bool ServerUpdatesExist,
            object syncLock,
            ref int QueuedCount)
        {
            int TxCount = 0;
            TxQueueRecord tx = null;

            lock (syncLock)
            {
                QueuedCount = this.DeviceDAL.GetTransactionCountFromQueue();
            }

            #region Send transactions loop

            while (QueuedCount > 0)
            {
                // The lock covers only DAL calls, not the network send, so other threads holding
                // the same syncLock can use the DAL while a record is in flight.
                lock (syncLock)
                {
                    tx = DeviceDAL.GetNextTransactionFromQueue();
                }

                if (TransferTransactions(tx, ServerUpdatesExist))
                {
                    lock (syncLock)
                    {
                        // A record is deleted only after the server accepted it, so a failure
                        // leaves it at the head of the queue for the next run.
                        if (DeviceDAL.DeleteTransactionFromQueue(tx.ID))
                        {
                            TxCount++;
                            QueuedCount -= 1;
                        }
                        else
                        {
                            return TxCount;
                        }
                    }
                }
                else
                {
                    return TxCount;
                }

                if (OnUploadedEvent != null)
                {
                    OnUploadedEvent(null, null);
                }
            }

            #endregion Send transactions loop

            return TxCount;
        }

        /// <summary>
        /// Routes by Action: 0 or more is an item transaction and -1 is a log entry. Any other
        /// negative value counts as sent without contacting the server, so UploadTransactions
        /// deletes it from the queue.
        /// </summary>
        public bool TransferTransactions(TxQueueRecord tx, bool ReceivedUpdatesFromServer)
        {
            bool ok = false;

            try
            {
                if (tx.Action >= 0)
                {
                    ok = TransferDeviceTransaction(tx, ReceivedUpdatesFromServer);
                }
                else if (tx.Action == -1)
                {
                    ok = TransferDeviceLogTransaction(tx);
                }
                else
                {
                    ok = true;
                }
            }
            catch
            {
                throw;
            }

            return ok;
        }

        /// <summary>
        /// tx.Data holds a JSON Item, which is reduced to an AssetTransaction that carries only the
        /// IDs of referenced parent, location and status objects. A missing reference leaves that
        /// field at its default.
        /// </summary>
        private bool TransferDeviceTransaction(TxQueueRecord tx, bool ReceivedUpdatesFromServer)
        {
            bool ok = false;

            try
            {
                AssetTransaction ast = new AssetTransaction();
                Item itm = new Item();

                JsonConvert.PopulateObject(tx.Data, itm);

                #region scaled down transaction for posting (json serialization)

                ast.DeviceID = this.cfg.DeviceID;
                ast.UserID = tx.UID;
                ast.ActionID = tx.Action;
                ast.CreatedOn = tx.CreatedOn;
                ast.Data = SerializeChangedItemAttributes(itm);
                ast.ElectionID = itm.ElectionID;
                if (itm.Parent != null)
                    ast.ParentID = itm.Parent.ID;
                ast.ItemID = itm.ID;
                if (itm.AssignedToLocation != null)
                    ast.AssignedToLocation = itm.AssignedToLocation.ID;
                if (itm.CurrentLocation != null)
                    ast.PhysicalLocation = itm.CurrentLocation.ID;
                if (itm.CurrentStatus != null)
                    ast.StatusID = itm.CurrentStatus.ID;
                ast.Seal1 = itm.Seal1;
                ast.Seal2 = itm.Seal2;
                ast.Seal3 = itm.Seal3;
                ast.Seal4 = itm.Seal4;
                ast.ScanDate = itm.LastScan;
                ast.VerifyDate = itm.VerifyDate;

                string txJson = JsonConvert.SerializeObject(ast);

                #endregion scaled down transaction for posting

                // The local item is updated before posting, so this write stays even if the post
                // below fails.
                if (ReceivedUpdatesFromServer == true)
                {
                    this.DeviceDAL.UpdateItem(itm);
                }

                // Any non-empty reply counts as accepted here. Diagnostics, log files and the
                // download flag use the opposite rule and treat an empty reply as success.
                if (this.RestClient.WriteServer(
                    "DeviceTransaction",
                    txJson
                    ) != string.Empty)
                {
                    ok = true;
                }
            }
            catch
            {
                throw;
            }

            return ok;
        }

        /// <summary>
        /// Only attributes that are both not IsLocal and IsDirty are sent. The result is
        /// "ATTRIBUTES=" followed by a JSON array, or an empty string when Attributes is null or
        /// empty or nothing qualifies. Example: three attributes with one dirty, non-local one give
        /// an array of one.
        /// </summary>
        private string SerializeChangedItemAttributes(Item itm)
        {
            string json = string.Empty;
            List<ItemAttributeTransaction> ItemAttributeTransactionList = null;

            if (itm.Attributes != null)
            {
                if (itm.Attributes.Count > 0)
                {
                    ItemAttributeTransactionList = new List<ItemAttributeTransaction>();

                    foreach (ItemAttribute attr in itm.Attributes)
                    {
                        if (!attr.IsLocal && attr.IsDirty)
                        {
                            ItemAttributeTransaction temp = new ItemAttributeTransaction()
                            {
                                ID = attr.ID,
                                ItemID = itm.ID,
                                Value = attr.Value
                            };

                            // Move locations are filled only when the item has a current location:
                            // "from" is the location the server knows, and "to" is the current
                            // one.
                            if (itm.CurrentLocation != null)
                            {
                                temp.MoveFromLocation = itm.CurrenLocationKnownToServer;
                                temp.MoveToLocation = itm.CurrentLocation.ID;
                            }

                            ItemAttributeTransactionList.Add(temp);
                        }
                    }

                    if (ItemAttributeTransactionList.Count > 0)
                    {
                        json = "ATTRIBUTES=" + JsonConvert.SerializeObject(ItemAttributeTransactionList);
                        ItemAttributeTransactionList.Clear();
                    }
                }
            }

            return json;
        }

        /// <summary>
        /// Posts the queued text as a LogType 1 entry. The server has to reply with the JSON string
        /// "OK", quotes included. Any other reply is thrown with the reply as the message, so
        /// UploadTransactions stops by exception rather than by a false return.
        /// </summary>
        private bool TransferDeviceLogTransaction(TxQueueRecord tx)
        {
            bool ok = false;

            try
            {
                string txJson = string.Empty;
                string json = string.Empty;

                // Build Transaction
                txJson = JsonConvert.SerializeObject(new LogTransaction()
                {
                    Timestamp = tx.CreatedOn,
                    LogType = 1,
                    Description = tx.Data,
                    DeviceID = this.cfg.DeviceID,
                    UserID = tx.UID
                });

                json = RestClient.WriteServer("DeviceLog", txJson);

                if (json == "\"OK\"")
                {
                    ok = true;
                }
                else
                {
                    throw new System.Exception(json);
                }
            }
            catch
            {
                throw;
            }

            return ok;
        }

        /// <summary>
        /// Counts the queue under the lock, then queries DeviceRegistration for this device with
        /// its ESN and queue count, and fills tx from the reply. Exceptions from the query and
        /// parsing are swallowed, but an exception from the DAL count is not, because that call
        /// sits outside the try.
        /// </summary>
        public bool GetDeviceStatus(ref DeviceStatusTransaction tx, object syncLock, ref int QueuedCount)
        {
            bool ok = false;

            lock (syncLock)
            {
                QueuedCount = 0;
                QueuedCount = DeviceDAL.GetTransactionCountFromQueue();
            }

            try
            {
                string response = this.RestClient.QueryServer(
                    "DeviceRegistration",
                    this.cfg.DeviceID.ToString(),
                    "ESN=" + this.cfg.DeviceESN + "&QueueCount=" + QueuedCount.ToString()
                    );

                ok = response != string.Empty && response != null;
                if (ok)
                {
                    JsonConvert.PopulateObject(response, tx);
                }
            }
            catch
            {
            }

            return ok;
        }

        /// <summary>
        /// An empty reply or the literal text "null" means nothing is pending. Exceptions from the
        /// client propagate.
        /// </summary>
        public bool CheckForUpdates()
        {
            string json = this.RestClient.QueryServer(
                "DownloadSummary",
                this.cfg.DeviceID.ToString(),
                string.Empty
                );

            return json != string.Empty && json != "null";
        }

        /// <summary>
        /// Returns true when the caller should call again, meaning the server still has updates and
        /// no record failed.
        /// </summary>
        public bool DownloadUpdates()
        {
            bool ok = true;
            bool reportSuccess = false;
            bool downloadMore = false;
            bool processingError = false;
            object obj;
            string json = string.Empty;
            string parameters;
            int readableDownloadCount;
            string recordList = string.Empty;
            List<DownloadDetailTransaction> updateTxList = new List<DownloadDetailTransaction>();

            // Gateways at revision 16 or higher take a Max parameter and return a JSON array;
            // older ones return one object per call. Example: with MaxDownloadCount 0, the config
            // is changed to 100 and the query sends "Max=100".
            if (this.cfg.GatewayVersion.Revision >= 16)
            {
                if (this.cfg.MaxDownloadCount <= 1)
                {
                    this.cfg.MaxDownloadCount = 100;
                }

                readableDownloadCount = this.cfg.MaxDownloadCount;
                parameters = "Max=" + readableDownloadCount;
            }
            else
            {
                readableDownloadCount = 1;
                parameters = string.Empty;
            }

            try
            {
                json = this.RestClient.QueryServer(
                    "DownloadDetail",
                    this.cfg.DeviceID.ToString(),
                    parameters
                    );

                // With nothing to fetch, updateTxList stays empty, so the single-mode detail
                // delete below is skipped.
                if (json == string.Empty || json == "null")
                {
                    downloadMore = false;
                    ok = true;
                }
                else
                {
                    if (EntityAsm == null)
                    {
                        LoadEntityAssembly();
                    }

                    // Single mode fills one object from the reply, while batch mode fills the list
                    // from a JSON array; the capacity only presizes the list.
                    if (readableDownloadCount == 1)
                    {
                        updateTxList = new List<DownloadDetailTransaction>();
                        updateTxList.Add(new DownloadDetailTransaction());

                        JsonConvert.PopulateObject(json, updateTxList[0]);
                    }
                    else
                    {
                        updateTxList = new List<DownloadDetailTransaction>(readableDownloadCount);
                        JsonConvert.PopulateObject(json, updateTxList);
                    }

                    int dx = 0;
                    foreach (DownloadDetailTransaction dt in updateTxList)
                    {
                        // A null entry ends the loop.
                        if (dt == null)
                        {
                            break;
                        }

                        dx++;

                        // ObjectType must name a class in the MelraVia.MT.Entity namespace of the
                        // assembly loaded above.
                        EntityType = EntityModule.GetType("MelraVia.MT.Entity." + dt.ObjectType);
                        obj = Activator.CreateInstance(EntityType);

                        JsonConvert.PopulateObject(dt.Data, obj);

                        // With no subscriber, records are built but neither reported nor flagged,
                        // so nothing is added to recordList and no error stops the batch.
                        if (DownloadDetailTransactionEvent != null)
                        {
                            reportSuccess = false;

                            DownloadDetailTransactionEvent(dt, obj, ref reportSuccess);

                            // Successes build a pipe-prefixed ID list; IDs 5 and 7 give "|5|7".
                            // The first failure ends the loop, and the successes collected before
                            // it are still deleted below.
                            if (reportSuccess)
                            {
                                recordList = recordList + "|" + dt.ID.ToString();
                            }
                            else
                            {
                                processingError = true;
                                downloadMore = true;
                            }

                            obj = null;

                            if (downloadMore)
                            {
                                break;
                            }
                        }
                    }
                }

                // Delete the processed Update batch
                if (!processingError)
                {
                    // Single mode deletes its one detail record by ID, then the summary. ok stays
                    // true on every path that reaches here, so the summary delete runs whenever no
                    // record failed, whether in single or batch mode and even after an empty
                    // reply.
                    if (parameters == string.Empty && updateTxList.Count == 1)
                    {
                        json = DeleteDownloadEntity("DownloadDetail", updateTxList[0].ID.ToString(), string.Empty);
                    }

                    if ((parameters == string.Empty && updateTxList.Count == 1) || ok)
                    {
                        json = DeleteDownloadEntity("DownloadSummary", cfg.DeviceID.ToString(), string.Empty);
                    }
                }

                // Batch mode deletes all successful records in one call with ID "0" and the pipe
                // list. This runs even after a failure, so records already applied aren't
                // downloaded again.
                if (parameters != string.Empty && recordList.Length > 0)
                {
                    json = RestClient.DeleteEntity("DownloadDetail", "0", "recordlist=" + recordList);
                }

                // Replaces the downloadMore set in the loop, so a failed record makes this call
                // return false.
                downloadMore = CheckForUpdates() && !processingError;
            }
            catch
            {
                downloadMore = false;
                throw;
            }
            finally
            {
                // Runs on both success and failure.
                System.GC.Collect(); // force garbage collection;
            }

            return downloadMore;
        }

        /// <summary>
        /// Removes every lowercase "api" from the base address and appends "home/Delete" plus the
        /// entity name and ID. It then sends a GET with a 30-second timeout and returns the
        /// response body.
        /// </summary>
        public string DeleteDownloadEntity(string EntityName, string EntityID, string EntityParameters)
        {
            string retVal = string.Empty;

            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(
                    this.cfg.RestClientBaseAddress.Replace("api", "") + "home/Delete" + EntityName + "/" + EntityID
                    );
                request.Timeout = 30000;

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream responseStream = response.GetResponseStream();
                StreamReader reader = new StreamReader(responseStream);

                retVal = reader.ReadToEnd();

                reader.Dispose();
                responseStream.Dispose();
                response.Close();
            }
            catch
            {
                throw;
            }

            return retVal;
        }

        /// <summary>
        /// Sends the device's environment and versions to DeviceRegistration. Here an empty reply
        /// means success.
        /// </summary>
        public bool UploadDiagnostics(int UserID, string MaterialTrackerVersion)
        {
            bool ok = false;

            #region Object definition

            DiagnosticTransaction diag = null;

            #endregion Object definition

            try
            {
                diag = new DiagnosticTransaction();

                diag.AppLoaderVersion = this.cfg.ApploaderVersion;
                diag.CurrentUser = UserID;
                diag.DB = this.cfg.SQLEngineName;
                diag.DBVersion = this.cfg.SQLEngineVersion;
                diag.DeviceID = this.cfg.DeviceID;
                diag.MTDBVersion = this.cfg.MTDBVersion;
                diag.MTVersion = MaterialTrackerVersion;
                diag.Name = "-";
                diag.OSVersion = this.cfg.OSVersion;
                diag.ServerURI = this.cfg.RestClientBaseAddress;
                diag.OS = this.cfg.OSName;

                if (this.RestClient.WriteServer(
                    "DeviceRegistration",
                    JsonConvert.SerializeObject(diag)
                    ) == string.Empty)
                {
                    ok = true;
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                if (diag != null)
                {
                    diag = null;
                }
            }

            return ok;
        }

        /// <summary>
        /// Reads the whole file with its line ends normalised to CRLF and posts it, naming it from
        /// the device ID, the ESN and the local time. Example: device 12 with ESN AB gives
        /// "ID12_ESNAB_" followed by yyMMdd_HHmmss. The local file is deleted only when the
        /// server's reply is empty.
        /// </summary>
        public bool UploadLogfile(string LogFilename)
        {
            bool ok = false;
            string logCont = string.Empty;
            string DeviceIDWithESN = string.Empty;

            try
            {
                DeviceIDWithESN = "ID" + this.cfg.DeviceID.ToString() + "_ESN" + this.cfg.DeviceESN + "_" + System.DateTime.Now.ToString("yyMMdd_HHmmss");

                using (StreamReader sr = new StreamReader(LogFilename))
                {
                    string line;

                    while ((line = sr.ReadLine()) != null)
                    {
                        logCont += line + "\r\n";
                    }
                }

                ok = this.RestClient.WriteServer(
                    "DeviceLog/PostLogFile?DeviceID=" + DeviceIDWithESN,
                    logCont
                    ) == string.Empty;


                if (ok)
                {
                    File.Delete(LogFilename);
                }
            }
            catch
            {
                throw;
            }

            return ok;
        }

        /// <summary>
        /// Sends the ESN, not the numeric ID, as DeviceID. Exceptions are swallowed and give false.
        /// </summary>
        public bool ClearDeviceDownloadFlag()
        {
            bool ok = false;

            try
            {
                ok = RestClient.WriteServer(
                    "DeviceTransaction/ClearDownloadFlag?DeviceID=" + this.cfg.DeviceESN,
                    string.Empty
                    ) == string.Empty;
            }
            catch
            {
            }

            return ok;
        }

        /// <summary>
        /// Upper-cases the base address and replaces "API" with the getfile path, then downloads to
        /// a ".cmp" file on the storage card. On success the filename passed by reference becomes
        /// the storage-card path without ".cmp"; for example, ESN X1 gives "\Storage
        /// Card\dd.X1.dat".
        /// </summary>
        public bool DownloadDataBatchFile(ref string filename)
        {
            filename = "dd." + this.cfg.DeviceESN + ".dat";

            string url =
                this.cfg.RestClientBaseAddress.ToUpper().Replace(
                    "API",
                    "Home/getfile/" + this.cfg.DeviceID + "/" + filename
                    );

            bool ok = RestClient.QueryServerDownloadFile(url, @"\Storage Card\" + filename + ".cmp");

            if (ok)
            {
                filename = @"\Storage Card\" + filename;
            }

            return ok;
        }

        /// <summary>
        /// Asks the server to delete the batch file through the download helper, which writes the
        /// reply to filename plus ".cmp". The local files are removed only if filename itself
        /// exists, and the result of the server call is returned either way.
        /// </summary>
        public bool DeleteDataBatchFile(string filename)
        {
            string url =
                this.cfg.RestClientBaseAddress.ToUpper().Replace(
                    "API",
                    "Home/DeleteDataBatchFile/" + this.cfg.DeviceID + "/dd." + this.cfg.DeviceESN + ".dat"
                    );

            bool ok = RestClient.QueryServerDownloadFile(url, filename + ".cmp");

            if (File.Exists(filename))
            {
                File.Delete(filename);
                File.Delete(filename + ".cmp");
            }

            return ok;
        }

        /// <summary>
        /// Resolves ObjectType inside the entity namespace, fills an instance from Data and raises
        /// the event. It returns false when there is no subscriber or the subscriber leaves the
        /// flag false. EntityModule must already be loaded.
        /// </summary>
        private bool ProcessSingleUpdate(DownloadDetailTransaction downloadDetailTransactionInstance)
        {
            bool ok = false;

            if (DownloadDetailTransactionEvent != null)
            {
                EntityType = EntityModule.GetType("MelraVia.MT.Entity." + downloadDetailTransactionInstance.ObjectType);
                object o = Activator.CreateInstance(EntityType);

                JsonConvert.PopulateObject(downloadDetailTransactionInstance.Data, o);

                DownloadDetailTransactionEvent(downloadDetailTransactionInstance, o, ref ok);

                o = null;
            }

            return ok;
        }

        /// <summary>
        /// Each line is "ID Cmd ObjectType {json}"; Data starts at the first brace so spaces inside
        /// the JSON survive. Blank lines are passed over. Stops at the first update not applied; an
        /// empty file returns false.
        /// </summary>
        public bool ProcessDataBatchFile(string FileName)
        {
            bool ok = false;

            FileInfo f = new FileInfo(FileName);
            string line = string.Empty;
            string[] parts;
            // One wrapper is reused for every line, and each line overwrites all four fields
            // before the event sees it.
            DownloadDetailTransaction dt = new DownloadDetailTransaction();

            if (EntityAsm == null)
            {
                LoadEntityAssembly();
            }

            using (FileStream fStream = File.OpenRead(f.FullName))
            {
                using (StreamReader sr = new StreamReader(fStream, System.Text.Encoding.UTF8))
                {
                    while (sr.EndOfStream == false)
                    {
                        line = sr.ReadLine();
                        if (line.Trim().Length == 0)
                        {
                            continue;
                        }

                        // Splits on single spaces and takes the first three tokens. Example: "42 1
                        // Item {\"ID\": 7}" gives ID 42, Cmd 1, ObjectType "Item" and Data
                        // "{\"ID\": 7}". A non-blank line without a brace makes Substring throw,
                        // since IndexOf returns -1.
                        parts = line.Split(' ');
                        dt.ID = Convert.ToInt32(parts[0]);
                        dt.Cmd = Convert.ToInt32(parts[1]);
                        dt.ObjectType = parts[2];
                        dt.Data = line.Substring(line.IndexOf('{'));

                        ok = ProcessSingleUpdate(dt);

                        if (ok == false)
                        {
                            break;
                        }
                    }

                    sr.Close();
                }
                fStream.Close();
            }

            return ok;
        }

        /// <summary>
        /// Counts every line, blank ones included, so the total can be higher than the number of
        /// records ProcessDataBatchFile applies.
        /// </summary>
        public int ProcessDataBatchFileCountRecords(string FileName)
        {
            int cx = 0;

            FileInfo f = new FileInfo(FileName);

            using (FileStream fStream = File.OpenRead(f.FullName))
            {
                using (StreamReader sr = new StreamReader(fStream, System.Text.Encoding.UTF8))
                {
                    while (sr.EndOfStream == false)
                    {
                        sr.ReadLine();
                        cx++;
                    }
                    sr.Close();
                }
                fStream.Close();
            }

            return cx;
        }

        #endregion Methods
    }
}
