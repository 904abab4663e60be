/*
 * Unit tests for FlagProcessor. Each test builds an action from a list of flag numbers and readies
 * a fresh processor with Ready: Clear, then the selected location, then InspectControlFlags. It
 * then calls HandleActionFlagsOnFinish or HandleLazyLoadedItem on hand-built items. The assertions
 * read Errors, Warnings and LocationChanged, and the changes made to the items themselves: Seal1,
 * locations, parents and VerifyDate. Seals are items with IsSeal set and only a tag; assets get an
 * ID, a level, a tag and an assigned location.
 */
using System.Collections.Generic;
using System.Linq;
using MelraVia.MT.BLL;
using MelraVia.MT.Entity;
using Xunit;

namespace MelraVia.MT.Tests
{
    public class FlagProcessorTests
    {
        static MelraViaAction Action(params int[] flags)
        {
            // Flags keep the order of the arguments, which matters where two flags act on the same
            // value, as with 42 then 43 below.
            return new MelraViaAction { ID = 1, Name = "A", Flags = flags.Select(f => new ActionFlag { ID = f, Name = "F" + f }).ToList() };
        }

        static IFlagProcessor Ready(MelraViaAction action, Location selected = null)
        {
            // A null selected location stands for no choice made; it is the default for most
            // cases.
            IFlagProcessor fp = new FlagProcessor();
            fp.Clear();
            fp.SelectedLocation = selected;
            fp.InspectControlFlags(action);
            return fp;
        }

        static Item Asset(int id, int level, int assignedTo = 0)
        {
            // assignedTo defaults to 0, so an unassigned asset still has an AssignedToLocation
            // whose ID is 0, the value checked when the lazy-load flags clear an assignment.
            return new Item { ID = id, Level = level, STAG = "A" + id, AssignedToLocation = Location.CreateInstance(assignedTo), Attributes = new List<ItemAttribute>() };
        }

        static Item Seal(string tag)
        {
            return new Item { IsSeal = true, STAG = tag };
        }

        [Fact]
        public void ControlFlagsTellWhatTheActionNeeds()
        {
            IFlagProcessor fp = Ready(Action(41, 20, 75));
            // Flags 41, 20 and 75 together turn on all three requirements, while 49 alone turns on
            // only location selection.
            Assert.True(fp.RequireLocationSelect && fp.RequireSeal1 && fp.RepeatActionFlag);

            fp = Ready(Action(49));
            Assert.True(fp.RequireLocationSelect);
            Assert.False(fp.RequireSeal1 || fp.RepeatActionFlag);

            // Clear undoes what InspectControlFlags set.
            fp.Clear();
            Assert.False(fp.RequireLocationSelect);
            // HasSpecialFlag is static, and an action with no flags has no special flag.
            Assert.False(FlagProcessor.HasSpecialFlag(new MelraViaAction(), FlagProcessor.SpecialFlags.PopupTagValueIfRequiredOnScan));
            Assert.True(FlagProcessor.HasSpecialFlag(Action(70), FlagProcessor.SpecialFlags.PopupLocationNumberOverride));
        }

        [Fact]
        public void SealFlagsNeedASealAndTheRightNumberOfAssets()
        {
            // Flag 16 needs a seal and exactly one asset: one asset without a seal fails, and two
            // assets with a seal fail.
            MelraViaAction insert = Action(16);
            IFlagProcessor fp = Ready(insert);
            Assert.False(fp.HandleActionFlagsOnFinish(insert, new List<Item> { Asset(1, 1) }));
            Assert.Equal(new[] { "Please scan seal" }, fp.Errors);

            fp = Ready(insert);
            Assert.False(fp.HandleActionFlagsOnFinish(insert, new List<Item> { Asset(1, 1), Asset(2, 1), Seal("S1") }));
            Assert.Equal(new[] { "This functions allows only 1 asset to be sealed." }, fp.Errors);

            fp = Ready(insert);
            var items = new List<Item> { Seal("S1"), Asset(1, 1) };
            // On success the seal's tag is copied into the asset's Seal1, and the seal is still in
            // the caller's list, so the list keeps two items.
            Assert.True(fp.HandleActionFlagsOnFinish(insert, items));
            Assert.Equal("S1", items.Single(i => !i.IsSeal).Seal1);
            Assert.Equal(2, items.Count);

            // Flag 10 puts the seal on the parent: the level-2 child points to the level-1 asset,
            // so the parent gets Seal1 "S2".
            MelraViaAction childSeal = Action(10);
            Item parent = Asset(1, 1), child = Asset(2, 2);
            child.Parent = parent;
            fp = Ready(childSeal);
            Assert.True(fp.HandleActionFlagsOnFinish(childSeal, new List<Item> { child, Seal("S2"), parent }));
            Assert.Equal("S2", parent.Seal1);

            fp = Ready(childSeal);
            // Assets 3 and 4 are on levels 1 and 2 but not linked, so flag 10 refuses them, and
            // the flag number ends the message.
            Assert.False(fp.HandleActionFlagsOnFinish(childSeal, new List<Item> { Asset(3, 1), Asset(4, 2), Seal("S3") }));
            Assert.Equal("You scanned assets that cannot have a parent/child relationship. Click OK and try again. (10)", fp.Errors.Single());
        }

