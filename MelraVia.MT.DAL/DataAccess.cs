/*
 * Wraps an IDeviceDAL data store with in-memory lists that cache elections, location groups,
 * locations, item types, item groups, attributes, statuses and items. Every method goes through
 * the dal field, so DataAccessLayer must be set before any other call. Load reads the device
 * configuration, and SetupData fills the reference lists; this has to happen before items or
 * locations are looked up, because their type, group and status references are resolved against
 * those lists. LookupItem and LookupLocation check the cache first, fetch from the store on a miss
 * and add the result. LookupUser resolves a user's locations through the same location cache.
 */
using System;
using MelraVia.MT.Entity;
using System.Collections.Generic;

namespace MelraVia.MT.DAL
{
    public class DataAccess : IDisposable
    {

        public List<Location> LocationsList
        {
            get { return locations; }
        }

        public List<Status> Statuses
        {
            get { return statuses; }
        }


        public List<Item> ItemsList
        {
            get { return items; }
        }

        public List<LocationGroup> LocationGroups
        {
            get { return locationGroups; }
        }

        public List<Election> Elections
        {
            get { return elections; }
        }


        void IDisposable.Dispose()
        {

        }

        /// <summary>
        /// Load replaces this with a new instance, so callers that kept the earlier reference still
        /// hold the earlier object.
        /// </summary>
        private DeviceConfiguration deviceConfigurationRecord = new DeviceConfiguration();

        public DeviceConfiguration DeviceConfigurationRecord
        {
            get
            {
                return deviceConfigurationRecord;
            }

        }



        // our local lists  are our data caches.
        private List<ItemType> itemTypes = new List<ItemType>();
        private List<ItemGroup> itemGroups = new List<ItemGroup>();
        private List<ItemAttribute> attributes = new List<ItemAttribute>();
        private List<Location> locations = new List<Location>();

        private List<Status> statuses = new List<Status>();

        /// <summary>
        /// Filled only on demand by LookupItem and not cleared by SetupData, so cached items
        /// outlive a reload of the reference lists.
        /// </summary>
        private List<Item> items = new List<Item>();

        private List<LocationGroup> locationGroups = new List<LocationGroup>();

        private List<Election> elections = new List<Election>();

        /// <summary>
        /// ID of the group whose locations are held in the locations list. After SetupData it is 0,
        /// so the next CacheLocationsByGroup call for any group whose ID is not 0 reloads.
        /// </summary>
        private int lastLocationGroupID = 0;

        public void Load()
        {
            if (deviceConfigurationRecord != null)
                deviceConfigurationRecord = null;

            deviceConfigurationRecord = new DeviceConfiguration();
            // The store fills the fresh record in place rather than returning one.
            dal.GetDeviceConfiguration(deviceConfigurationRecord);
        }

        private IDeviceDAL dal = null;


        public IDeviceDAL DataAccessLayer
        {
            get { return dal; }
            set { dal = value; }

        }

        public void SetupData()
        {
            elections.Clear();
            dal.GetElections(elections);

            // Locations depend on groups, so the location cache is emptied here along with them;
            // CacheLocationsByGroup fills it again, for any group.
            locationGroups.Clear();
            locations.Clear();
            lastLocationGroupID = 0;
            // Groups are read here so that CacheLocationsByGroup and LookupLocation can point each
            // location's Group at a cached group object.
            dal.GetLocationGroups(locationGroups);


            itemTypes.Clear();
            dal.GetItemTypes(itemTypes);

            itemGroups.Clear();
            dal.GetItemGroups(itemGroups);

            attributes.Clear();
            dal.GetItemAttributes(attributes);

            statuses.Clear();
            // Statuses must be loaded before SetItemDefaults, which falls back to status ID 1, and
            // before LookupUser passes this list to the store.
            dal.GetStatuses(statuses);

        }

        /// <summary>
        /// Caches the locations by group ID. Throws away last cached locations
        /// when the group changes or a refresh is requested.
        /// </summary>
        /// <param name="group">The group.</param>
        public void CacheLocationsByGroup(LocationGroup group, string FilterByName, int MaxRows, bool RefreshList)
        {
            // The data store is only read again when the group changes or a refresh is
            // requested; the same group with RefreshList false keeps the current list, even if
            // FilterByName or MaxRows differ.
            if ((lastLocationGroupID != group.ID) || (RefreshList))
            {
                locations.Clear();
                lastLocationGroupID = group.ID;
                dal.GetLocations(locations, group, FilterByName, MaxRows);

                foreach (Location itm in locations)
                {
                    if (itm.Loaded == false)
                    {
                        itm.Loaded = true;
                        // Find returns null when SetupData did not load a group with this ID, and
                        // Group then becomes null.
                        itm.Group = locationGroups.Find(x => x.ID == itm.Group.ID);
                    }

                }
            }

        }

