/*
 * Keeps a bag of items that are scanned or picked for one action, raises events when items are
 * added, removed or saved, and commits the bag through the parent engine. Clear creates the flag
 * processor and loads the current action's control flags, so it must run before Save or before
 * reading Errors, Warnings, RequireSeal or RequireLocationSelect. Save checks the bag and applies
 * the action's target status and location to each item. It lets the flag processor and child
 * expansion grow a separate item list. It then either creates transactions or rolls the bag back
 * to reloaded copies.
 */
using System;
using System.Collections.Generic;
using MelraVia.MT.Entity;
using MelraVia.MT.BLL;



namespace MelraVia.MT
{
    public class ScannerDevice
    {
        public delegate void OnShoppingBagAddHandler(MelraVia.MT.Entity.Item addedItem);
        public event OnShoppingBagAddHandler OnShoppingBagAddEvent;

        public delegate void OnShoppingBagRemoveHandler(MelraVia.MT.Entity.Item removedItem);
        public event OnShoppingBagRemoveHandler OnShoppingBagRemoveEvent;


        /// <summary>
        /// The flag is passed by reference so subscribers can change the outcome; Save still ANDs
        /// it with an empty error list afterwards.
        /// </summary>
        public delegate void OnShoppingBagSaveHandler(ref bool ClientAccepted);
        public event OnShoppingBagSaveHandler OnShoppingBagSaveEvent;


        /// <summary>
        /// Full empties the bag; KeepItems keeps the items but still resets the selected location
        /// and the flag processor.
        /// </summary>
        public enum ClearShoppingBagOptions
        {
            Full,
            KeepItems
        }

        private List<ScannerItem> items = new List<ScannerItem>();
        /// <summary>
        /// Set by AddItem, UpdateItem and Rollback; it backs LastScannedItem.
        /// </summary>
        private ScannerItem lastScannerItem = null;
        private MaterialTrackerEngine Parent;
        private MelraVia.MT.Entity.Item selectedItem = null;
        private MelraVia.MT.Entity.Location selectedLocation = null;
        private MelraVia.MT.BLL.IFlagProcessor flagProcessor;


        public ScannerDevice(MaterialTrackerEngine parentEngine)
        {
            this.Parent = parentEngine;
        }

        public List<ScannerItem> Items
        {
            get { return items; }
        }

        public MelraVia.MT.Entity.Item SelectedItem
        {
            get { return selectedItem; }
        }

        public MelraVia.MT.Entity.Item LastScannedItem
        {
            get
            {
                if (lastScannerItem == null) return null;
                return this.lastScannerItem.itemReference;
            }
        }

        public bool RequireLocationSelect
        {
            get { return this.flagProcessor.RequireLocationSelect; }
        }

        public bool RequireSeal
        {
            get { return this.flagProcessor.RequireSeal1; }
        }

        public bool RepeatableAction
        {
            get
            {
                // This is the only flag property that checks for a missing processor, so it
                // returns false before the first Clear.
                if (this.flagProcessor == null)
                    return false;
                return this.flagProcessor.RepeatActionFlag;
            }
        }

        public List<String> Errors { get { return this.flagProcessor.Errors; } }
        public List<String> Warnings { get { return this.flagProcessor.Warnings; } }

        /// <summary>
        /// You can instruct, ScannerDevice to perform the action using a new location (could be scanned or selected).
        /// </summary>
        public MelraVia.MT.Entity.Location SelectedLocation
        {
            get { return selectedLocation; }
            set { selectedLocation = value; }
        }

        public void Clear(ClearShoppingBagOptions options)
        {
            if (options != ClearShoppingBagOptions.KeepItems)
                items.Clear();

            selectedLocation = null;
            if (flagProcessor == null)
                flagProcessor = new FlagProcessor();
            this.flagProcessor.Clear();
            // The current action is read from MTApp.Engine, not from Parent.
            if(MTApp.Engine.CurrentAction != null)
                flagProcessor.InspectControlFlags(MTApp.Engine.CurrentAction);

        }


        /// <summary>
        /// Returns true only when the item is new to the bag. An item whose ID is already present
        /// is only updated. The add event is raised in both cases.
        /// </summary>
        public bool AddItem(MelraVia.MT.Entity.Item item, bool scanned)
        {
            bool add = true;
            DateTime now = DateTime.Now;
            // Formatting with "G" and parsing back drops fractions of a second, so 10:15:30.742 is
            // stored as 10:15:30.
            String str_dt = now.ToString("G");

            if (items.Exists(si => si.ScannedItem.ID == item.ID))
            {
                UpdateItem(item, scanned);
                add = false;
            }
            else
            {
                ScannerItem scnItm = new ScannerItem();
                scnItm.itemReference = item;
                scnItm.Scanned = scanned;
                this.items.Add(scnItm);
                this.lastScannerItem = scnItm;
                if (scanned)
                    scnItm.itemReference.LastScan = DateTime.Parse(str_dt);
            }
       

            if (OnShoppingBagAddEvent != null)
            {
                OnShoppingBagAddEvent(item);
            }


            return add;
        }