        [Fact]
        public void LocationFlagsMoveEveryAssetAndFlagZeroFails()
        {
            Item first = Asset(1, 1), second = Asset(2, 2);
            // The home location 30 is only used by the 42-then-43 case.
            second.HomeLocationID = 30;
            MelraViaAction toSelected = Action(41);
            IFlagProcessor fp = Ready(toSelected, Location.CreateInstance(21));
            fp.UserLocation = Location.CreateInstance(10);
            // Flag 41 moves both assets to the selected 21 rather than the user's 10, and sets
            // LocationChanged.
            Assert.True(fp.HandleActionFlagsOnFinish(toSelected, new List<Item> { first, second }));
            Assert.Equal(new[] { 21, 21 }, new[] { first.CurrentLocation.ID, second.CurrentLocation.ID });
            Assert.True(fp.LocationChanged);

            MelraViaAction toUserThenHome = Action(42, 43);
            fp = Ready(toUserThenHome);
            fp.UserLocation = Location.CreateInstance(10);
            // The asset ends at its home, 30, not at the user's 10.
            Assert.True(fp.HandleActionFlagsOnFinish(toUserThenHome, new List<Item> { second }));
            Assert.Equal(30, second.CurrentLocation.ID);

            // Flag 0 makes the call fail, and because it comes before 42, first keeps 21 from the
            // earlier case instead of moving to 10.
            MelraViaAction broken = Action(0, 42);
            fp = Ready(broken);
            fp.UserLocation = Location.CreateInstance(10);
            Assert.False(fp.HandleActionFlagsOnFinish(broken, new List<Item> { first }));
            Assert.Equal(21, first.CurrentLocation.ID);
        }

        [Fact]
        public void Flag20NeedsASealAndFlag12ClearsSeal1()
        {
            MelraViaAction action = Action(20, 12);
            Item asset = Asset(1, 1);
            asset.Seal1 = "OLD";
            IFlagProcessor fp = Ready(action);
            // Without a seal, flag 20 fails and Seal1 keeps "OLD".
            Assert.False(fp.HandleActionFlagsOnFinish(action, new List<Item> { asset }));
            Assert.Equal(new[] { "Please scan a seal." }, fp.Errors);
            Assert.Equal("OLD", asset.Seal1);

            fp = Ready(action);
            // With a seal present, the call passes and flag 12 leaves Seal1 empty.
            Assert.True(fp.HandleActionFlagsOnFinish(action, new List<Item> { asset, Seal("S1") }));
            Assert.Equal(string.Empty, asset.Seal1);

            // An action without a flag list passes, and the seal comes back to the caller's list.
            var noFlags = new MelraViaAction { ID = 2, Name = "B" };
            var items = new List<Item> { asset, Seal("S2") };
            // Ready and the finish call both accept an action whose Flags were never set.
            Assert.True(Ready(noFlags).HandleActionFlagsOnFinish(noFlags, items));
            Assert.Equal(2, items.Count);
        }