        /// <summary>
        /// A string key is matched against STAG; any other key is unboxed as an int item ID, so a
        /// key of another type throws there, and a null key throws at GetType. On a cache miss the
        /// item is fetched from the store, and its parent is fetched and cached first when the
        /// parent ID is positive and not yet cached. The result is null when the store has no such
        /// item.
        /// </summary>
        public Item LookupItem(object key, int ElectionID)
        {
            Item cachedItem = null;
            if (key.GetType() == typeof(string))
            {
                cachedItem = items.Find(itm => itm.STAG.ToUpper() == (string)key);
            

            }
            else
            {
                cachedItem = items.Find(itm => itm.ID == (int)key);

            }
            if (cachedItem == null)
            {

                cachedItem = dal.LookupItem(key, ElectionID);
                if (cachedItem != null)
                {

                    if (cachedItem.Parent != null)
                        if (cachedItem.Parent.ID > 0)
                        {
                            Item cachedParentItem = items.Find(itm => itm.ID == cachedItem.Parent.ID);
                            if (cachedParentItem == null)
                            {
                                cachedParentItem = dal.LookupItem(cachedItem.Parent.ID, ElectionID);
                                if (cachedParentItem != null)
                                {
                                    SetItemDefaults(cachedParentItem);
                                    items.Add(cachedParentItem);
                                }
                            }
                        }

                    // Runs after the parent is added, so the Parent lookup inside SetItemDefaults
                    // finds the cached parent object.
                    SetItemDefaults(cachedItem);
                    items.Add(cachedItem);

                }
            }

            return cachedItem;

            }

        /// <summary>
        /// Uses the same string-or-int key dispatch as LookupItem, but compares STAG without
        /// changing case. A location fetched from the store keeps the store's Group object unless a
        /// group with that ID is cached, and is marked Loaded before it is cached.
        /// </summary>
        public Location LookupLocation(object key)
        {
            Location cachedItem = null;
            if (key.GetType() == typeof(string))
            {
                cachedItem = locations.Find(itm => itm.STAG == (string)key);

            }
            else
            {
                cachedItem = locations.Find(itm => itm.ID == (int)key);
               

            }
            if (cachedItem == null)
            {

                cachedItem = dal.LookupLocation(key);
                if (cachedItem != null)
                {
                    // update the group so it points to the list items.
                    if (locationGroups.Exists(x => x.ID == cachedItem.Group.ID))
                        cachedItem.Group = locationGroups.Find(x => x.ID == cachedItem.Group.ID);

                    cachedItem.Loaded = true;
                    locations.Add(cachedItem);

                }
            }

            return cachedItem;

        }

        /// <summary>
        /// Replaces an item's type, group, location, status and parent references with the cached
        /// objects that match each reference's ID, then loads the item's attribute values. Because
        /// Loaded is checked first, a second call does nothing. A type, group or parent ID of zero
        /// or less becomes null, while such a status ID falls back to status 1. Location references
        /// go through LookupLocation and can reach the store.
        /// </summary>
        private void SetItemDefaults(Item itm)
        {
            if (itm.Loaded == true)
                return;

            // update the type so it points to the list items.

            if (itm.Type.ID > 0)
                itm.Type = itemTypes.Find(x => x.ID == itm.Type.ID);
            else
                itm.Type = null;

            if (itm.Group.ID > 0)
                itm.Group = itemGroups.Find(x => x.ID == itm.Group.ID);
            else
                itm.Group = null;

            // Assigned to location

            if (itm.AssignedToLocation.ID > 0)
                itm.AssignedToLocation = LookupLocation(itm.AssignedToLocation.ID);
                

            if (itm.CurrentLocation.ID > 0)
                itm.CurrentLocation = LookupLocation(itm.CurrentLocation.ID);

            if (itm.CurrentStatus.ID > 0)
                itm.CurrentStatus = statuses.Find(x => x.ID == itm.CurrentStatus.ID);
            else //default for ok
                itm.CurrentStatus = statuses.Find(x => x.ID == 1);


            if (itm.Parent.ID > 0)
                itm.Parent = items.Find(x => x.ID == itm.Parent.ID);
            else
                itm.Parent = null;

            // Attributes start empty and are filled by the store using the shared attributes list.
            itm.Attributes = new List<ItemAttribute>();

            dal.GetItemAttributeValuesByItem(itm, attributes);

            // Set last, after every reference has been resolved.
            itm.Loaded = true;

        }


        public void SaveDownloadTransaction(DownloadDetailTransaction TransactionWrapper, object Tx, ref bool Success)
        {
            // The store's result becomes the caller's Success flag.
            Success = dal.HandleDownloadTransaction(TransactionWrapper, Tx);
        }

        /// <summary>
        /// The login name and password travel to the store inside a new User. GetUser takes it by
        /// reference and may replace it; a null result is returned with nothing else loaded.
        /// Otherwise events and actions are loaded, and the user's and each action's location
        /// references are swapped for cached locations.
        /// </summary>
        public User LookupUser(string loginName, string loginPassword)
        {
            User localUser = new User();
            localUser.LoginID  = loginName;
            localUser.Password = loginPassword;
            dal.GetUser(ref localUser);
            if (localUser != null)
            {
                dal.GetUserEvents(localUser);
                dal.GetUserActions(localUser);

                localUser.Location = LookupLocation(localUser.Location.ID);
                // Precinct is looked up from its own ID, so a location that is not found does not
                // stop the login here.
                localUser.Precinct = LookupLocation(localUser.Precinct.ID);

                dal.GetActionStatusLocation(localUser.Role.Actions,statuses);
                foreach (MelraViaAction action in localUser.Role.Actions)
                {
                    action.TargetLocation = LookupLocation(action.TargetLocation.ID);

                }
            }

            return localUser;

        }

        public void GetItemTypeCountAssignedToLocation(int ElectionID, int ItemTypeId, int ScanLocationID, int AssignLocationID,
                                                       ref int AssignedCount, ref int AtLocationCount)
        {
            // Passes straight through to the store, which writes both counts into the ref
            // parameters.
            dal.GetItemTypeCountAssignedToLocation(ElectionID, ItemTypeId, ScanLocationID, AssignLocationID, ref AssignedCount, ref AtLocationCount);
        }






    }
}
