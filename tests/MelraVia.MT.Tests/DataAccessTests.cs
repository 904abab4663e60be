/*
 * Checks the engine's caching on a database made fresh by Device.Start. Lookups by tag or id
 * return one Item instance whose parent, type, status and location are the engine's shared
 * objects. The cache ignores direct SQL edits until ClearCache. Location lists are kept per group
 * until a forced reread or a new Load.
 */
using System.Linq;
using MelraVia.MT.Entity;
using Xunit;

namespace MelraVia.MT.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void ItemLookupsShareOneCachedInstanceWithTheirParentAndReferenceData()
        {
            // Start resets and reloads the static engine on a new database, so no cached item from
            // another test remains.
            Device.Start();
            // T1 is item 2 in Device.sql's data, as the next assertion relies on.
            Item tablet = MTApp.Engine.LocateItem("T1");

            // Looking up the same item by id returns the very instance found by tag.
            Assert.Same(tablet, MTApp.Engine.LocateItem(2));
            Assert.Same(MTApp.Engine.LocateItem("C1"), tablet.Parent);
            Assert.Same(MTApp.Engine.LocateItem("T2").Type, tablet.Type);
            Assert.Same(MTApp.Engine.Statuses.Single(s => s.ID == 1), tablet.CurrentStatus);
            Assert.Same(MTApp.Engine.LocateLocation(10), tablet.CurrentLocation);
            Assert.Equal(20, tablet.Parent.AssignedToLocation.ID);
            Assert.Equal("2", tablet.Parent.Attributes.Single(a => a.Name == "UsedIn").Value);
            // An unknown tag gives null rather than an exception.
            Assert.Null(MTApp.Engine.LocateItem("NOSUCHTAG"));

            // The rename bypasses the engine, so its cached item keeps the old name until
            // ClearCache.
            Device.Execute("UPDATE tblItems SET nName = 'RENAMED' WHERE iItemID = 2;");
            Assert.Equal("TABLET 1", MTApp.Engine.LocateItem("T1").Name);
            MTApp.Engine.ClearCache();
            Assert.Equal("RENAMED", MTApp.Engine.LocateItem("T1").Name);
        }

        [Fact]
        public void LocationsOfAGroupAreCachedForTheCurrentElectionUntilARefresh()
        {
            Device.Start();
            // LocationGroups comes from the engine's loaded reference data.
            LocationGroup precincts = MTApp.Engine.LocationGroups.Single(g => g.Name == "PRECINCTS");

            // The last argument false lets a list already cached for the group be reused.
            var locations = MTApp.Engine.CacheLocationsByGroup(precincts, "", 0, false);
            Assert.Equal(new[] { "PRECINCT 20" }, locations.Select(l => l.Name));
            Assert.Same(precincts, locations[0].Group);

            // Adds PRECINCT 21 to the current election behind the engine's back.
            Device.Execute("INSERT INTO tblElectionLocation VALUES (2, 21);");
            // Without a refresh the cached list still has only PRECINCT 20.
            Assert.Single(MTApp.Engine.CacheLocationsByGroup(precincts, "", 0, false));
            // With true the list is reread and now holds both precincts.
            Assert.Equal(2, MTApp.Engine.CacheLocationsByGroup(precincts, "", 0, true).Count);

            // Loading the engine again empties the cache; the same group fills it again.
            MTApp.Engine.Load();
            // Load makes new group objects, so the group is fetched again, and the list is read
            // from the database with both rows.
            Assert.Equal(2, MTApp.Engine.CacheLocationsByGroup(MTApp.Engine.LocationGroups.Single(g => g.Name == "PRECINCTS"), "", 0, false).Count);
        }
    }
}