        [Fact]
        public void AnAssignmentConflictFailsOrWarnsByFlag()
        {
            Location selected = Location.CreateInstance(21);
            MelraViaAction fail = Action(54, 49);
            IFlagProcessor fp = Ready(fail, selected);
            Item assigned = Asset(1, 1, 20), free = Asset(2, 1);
            // Flags 54 and 49: asset 1 is already assigned to 20 while 21 is selected, so the call
            // fails. Asset 1 keeps 20, yet the free asset is still given 21; the failure does not
            // undo that.
            Assert.False(fp.HandleActionFlagsOnFinish(fail, new List<Item> { assigned, free }));
            Assert.Equal(new[] { "There is a conflict in assignment." }, fp.Errors);
            Assert.Equal(20, assigned.AssignedToLocation.ID);
            Assert.Equal(21, free.AssignedToLocation.ID);

            // An early conflict fails flags 51 (to the highest level's assignment) and 52 (the
            // lowest's) though a later asset takes the assignment.
            foreach (int flag in new[] { 51, 52 })
            {
                MelraViaAction toKept = Action(54, flag);
                fp = Ready(toKept);
                Item late = Asset(2, 2);
                // The first asset is assigned to 20 and the third to 30. With 51 the third asset
                // is the highest level (3); with 52 it is the lowest (0). Either way its 30 is the
                // assignment the unassigned level-2 asset takes, though the call still fails.
                var assets = new List<Item> { Asset(1, 1, 20), late, Asset(9, flag == 51 ? 3 : 0, 30) };
                Assert.False(fp.HandleActionFlagsOnFinish(toKept, assets));
                Assert.Equal(30, late.AssignedToLocation.ID);
            }

            MelraViaAction warn = Action(53, 51);
            fp = Ready(warn);
            Item low = Asset(1, 1, 20), high = Asset(2, 2, 30), other = Asset(3, 2, 30);
            // Flag 53 turns the conflict into a warning: the call passes and Errors stays empty.
            // Under 51, the level-1 asset takes 30, the location of the highest level, 2.
            Assert.True(fp.HandleActionFlagsOnFinish(warn, new List<Item> { high, low, other }));
            Assert.Empty(fp.Errors);
            Assert.Equal(new[] { "There is a conflict in assignment. Continue?" }, fp.Warnings);
            Assert.Equal(30, low.AssignedToLocation.ID);
        }

        [Fact]
        public void TheRequiredAttributesFlagWarnsUntilTheValueIsTyped()
        {
            MelraViaAction action = Action(80, 30);
            Item item = Asset(1, 1);
            var serial = new ItemAttribute { ID = 1, Name = "serial", RequiredOnScan = true, Value = "" };
            item.Attributes.Add(serial);

            IFlagProcessor fp = Ready(action);
            // Flags 80 and 30 with an empty required-on-scan value: the call fails with one
            // warning, and VerifyDate is not set.
            Assert.False(fp.HandleActionFlagsOnFinish(action, new List<Item> { item }));
            Assert.Single(fp.Warnings);
            Assert.Equal(default(System.DateTime), item.VerifyDate);

            serial.Value = "SN-1";
            fp = Ready(action);
            // Once the value is filled in, the same flags pass and stamp VerifyDate.
            Assert.True(fp.HandleActionFlagsOnFinish(action, new List<Item> { item }));
            Assert.NotEqual(default(System.DateTime), item.VerifyDate);
        }

        [Fact]
        public void Flag32AttachesEachAssetToTheNearestLowerLevelAndItsLocation()
        {
            MelraViaAction action = Action(32);
            Item cart = Asset(1, 1), tablet = Asset(2, 2), pen = Asset(3, 3);
            cart.CurrentLocation = Location.CreateInstance(10);
            IFlagProcessor fp = Ready(action);

            // The items are given out of order (levels 3, 1, 2), so the parents are found by
            // level, not by list position.
            Assert.True(fp.HandleActionFlagsOnFinish(action, new List<Item> { pen, cart, tablet }));

            Assert.Same(tablet, pen.Parent);
            Assert.Same(cart, tablet.Parent);
            Assert.Null(cart.Parent);
            // Only the cart had a location, and the tablet, its child, takes that 10.
            Assert.Equal(10, tablet.CurrentLocation.ID);
            Assert.True(fp.LocationChanged);
        }

        [Fact]
        public void LazyLoadedChildrenLoseTheirParentsOrTakeTheSelectedLocation()
        {
            Item parent = Asset(1, 1), child = Asset(2, 2);
            child.Parent = parent;
            MelraViaAction both = Action(33, 55);
            IFlagProcessor fp = Ready(both, Location.CreateInstance(21));
            // With 33 and 55 together, the child loses its parent and keeps assignment 0, even
            // though 21 is selected.
            Assert.True(fp.HandleLazyLoadedItem(both, new List<Item> { parent, child }));
            Assert.Null(child.Parent);
            Assert.Equal(0, child.AssignedToLocation.ID);

            MelraViaAction assign = Action(55);
            fp = Ready(assign, Location.CreateInstance(21));
            // With 55 alone, the same child, now without a parent, is assigned the selected 21.
            Assert.True(fp.HandleLazyLoadedItem(assign, new List<Item> { child }));
            Assert.Equal(21, child.AssignedToLocation.ID);
        }
    }
}
