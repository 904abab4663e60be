/*
 * Runs per-action flag rules over a batch of scanned items. InspectControlFlags first records the
 * control flags: conflict handling, location and seal requirements, and repeat.
 * HandleActionFlagsOnFinish or HandleLazyLoadedItem then takes the caller's Level-sorted list and
 * moves seal items into the seals field. It applies flag handlers to the remaining items in place
 * and puts the seals back. Handlers change the items directly, report problems by adding to the
 * errors and warnings lists, and return false on failure. Control flags, message lists and
 * once-only conflict markers live in fields that persist between calls until Clear resets them;
 * errors and warnings are null until Clear has run.
 */
using System;
using System.Collections.Generic;
using MelraVia.MT.Entity;

namespace MelraVia.MT.BLL
{
    public class FlagProcessor : IFlagProcessor
    {
        #region fields

        /// <summary>
        /// Neither location has a default, and Clear does not reset them, so they keep whatever was
        /// set last; selectedLocation feeds Flag41 and Flag49, userLocation feeds Flag42.
        /// </summary>
        Location userLocation;
        Location selectedLocation;
        /// <summary>
        /// Refers to the caller's own list only during a handler call and is set back to null
        /// afterwards, so every change a flag makes, including removing seals, is made to the
        /// caller's list.
        /// </summary>
        List<Item> items;
        /// <summary>
        /// Created once and reused: SaveSeals refills it and RestoreSeals empties it; after
        /// FinalizeIntegrity it keeps the seals removed from the caller's list.
        /// </summary>
        List<Item> seals = new List<Item>();
        List<string> errors;
        List<string> warnings;
        bool requireLocationSelect = false;
        bool requireSeal1 = false;
        bool locationChanged = false;
        bool repeatActionFlag = false;
        /// <summary>
        /// Set by InspectControlFlags from IDs 53 and 54; the two "Added" fields make each conflict
        /// message appear at most once between Clear calls.
        /// </summary>
        bool warnConflictingAssignment;
        bool failConflictingAssignment;
        bool warnConflictingAssignmentAdded;
        bool failConflictingAssignmentAdded;

        #endregion

        #region IFlagProcessor Members

        /// <summary>
        /// Resets messages and control flags but not the two locations or the seals list.
        /// </summary>
        void IFlagProcessor.Clear()
        {
            errors = new List<string>();
            warnings = new List<string>();
            warnConflictingAssignment = false;
            failConflictingAssignment = false;
            requireLocationSelect = false;
            requireSeal1 = false;
            locationChanged = false;
            warnConflictingAssignmentAdded = false;
            failConflictingAssignmentAdded = false;
            repeatActionFlag = false;
        }        

        List<string> IFlagProcessor.Warnings
        {
            get 
            {
                return warnings;
            }
        }

        List<string> IFlagProcessor.Errors
        {
            get
            {
                return errors;
            }
        }

        bool IFlagProcessor.RequireLocationSelect
        {
            get
            {
                return requireLocationSelect;
            }
        }

        Location IFlagProcessor.SelectedLocation
        {
            set
            {
                selectedLocation = value;
            }
        }

        Location IFlagProcessor.UserLocation
        {
            set
            {
                userLocation = value;
            }
        }

        bool IFlagProcessor.RequireSeal1
        {
            get 
            { 
                return requireSeal1;
            }
        }

        bool IFlagProcessor.RepeatActionFlag
        {
            get
            {
                return repeatActionFlag;
            }
        }

        bool IFlagProcessor.LocationChanged
        {
            get
            {
                return locationChanged;
            }
        }