        /// <summary>
        /// A barcode that already appears as an STAG in the bag adds nothing and returns false.
        /// Otherwise the result of AddItem is returned, so barcode "A12" becomes an item named
        /// "SEAL A12".
        /// </summary>
        public bool AddSeal(String barcode, bool scanned)
        {
            bool ret = false;
            if (!items.Exists(delegate(ScannerItem si) { return si.ScannedItem.STAG == barcode; }))
            {
                MelraVia.MT.Entity.Item seal = MelraVia.MT.Entity.Item.CreateInstance(7520220);
                seal.Name = "SEAL " + barcode;
                seal.IsSeal = true;
                seal.STAG = barcode;
                ret = AddItem(seal, scanned);
            }

            return ret;
        }


        /// <summary>
        /// The item must already be in the bag; Find returns null otherwise and the next line
        /// throws. No event is raised here.
        /// </summary>
        public void UpdateItem(MelraVia.MT.Entity.Item item, bool scanned)
        {
            ScannerItem temp = this.Items.Find(si => si.itemReference.ID == item.ID);
            temp.Scanned = scanned;
            this.lastScannerItem = temp;
        }

        public void RemoveItem(MelraVia.MT.Entity.Item item)
        {
            // If no entry matches, Remove gets null and leaves the list unchanged, but the remove
            // event is still raised.
            this.items.Remove(this.Items.Find(si => si.itemReference.ID == item.ID));

            if (OnShoppingBagRemoveEvent != null)
            {
                OnShoppingBagRemoveEvent(item);
            }

        }

        public void SelectItem(MelraVia.MT.Entity.Item item)
        {
            // The item must be in the bag, or Find returns null and the next line throws. The
            // stored reference is the bag's own object for that ID.
            ScannerItem scnItem = this.Items.Find(si => si.itemReference.ID == item.ID);
            this.selectedItem = scnItem.itemReference;
        }

        
        private void CallClientValidationEvent(ref bool ret)
        {
            if (OnShoppingBagSaveEvent != null)
            {
                OnShoppingBagSaveEvent(ref ret);
            }
        }

        public bool Save(MelraVia.MT.Entity.MelraViaAction action)
        {
            bool ret = true;

            MelraVia.MT.Entity.Status targ_status = null;
            MelraVia.MT.Entity.Location targ_loc = null;

            // Messages from an earlier Save attempt are discarded so only this attempt's checks
            // count.
            this.flagProcessor.Errors.Clear();
            this.flagProcessor.Warnings.Clear();


            if (!CheckCount())
            {
                this.Errors.Add("You have not scanned required assets");
            }

            if (this.RequireLocationSelect && this.selectedLocation == null)
            {
                this.Errors.Add("You have not scanned or selected a location.");
            }

            // Validation failures return early, before any item is changed. Subscribers are told
            // the result is false and no rollback is needed.
            if (this.Errors.Count > 0)
            {
                ret = false;
                CallClientValidationEvent(ref ret);
                return false;
            }




            // The status is taken from Parent.Statuses by ID; if no entry matches, targ_status
            // stays null and statuses are left as they are.
            if (action.TargetStatus != null && action.TargetStatus.ID > 0)
            {
                targ_status = Parent.Statuses.Find(status => status.ID == action.TargetStatus.ID);
            }

            if (action.TargetLocation != null)
            {
                targ_loc = action.TargetLocation;
            }



            // Every bag entry, seals included, is changed in place here. Rollback later replaces
            // the non-seal objects with reloaded copies if the save fails.
            foreach (ScannerItem itm in this.items)
            {
                if (targ_status != null)
                {
                    itm.itemReference.CurrentStatus = targ_status;
                }

                if (targ_loc != null)
                {
                    itm.itemReference.CurrentLocation = targ_loc;
                }

            }

            // The separate list lets child items join the save without entering the visible bag.
            List<Item> bag_items = new List<Item>();
            foreach (ScannerItem sit in this.items)
            {
                bag_items.Add(sit.ScannedItem);
            }

           
            
            if(action.Flags != null)
            {               
                
                this.flagProcessor.SelectedLocation = this.selectedLocation;
                this.flagProcessor.UserLocation = Parent.CurrentUser.Location;
                // FinalizeIntegrity runs only when flag handling returns true and records no
                // errors.
                ret = this.flagProcessor.HandleActionFlagsOnFinish(action, bag_items);
                if (this.flagProcessor.Errors.Count > 0)
                    ret = false;
                if (ret)
                    this.flagProcessor.FinalizeIntegrity(action, bag_items);
            }



            // Only the original bag entries are walked, so children added below are not expanded
            // again. Duplicate children are skipped by their ID checks.
            foreach (ScannerItem sit in this.items)
            {
                if (!sit.itemReference.IsSeal)
                {
                    // A location that is not loaded but has a positive ID is replaced by the full
                    // location from Parent.
                    if (!sit.itemReference.CurrentLocation.Loaded && sit.itemReference.CurrentLocation.ID > 0)
                    {
                        sit.itemReference.CurrentLocation = Parent.LocateLocation(sit.itemReference.CurrentLocation.ID);
                    }

                    if (this.flagProcessor.LocationChanged)
                    {
                        AddChildItemsNotInListHavingDifferentLocation(sit.itemReference, bag_items);
                    }

                    // This can run in addition to the different-location pass above. The ID check
                    // in AddChildItemsNotInList stops a child being added twice.
                    if (FlagProcessor.HasSpecialFlag(action, FlagProcessor.SpecialFlags.Flag55_AssignAllChildrenToSelectedLocation))
                    {
                        AddChildItemsNotInList(sit.itemReference, bag_items);
                    }
                }

            }


            // This sees the whole list, including any children added above.
            this.flagProcessor.HandleLazyLoadedItem(action, bag_items);


            CallClientValidationEvent(ref ret);
            // A subscriber can veto the save by setting the flag to false, but it cannot override
            // recorded errors.
            ret = ret && this.Errors.Count == 0;

            if (ret)
            {
                Parent.CreateTransactions(action, bag_items);

            }
            else
            {
                this.Rollback();
            }
            bag_items.Clear();
            bag_items = null;
            
            return ret;
        }

