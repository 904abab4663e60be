/*
 * Declares a data-access contract with three groups of members: a queue of pending transactions
 * keyed by an int ID, a connection-string setter, and lookups and updates over the entity types in
 * MelraVia.MT.Entity. The void Get methods take caller-created lists or objects, so results can
 * only come back by changing those arguments.
 */
using System;
using System.Collections.Generic;

namespace MelraVia.MT.Entity
{
    /// <summary>
    /// Signature for a logging callback that takes a method name and an error message; an instance
    /// is handed in through IDeviceDAL.SetLogger.
    /// </summary>
    public delegate void LogMessageHandler(string MethodName, string ErrorMessage);

    public interface IDeviceDAL
    {
        #region --- Transaction Queue ---

        bool AddTransactionToQueue(int Action, int UserID, string Data);
        int GetTransactionCountFromQueue();
        bool DeleteTransactionFromQueue(int txID);
        TxQueueRecord GetNextTransactionFromQueue();

        #endregion

        #region --- Generic ---
        void SetConnectionString(string ConnectionString);
        #endregion

        #region --- Local DAL ---
        bool GetDeviceConfiguration(DeviceConfiguration cfg);
        void GetElections(List<Election> ElectionList);
        /// <summary>
        /// Because User is passed by ref, an implementation can replace the caller's reference
        /// outright rather than only setting its fields.
        /// </summary>
        void GetUser(ref User UserInstance);
        void GetUserEvents(User UserInstance);
        void GetUserActions(User UserInstance);
        void GetLocationGroups(List<LocationGroup> LocationGroupList);
        void GetLocations(List<Location> LocationList, LocationGroup LocationGroupFilter, string FilterByName, int MaxRows);
        void GetStatuses(List<Status> StatusList);
        void GetItemGroups(List<ItemGroup> ItemGroupList);
        void GetItemAttributes(List<ItemAttribute> AttributeList);
        void GetItemTypes(List<ItemType> ItemTypeList);
        void GetItemAttributeValuesByItem(Item item, List<ItemAttribute> AttributeList);
        void GetActionStatusLocation(List<MelraViaAction> ActionList, List<Status> StatusList);
        void GetItemChildrenHavingDifferentLocation(Item ParentItem, List<Item> ItemList);
        void GetItemChildren(Item ParentItem, List<Item> ItemList);
        /// <summary>
        /// Both counts come back through the ref parameters, so callers must declare and initialise
        /// them before the call.
        /// </summary>
        void GetItemTypeCountAssignedToLocation(int ElectionID, int ItemTypeId, int ScanLocationID, int AssignLocationID, ref int AssignedCount, ref int AtLocationCount);
        /// <summary>
        /// LookupKey is typed object, so the interface does not fix what kind of key is accepted.
        /// </summary>
        Item LookupItem(object LookupKey, int ElectionID);
        Location LookupLocation(object LookupKey);
        bool HandleDownloadTransaction(DownloadDetailTransaction txWrapper, object txInstance);
        bool UpdateItem(Item ItemInstance);
        bool SetLocalDeviceID(int LocalDeviceID);
        void SetLogger(LogMessageHandler loggingHandle);
        #endregion

    }
}