        /// <summary>
        /// Compares each flag ID with the enum's integer value; a null Flags list gives false.
        /// </summary>
        public static bool HasSpecialFlag(MelraViaAction action, SpecialFlags SpecialFlagCode)
        {
            bool retVal = false;
            if (action.Flags != null)
            {
                if (action.Flags.Exists(f => f.ID == (int)SpecialFlagCode))
                    retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Only ever sets flags to true, so IDs seen in earlier actions stay in effect until Clear,
        /// and it always returns true. It has to run before HandleActionFlagsOnFinish so that the
        /// settings from 53 and 54 apply to the assignment flags there.
        /// </summary>
        bool IFlagProcessor.InspectControlFlags(MelraViaAction action)
        {
            if(action.Flags != null)
            {
                foreach(ActionFlag f in action.Flags)
                {
                    // Both 41 and 49 ask for a location because Flag41 and Flag49 later read
                    // selectedLocation; ID 20 here only records the need, while HandleFlag's 20
                    // checks that a seal was scanned.
                    if(f.ID == 53)
                        warnConflictingAssignment = true;
                    else if(f.ID == 54)
                        failConflictingAssignment = true;
                    else if(f.ID == 41)
                        requireLocationSelect = true;
                    else if(f.ID == 49)
                        requireLocationSelect = true;
                    else if (f.ID == 20)
                        requireSeal1 = true;
                    else if (f.ID == 75)
                        repeatActionFlag = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Runs each flag in list order and stops at the first one that returns false. Later flags
        /// may then never run. With no items nothing runs and the result is true. As in
        /// InspectControlFlags, a null Flags list means no flags.
        /// </summary>
        bool IFlagProcessor.HandleActionFlagsOnFinish(MelraViaAction action, List<Item> sortedItems)
        {
            bool retVal = true;

            if (sortedItems.Count > 0) //just in case all scans were undone
            {
                items = sortedItems;
                // Seals are taken out before any flag runs, so each handler sees only non-seal
                // items ordered by Level, and the seal handlers read seals from the seals field.
                SaveSeals();
                foreach (ActionFlag flag in action.Flags ?? new List<ActionFlag>())
                {
                    retVal = HandleFlag(flag);
                    if(retVal == false)
                        break;
                }
                // Also runs after a failing flag, so the caller's list gets its seals back,
                // re-sorted by Level.
                RestoreSeals();
                items = null;
            }

            return retVal;
        }

        /// <summary>
        /// Unlisted IDs, including 33 and the control IDs 53, 54 and 75, fall through and count as
        /// success; ID 0 fails without adding any message.
        /// </summary>
        private bool HandleFlag(ActionFlag flag)
        {
            bool retVal = true;

            if (flag.ID == 0)
            {
                retVal = false;
            }

                //Child-Only Seal
            else if (flag.ID == 10)
            {
                retVal = Flag10();
            }
            //Child-Only Seal with SetParentLevel=True (expect this in Seal2 [or Seal3 or Seal4] column)
            else if (flag.ID == 11)
            {
                retVal = Flag11();
            }
                //insert
            else if (flag.ID == 16)
            {
                retVal = Flag16();
            }
                //Clear Seal1
            else if (flag.ID == 12)
            {
                retVal = Flag12to15(1);

            }
                //Clear Seal2
            else if (flag.ID == 13)
            {
                retVal = Flag12to15(2);

            }
                //Clear Seal3
            else if (flag.ID == 14)
            {
                retVal = Flag12to15(3);
            }
                //Clear Seal4
            else if (flag.ID == 15)
            {
                retVal = Flag12to15(4);
            }
            else if (flag.ID == 20)
            {
                retVal = Flag20();
            }
                //Clear Verify Dates                
            else if (flag.ID == 30)
            {
                retVal = Flag30();
            }
            else if (flag.ID == 31)
            {
                retVal = Flag31();
            }
                //Auto-re-attach # Tags
            else if (flag.ID == 32)
            {
                retVal = Flag32();
            }
                //Set Location to default (user selected)
            else if (flag.ID == 41)
            {
                retVal = Flag41();
            }
                //Set Location to user location
            else if (flag.ID == 42)
            {
                retVal = Flag42();
            }
                //Set Location to Item Home Location
            else if (flag.ID == 43)
            {
                retVal = Flag43();

            }
                //Set Status to 'In-Site'
            else if (flag.ID == 44)
            {
                retVal = Flag44();

            }
                //Set Location to default;  assign directly to the item.
            else if (flag.ID == 49)
            {
                retVal = Flag49();
            }
                //Set highest scanned level assignment to all
            else if (flag.ID == 51)
            {
                retVal = Flag51();

            }
                //Set lowest scanned level assignment to all
            else if (flag.ID == 52)
            {
                retVal = Flag52();
            }
                //only accept asset with completed attributes
            else if(flag.ID == 80)
            {
                retVal = Flag80();
            }

            return retVal;
        }

        #region seals

        /// <summary>
        /// Moves every IsSeal item from items into seals, keeping their relative order.
        /// </summary>
        private void SaveSeals()
        {
            seals.Clear();
            seals.AddRange(items.FindAll(itm => itm.IsSeal));
            items.RemoveAll(itm => itm.IsSeal);
            // List.Sort is not stable, so items with equal Level may change their relative order
            // each time the list is sorted here or in RestoreSeals.
            SortItems(items);
        }

        /// <summary>
        /// Appends the seals after the non-seal items and sorts again, so the seals end up placed
        /// by their own Level.
        /// </summary>
        private void RestoreSeals()
        {
            items.AddRange(seals);
            seals.Clear();
            SortItems(items);
        }

        #endregion

        /// <summary>
        /// Writes the first seal's tag into Seal1 of the parent of the last, highest-Level item. It
        /// fails with an error unless there is a seal, at least two non-seal items, and that item
        /// has a Parent.
        /// </summary>
        private bool Flag10()
        {
            Item seal = null;
            bool retVal = false;

            if (seals.Count == 0)
            {
                errors.Add("Please scan seal");
            }
            else if (items.Count < 2)
            {
                errors.Add("You need to scan at least 2 assets and 1 seal to complete task.");
            }
            else
            {
                seal = seals[0];
                Item itemParent = items[items.Count - 1];//last as in list of asset + parent
                if (itemParent.Parent != null)
                {
                    itemParent.Parent.Seal1 = seal.STAG;
                    retVal = true;
                }
                else
                {
                    errors.Add("You scanned assets that cannot have a parent/child relationship. Click OK and try again. (10)");
                }
            }

            return retVal;
        }

        /// <summary>
        /// Unlike Flag10, this writes the seal tag to the last item itself; its Parent is only
        /// checked, not changed.
        /// </summary>
        private bool Flag11()
        {
            Item seal = null;
            bool retVal = false;

            if (seals.Count == 0)
            {
                errors.Add("Please scan seal");
            }
            else if (items.Count < 2)
            {
                errors.Add("You need to scan at least 2 assets and 1 seal to complete task.");
            }
            else
            {
                seal = seals[0];
                // Get last scanned item asset name
                // (dataset should only have last item scanned in the "list")
                Item item = items[items.Count - 1];
                if (item.Parent != null)
                {
                    item.Seal1 = seal.STAG;
                    retVal = true;
                }
                else
                {
                    errors.Add("You scanned assets that cannot have a parent/child relationship. Click OK and try again. (11)");
                }
            }
            return retVal;
        }

        /// <summary>
        /// Seals exactly one non-seal item; zero items, or two or more, fail with an error.
        /// </summary>
        private bool Flag16()
        {
            Item seal = null;
            bool retVal = false;

            if (seals.Count == 0)
            {
                errors.Add("Please scan seal");
            }
            else if (items.Count != 1)
            {
                errors.Add("This functions allows only 1 asset to be sealed.");
            }
            else
            {
                seal = seals[0];
                Item itemList = items[0];
                itemList.Seal1 = seal.STAG;
                retVal = true;
            }
            return retVal;
        }

        /// <summary>
        /// Clears the chosen seal column on every non-seal item; a SealNo outside 1 to 4 changes
        /// nothing and still succeeds.
        /// </summary>
        private bool Flag12to15(int SealNo)
        {
            foreach(Item itm in items)
            {
                if (SealNo == 1)
                    itm.Seal1 = string.Empty;
                else if (SealNo == 2)
                    itm.Seal2 = string.Empty;
                else if (SealNo == 3)
                    itm.Seal3 = string.Empty;
                else if (SealNo == 4)
                    itm.Seal4 = string.Empty;
            }
            return true;
        }

        /// <summary>
        /// Only checks that at least one seal was scanned; it writes no seal value.
        /// </summary>
        private bool Flag20()
        {
            bool retVal = seals.Count > 0;
            if (!retVal)
            {
                errors.Add("Please scan a seal.");
            }

            return retVal;
        }

        /// <summary>
        /// Each item gets the local time at which the loop reaches it.
        /// </summary>
        private bool Flag30()
        {
            foreach (Item itm in items)
            {
                itm.VerifyDate = DateTime.Now;
            }
            return true;
        }

        private bool Flag31()
        {
            bool retVal = true;
            foreach (Item itm in items)
            {
                itm.Parent = null;
            }
            return retVal;
        }

        /// <summary>
        /// Walks from the last item back. For each one, it searches earlier indices from nearest to
        /// farthest and takes the first with a strictly smaller Level as parent, copying that
        /// parent's current location. With Levels [1,2,2,3], index 3 gets index 2, indices 2 and 1
        /// both get index 0, and index 0 keeps its parent. Later indices go first, so locations
        /// A,B,C for Levels 1,2,3 end as A,A,B.
        /// </summary>
        private bool Flag32()
        {
            bool retVal = true;
            Item item, parent;
            int cx = 0;
            int hx = items.Count;
            // hx-- >= 1 tests the old value, so the body sees hx from items.Count - 1 down to 0;
            // the inner loop likewise sees cx from hx - 1 down to 0, and an empty list runs
            // nothing.
            while(hx-- >= 1)
            {
                item = items[hx];
                cx = hx;
                while (cx-- >= 1)
                {
                    parent = items[cx];
                    if (item.Level > parent.Level)//ensure we're setting a higher level entity as parent
                    {
                        item.Parent = parent;
                        item.CurrentLocation = parent.CurrentLocation;
                        // Raised only when some item found a parent.
                        locationChanged = true;
                        break;
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Reached only through HandleLazyLoadedItem; it removes every parent link just as Flag31
        /// does.
        /// </summary>
        private bool Flag33()
        {
            bool retVal = true;
            foreach (Item itm in items)
            {
                itm.Parent = null;
            }
            return retVal;
        }

        /// <summary>
        /// Every item gets selectedLocation as its current location, with no check of its
        /// assignment and none of the conflict rules used by Flag49.
        /// </summary>
        private bool Flag41()
        {
            foreach (Item itm in items)
            {
                itm.CurrentLocation = selectedLocation;
            }
            locationChanged = true;
            return true;
        }

        /// <summary>
        /// Same as Flag41 but with userLocation.
        /// </summary>
        private bool Flag42()
        {
            foreach (Item itm in items)
            {
                itm.CurrentLocation = userLocation;
            }
            locationChanged = true;
            return true;
        }

        /// <summary>
        /// Builds a separate Location for each item from its own HomeLocationID.
        /// </summary>
        private bool Flag43()
        {
            foreach (Item itm in items)
            {
                itm.CurrentLocation = Location.CreateInstance(itm.HomeLocationID);
            }
            locationChanged = true;
            return true;
        }

        /// <summary>
        /// Gives every item a Status created from the same ID and also raises locationChanged.
        /// </summary>
        private bool Flag44()
        {
            foreach (Item itm in items)
            {
                itm.CurrentStatus = Status.CreateInstance(1/*invisible*/);
            }
            locationChanged = true;
            return true;
        }

        /// <summary>
        /// Keeps going after a failure so every non-conflicting item is still assigned, while one
        /// failure makes the whole flag fail.
        /// </summary>
        private bool Flag49()
        {
            bool retVal = true;
            foreach (Item itm in items)
            {
                if (!HandleAssignmentWithConditionFlags(itm, selectedLocation))
                    retVal = false;
            }
            return retVal;
        }

        /// <summary>
        /// FindLowestLevelItem returns the last item, so in the ascending list that is the highest
        /// Level. Every item is handled; one conflict failure fails the flag.
        /// </summary>
        private bool Flag51()
        {
            bool retVal = true;

            Item itmKeep = FindLowestLevelItem();
            //Assign all to this item's assignment (denote order of list per level (min to max))
            foreach (Item itm in items)
            {
                // The kept item is skipped by reference, so items sharing its Level still pass the
                // conflict check. If the kept item's assignment has ID 0, unassigned items take it
                // and assigned ones go down the conflict path.
                if (itmKeep != itm && !HandleAssignmentWithConditionFlags(itm, itmKeep.AssignedToLocation))
                    retVal = false;
            }

            return retVal;
        }

        /// <summary>
        /// FindHighestLevelItem returns index 0, the lowest Level. The same rule on failures
        /// applies.
        /// </summary>
        private bool Flag52()
        {
            bool retVal = true;

            Item itmKeep = FindHighestLevelItem();
            //Assign all to this item's assignment (denote order of list per level (min to max))
            foreach (Item itm in items)
            {
               // Same rule as Flag51, with the first item as the one kept.
               if (itmKeep != itm && !HandleAssignmentWithConditionFlags(itm, itmKeep.AssignedToLocation))
                        retVal = false;
            }
            
            return retVal;
        }

        /// <summary>
        /// Fails when any item has an attribute required on scan that is not dirty. It stops at the
        /// first such item and adds a warning, not an error; with no items it succeeds.
        /// </summary>
        private bool Flag80()
        {
            bool retVal = false; 
            foreach (Item itm in items)
            {
                retVal = null != itm.Attributes.Find(
                    delegate(ItemAttribute ia)
                    {
                        return ia.RequiredOnScan && !ia.IsDirty;
                    });

                if (retVal)
                {
                    warnings.Add("You have scanned assets that require your input, but you have not typed in the required information.");
                    break;
                }
            }
            return !retVal;
        }

        /// <summary>
        /// An unassigned item (ID 0) takes loc, and an item already on loc is left alone. An item
        /// on another location is refused under flag 54; otherwise it is moved to loc, with a
        /// warning under flag 53, and 54 wins when both are set. Example: items assigned 0, 7 and
        /// 9, loc ID 7, flag 53 set: the first takes 7, the second stays, the third moves, and one
        /// warning is added.
        /// </summary>
        private bool HandleAssignmentWithConditionFlags(Item itm, Location loc)
        {
            bool retVal = true;

            if (itm.AssignedToLocation.ID == 0)
            {
                //unassigned.  take the location and proceed.
                itm.AssignedToLocation = loc;
            }
            else if (itm.AssignedToLocation.ID != loc.ID)
            {
                //assigned, but to a different location
                if (failConflictingAssignment)
                {
                    retVal = false;
                    // The message is added once per Clear, but every conflicting item still
                    // returns false.
                    if (!failConflictingAssignmentAdded)
                    {
                        errors.Add("There is a conflict in assignment.");
                        failConflictingAssignmentAdded = true;
                    }

                }
                else if (warnConflictingAssignment && !warnConflictingAssignmentAdded)
                {
                    warnings.Add("There is a conflict in assignment. Continue?");
                    warnConflictingAssignmentAdded = true;
                }

                if (retVal)
                {
                    itm.AssignedToLocation = loc;
                }
            }
            return retVal;
        }

        /// <summary>
        /// The loop leaves loc at the last index (for 3 items it ends at 2), so the result is
        /// items[items.Count - 1].
        /// </summary>
        private Item FindLowestLevelItem()
        {
            int loc = 0;
            for (int hx = 0; hx < items.Count; hx++)
                loc = hx;
            
            return items[loc];
        }

        /// <summary>
        /// The reverse loop ends at index 0, so the result is items[0].
        /// </summary>
        private Item FindHighestLevelItem()
        {
            int loc = 0;
            for (int hx = items.Count - 1; hx >= 0; hx--)
                loc = hx;

            return items[loc];
        }

        /// <summary>
        /// Seals stay out of the caller's list afterwards because RestoreSeals is not called; they
        /// remain in the seals field until the next SaveSeals. It runs even for an empty list and
        /// always returns true.
        /// </summary>
        bool IFlagProcessor.FinalizeIntegrity(MelraViaAction action, List<Item> sortedItems)
        {
            items = sortedItems;
            SaveSeals(); //save the seals for processing, but ignore them so they aren't committed to server
            items = null;

            return true;
        }

        /// <summary>
        /// Orders by Level ascending and compares nothing else.
        /// </summary>
        private void SortItems(List<Item> items)
        {
            items.Sort(delegate(Item i1, Item i2) { return i1.Level.CompareTo(i2.Level); });
        }

        /// <summary>
        /// Applies at most one of the two special flags: 33, which clears parents, is checked
        /// before 55, which reuses Flag49's assignment to selectedLocation with the conflict rules.
        /// </summary>
        bool IFlagProcessor.HandleLazyLoadedItem(MelraViaAction action, List<Item> sortedItems)
        {
            bool retVal = true;

            if (sortedItems.Count > 0) //just in case all scans were undone
            {
                items = sortedItems;
                SaveSeals();
                if (HasSpecialFlag(action, SpecialFlags.Flag33))
                {
                    retVal = Flag33();
                }
                else if (HasSpecialFlag(action, SpecialFlags.Flag55_AssignAllChildrenToSelectedLocation))
                {
                    retVal = Flag49();
                }
                RestoreSeals();
                items = null;
            }

            return retVal;
        }

        #endregion

        /// <summary>
        /// Values are matched against ActionFlag IDs by HasSpecialFlag; within this class only
        /// Flag33 and Flag55_AssignAllChildrenToSelectedLocation are used.
        /// </summary>
        public enum SpecialFlags
        {
            PopupLocationNumberOverride = 70,
            ShowItemTypeCountAtLocation = 300,
            PopupTagValueIfRequiredOnScan = 80,
            Flag33 = 33,
            Flag55_AssignAllChildrenToSelectedLocation = 55
        }
    }
}