        /// <summary>
        /// Resets the selected location and flags while keeping the items. Each non-seal entry then
        /// gets the item returned by Parent.LocateItem after the cache is cleared. Seals keep their
        /// objects because they were built locally.
        /// </summary>
        private void Rollback()
        {
            MelraVia.MT.Entity.Item item = null;
            Parent.ClearCache();
            this.Clear(ClearShoppingBagOptions.KeepItems);
            foreach (ScannerItem xItem in this.items)
            {
                item = xItem.itemReference;
                if (!item.IsSeal)
                {
                    xItem.itemReference = Parent.LocateItem(item.ID);
                    if (xItem.Scanned)
                    {
                        // Scanned entries get the current time with full precision, unlike the
                        // rounded time set in AddItem.
                        xItem.itemReference.LastScan = DateTime.Now;
                    }
                    // Ends as the last non-seal entry in bag order.
                    this.lastScannerItem = xItem;
                }
            }
        }

        /// <summary>
        /// This method is highly Inconsistent with the semantic of section 4.6.3, "INTEGRITY : Delta changes to location" of the Material tracker requirements document.
        /// </summary>
        private void AddChildItemsNotInListHavingDifferentLocation(MelraVia.MT.Entity.Item parentItem, List<Item> items)
        {
            // Children are filled into the list by the device access layer. Each child not already
            // in the list takes the parent's location and last scan time and is appended to the
            // save list, not to the bag.
            List<MelraVia.MT.Entity.Item> children = new List<Item>();
            Parent.Comm.DeviceAccessLayer.GetItemChildrenHavingDifferentLocation(parentItem, children);

            foreach (MelraVia.MT.Entity.Item item in children)
            {
                if (!items.Exists(i => i.ID == item.ID))
                {
                    item.CurrentLocation = parentItem.CurrentLocation;
                    item.LastScan = parentItem.LastScan;
                    items.Add(item);
                }
            }

        }


        /// <summary>
        /// Part of implementation for material tracker requirements section 4.6.3.
        /// This method adds any item to the bag being having current item as parent, iff it not already in the bag.
        /// This should be called only when action has flag value of 55.
        /// </summary>
        private void AddChildItemsNotInList(MelraVia.MT.Entity.Item parentItem, List<Item> items)
        {
            // Unlike the different-location variant, each child keeps its own location and only
            // copies the parent's last scan time.
            List<MelraVia.MT.Entity.Item> children = new List<Item>();
            Parent.Comm.DeviceAccessLayer.GetItemChildren(parentItem, children);

            foreach (MelraVia.MT.Entity.Item item in children)
            {
                if (!items.Exists(i => i.ID == item.ID))
                {
                    item.LastScan = parentItem.LastScan;
                    items.Add(item);
                }
            }

        }



        /// <summary>
        /// Seals are not counted, so a bag holding only two seals returns false and Save reports
        /// missing assets.
        /// </summary>
        private bool CheckCount()
        {
            int count = 0;
            foreach (ScannerItem si in items)
            {
                if (!si.itemReference.IsSeal)
                    count++;
            }
            return count > 0;
        }


        //For certain Q&Ss, matching Item's Type-ID is enough.
        public int CountItemTypeInBag(MelraVia.MT.Entity.Item itm)
        {
            // Counts bag entries whose type ID matches, seals included, and counts the given item
            // itself if it is in the bag. With three type-5 items and one type-8 item, a type-5
            // argument gives 3.
            int ctr = 0;
            foreach (ScannerItem sitm in this.items)
            {
                if (sitm.itemReference.Type.ID == itm.Type.ID)
                    ctr++;
            }
            return ctr;
        }





    }
}
