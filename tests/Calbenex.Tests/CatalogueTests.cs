/*
 * Tests the backup catalogue's data providers against an in-memory SQLite database built from a
 * schema script embedded in the test assembly. xUnit creates a new class instance for each test,
 * so every test starts on a new empty database. Tests insert rows with raw SQL through Dapper,
 * call provider methods, then check the returned values or the rows left behind. They cover blocks
 * and blocklist hash lists, blocksets, file lookups and filesets, unreferenced blocks,
 * configuration, change journal data, remote volumes, and purging the data of one remote volume.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Calbenex.DAL.Backup.Entities;
using Calbenex.DAL.Backup.Providers;
using Calbenex.DAL.Backup.Providers.RemoteVolumes;
using Dapper;
using Microsoft.Data.Sqlite;
using Xunit;

namespace Calbenex.Tests
{
    /// <summary>
    /// The backup catalogue's providers, each test on a new database from the stand-in schema.
    /// </summary>
    public class CatalogueTests
    {
        private readonly SqliteConnection _db;

        public CatalogueTests()
        {
            // An in-memory database lives only while this connection is open, so the connection
            // stays open for the whole test.
            _db = new SqliteConnection("Data Source=:memory:");
            _db.Open();
            // A missing resource gives a null stream, and the StreamReader constructor then
            // throws.
            using var schema = new StreamReader(typeof(CatalogueTests).Assembly.GetManifestResourceStream("LocalDatabaseSchema.sql"));
            _db.Execute(schema.ReadToEnd());
        }

        private void Sql(string sql) => _db.Execute(sql);

        /// <summary>
        /// Content blocksets 1 (HA, 100) and 2 (HB, 50), metadata blocksets 3 (M1, 10) and 4 (M2, 11);
        /// fileset 1 holds a.txt, b.txt, a folder and a symlink; old.txt is in no fileset; fileset 3 is empty.
        /// </summary>
        private void Files()
        {
            // dir/ and link point at blockset IDs that have no Blockset row.
            Sql(@"INSERT INTO Blockset (ID, Length, FullHash) VALUES (1, 100, 'HA'), (2, 50, 'HB'), (3, 10, 'M1'), (4, 11, 'M2');
                  INSERT INTO Metadataset (ID, BlocksetID) VALUES (1, 3), (2, 4);
                  INSERT INTO FileLookup (ID, PrefixID, Path, BlocksetID, MetadataID) VALUES
                    (1, 1, 'a.txt', 1, 1), (2, 1, 'b.txt', 2, 1), (3, 1, 'dir/', -100, 1), (4, 1, 'link', -200, 1), (5, 1, 'old.txt', 1, 1);
                  INSERT INTO Fileset (ID, VolumeID) VALUES (1, 10), (2, 11), (3, 12);
                  INSERT INTO FilesetEntry (FilesetID, FileID, Lastmodified) VALUES (1, 1, 1000), (1, 2, 1000), (1, 3, 1000), (1, 4, 1000);");
        }

        [Fact]
        public async Task Blocks()
        {
            var blocks = new BlockProvider(_db);
            // CreateAsync returns the new block's ID, which the hash lookup must give back.
            var b1 = await blocks.CreateAsync(new Block { Hash = "h1", Size = 10, VolumeID = 1 });
            await blocks.CreateAsync(new Block { Hash = "h2", Size = 20, VolumeID = 1 });
            await blocks.CreateAsync(new Block { Hash = "h3", Size = 30, VolumeID = 2 });
            // h2 is a blocklist hash of blockset 1, which is why it is the only volume 1 hash that
            // the next two queries return.
            Sql("INSERT INTO BlocklistHash (BlocksetID, \"Index\", Hash) VALUES (1, 0, 'h2')");

            // The lookup matches hash and size together; the same hash with size 11 finds nothing.
            Assert.Equal(b1, (await blocks.GetForHash("h1", 10)).ID);
            Assert.Null(await blocks.GetForHash("h1", 11));
            Assert.Equal(2, await blocks.CountForVolumeAsync(1));
            Assert.Equal(new[] { "h2" }, await blocks.GetHashForVolume(1));
            Assert.Equal(new[] { "h2" }, await blocks.GetBlockListForVolume(1));
            // The comparison is strict: the largest block is 30, so 20 answers true and 30 false.
            Assert.True(await blocks.ExistBlockLargerThan(20));
            Assert.False(await blocks.ExistBlockLargerThan(30));

            // The four-argument form moves a block only from the volume given first: h1 is on
            // volume 1, so asking from 2 changes 0 rows and from 1 to 3 changes 1. The
            // three-argument form then moves it to 4 whatever its current volume is.
            Assert.Equal(0, await blocks.UpdateVolumeForHash(2, 3, "h1", 10));
            Assert.Equal(1, await blocks.UpdateVolumeForHash(1, 3, "h1", 10));
            Assert.Equal(1, await blocks.UpdateVolumeForHash(4, "h1", 10));
            Assert.Equal(4, (await blocks.GetForHash("h1", 10)).VolumeID);
            Assert.Single(await blocks.GetForVolumeAsync(4));
        }

        [Fact]
        public async Task HashListsSplitBlocksetEntriesByBlocklistBlock()
        {
            var blocks = new BlockProvider(_db);
            Sql(@"INSERT INTO Block (ID, Hash, Size, VolumeID) VALUES (1, 'b0', 1, 1), (2, 'b1', 1, 1), (3, 'b2', 1, 1), (4, 'b3', 1, 1), (5, 'L0', 64, 7), (6, 'L1', 64, 7);
                  INSERT INTO BlocksetEntry (BlocksetID, ""Index"", BlockID) VALUES (9, 0, 1), (9, 1, 2), (9, 2, 3), (9, 3, 4);
                  INSERT INTO BlocklistHash (BlocksetID, ""Index"", Hash) VALUES (9, 0, 'L0'), (9, 1, 'L1');");

            // Blockset 9 has four entries and two blocklist hashes, both blocks on volume 7 with
            // size 64.
            var lists = (await blocks.GetHashLists(7, 64, 32)).Select(l => l.Hash + ">" + l.NextHash);

            // With 64 and 32 passed, each blocklist hash covers two entries: indexes 0 and 1 fall
            // under L0, 2 and 3 under L1.
            Assert.Equal(new[] { "L0>b0", "L0>b1", "L1>b2", "L1>b3" }, lists);
        }

        [Fact]
        public async Task Blocksets()
        {
            Files();
            var blocksets = new BlocksetProvider(_db);
            var id = await blocksets.CreateAsync(new Blockset { Length = 7, FullHash = "HN" });
            // The return values of CreateEntry and CreateListHash are not used; the rows are
            // checked with raw queries below.
            await blocksets.CreateEntry(new BlocksetEntry { BlocksetID = id, Index = 0, BlockID = 42 });
            await blocksets.CreateListHash(new BlocklistHash { BlocksetID = id, Index = 0, Hash = "LH" });

            // Matches on hash and length together; the same hash with length 8 gives null.
            Assert.Equal(id, await blocksets.GetIdFromHash("HN", 7));
            Assert.Null(await blocksets.GetIdFromHash("HN", 8));
            Assert.Equal(42, _db.QuerySingle<long>("SELECT BlockID FROM BlocksetEntry WHERE BlocksetID = @id", new { id }));
            Assert.Equal("LH", _db.QuerySingle<string>("SELECT Hash FROM BlocklistHash WHERE BlocksetID = @id", new { id }));
            // Argument 1 is metadataset 1, whose blockset 3 has hash M1 and length 10.
            var meta = await blocksets.GetHashAndSize(1);
            Assert.Equal("M1", meta.Hash);
            Assert.Equal(10, meta.Length);
        }

        [Fact]
        public async Task FilesAndFilesets()
        {
            Files();
            var lookups = new FileLookupProvider(_db);

            // Only a.txt and b.txt have a blockset row, so fileset 1 counts 2 files of size 100 +
            // 50 = 150, and the empty fileset 3 sums to 0.
            Assert.Equal(2, await lookups.CountAsync(1));
            Assert.Equal(150, await lookups.SizeAsync(1));
            Assert.Equal(0, await lookups.SizeAsync(3));
            // old.txt belongs to no fileset, so it is the one orphan.
            Assert.Equal(1, await lookups.CountOrphanAsync());
            // Every key given must match the stored row: with 2 in place of one of the 1s, no
            // a.txt row is found.
            Assert.Equal(1, await lookups.GetIdFor("a.txt", 1, 1, 1));
            Assert.Null(await lookups.GetIdFor("a.txt", 1, 2, 1));
            // GetHash follows file 1 to blockset 1 and returns its full hash HA.
            Assert.Equal("HA", await lookups.GetHash(1));
            // The first file returned is old.txt, ID 5.
            Assert.Equal(5, (await new FileProvider(_db).GetFirstAsync()).ID);

            // The plain form gives ID 1, time 1000 and no length; the other forms add length 100,
            // then metadata hash M1 and size 10. Fileset 3 does not hold a.txt, so it gives null.
            var plain = await lookups.GetLastModified(1, "a.txt", 1);
            Assert.Equal((1L, 1000L, (long?)null), (plain.ID, plain.Lastmodified, plain.Length));
            Assert.Equal(100, (await lookups.GetLastModifiedWithLength(1, "a.txt", 1)).Length);
            var withMeta = await lookups.GetLastModifiedWithMeta(1, "a.txt", 1);
            Assert.Equal((1000L, 100L, "M1", 10L), (withMeta.Lastmodified, withMeta.Length, withMeta.Metahash, withMeta.Metasize));
            Assert.Null(await lookups.GetLastModified(1, "a.txt", 3));

            // Fileset 2 holds a new c.txt and a.txt with changed metadata.
            var c = await lookups.CreateAsync(new FileLookup { PrefixID = 1, Path = "c.txt", BlocksetID = 1, MetadataID = 1 });
            // a2 is a second a.txt row that differs only in its metadata, so compared with fileset
            // 1, fileset 2 gains one new file and one changed file.
            var a2 = await lookups.CreateAsync(new FileLookup { PrefixID = 1, Path = "a.txt", BlocksetID = 1, MetadataID = 2 });
            var entries = new FilesetEntryProvider(_db);
            await entries.CreateAsync(new FilesetEntry { FilesetID = 2, FileID = c, Lastmodified = 2000 });
            await entries.CreateAsync(new FilesetEntry { FilesetID = 2, FileID = a2, Lastmodified = 2000 });

            var files = new FileProvider(_db);
            // Fileset 2 compared with fileset 1 gives a count of 1 (c.txt) and a modified count of
            // 1 (a.txt).
            Assert.Equal(1, await files.CompareCountAsync(2, 1, 1));
            Assert.Equal(1, await files.CompareModifiedCountAsync(2, 1, 1));

            // Fileset 1's four entries are copied into fileset 2; calling a second time adds
            // nothing more, so 2 own rows + 4 copied = 6.
            await entries.CreateFromPreviousAsync(2, 1);
            await entries.CreateFromPreviousAsync(2, 1);
            Assert.Equal(6, _db.QuerySingle<long>("SELECT COUNT(*) FROM FilesetEntry WHERE FilesetID = 2"));

            // Deleting "a.txt" from fileset 2 removes both the copied file 1 and a2, leaving 2, 3,
            // 4 and c, while fileset 1 keeps all four of its entries.
            await entries.DeleteAsync(2, "a.txt");
            Assert.Equal(new long[] { 2, 3, 4, c }, _db.Query<long>("SELECT FileID FROM FilesetEntry WHERE FilesetID = 2 ORDER BY FileID"));
            Assert.Equal(4, _db.QuerySingle<long>("SELECT COUNT(*) FROM FilesetEntry WHERE FilesetID = 1"));
        }

        [Fact]
        public async Task UnreferencedBlocksMoveToDeletedBlock()
        {
            // 'used' appears in a blockset entry and 'list' as a blocklist hash; 'free' is
            // referenced by neither.
            Sql(@"INSERT INTO Block (ID, Hash, Size, VolumeID) VALUES (1, 'used', 1, 1), (2, 'list', 2, 1), (3, 'free', 3, 1);
                  INSERT INTO BlocksetEntry (BlocksetID, ""Index"", BlockID) VALUES (1, 0, 1);
                  INSERT INTO BlocklistHash (BlocksetID, ""Index"", Hash) VALUES (1, 0, 'list');");

            // Blocks referenced by neither are moved: removed from Block and written to
            // DeletedBlock.
            await new DeletedBlockProvider(_db).CreateFromBlockAsync();

            Assert.Equal(new[] { "used", "list" }, _db.Query<string>("SELECT Hash FROM Block ORDER BY ID"));
            Assert.Equal(new[] { "free" }, _db.Query<string>("SELECT Hash FROM DeletedBlock"));
        }

        [Fact]
        public async Task ConfigurationIsReplacedWhole()
        {
            var configuration = new ConfigurationProvider(_db);
            // SetConfiguration replaces the whole set, so the second call drops blocksize and hash
            // and leaves only passphrase.
            await configuration.SetConfiguration(new Dictionary<string, string> { ["blocksize"] = "102400", ["hash"] = "SHA256" });

            Assert.True(await configuration.Exists("blocksize"));
            Assert.Equal("SHA256", (await configuration.GetFirstAsync("hash")).Value);

            await configuration.SetConfiguration(new Dictionary<string, string> { ["passphrase"] = "no" });
            Assert.False(await configuration.Exists("blocksize"));
            Assert.Single(await configuration.GetAsync());
            // A missing key throws InvalidOperationException instead of returning null.
            await Assert.ThrowsAsync<InvalidOperationException>(() => configuration.GetFirstAsync("hash"));
        }

        [Fact]
        public async Task ChangeJournalDataIsCreatedAndUpdated()
        {
            var journals = new ChangeJournalDataProvider(_db);
            var data = new ChangeJournalData { FilesetID = 1, VolumeName = "C:", JournalID = 5, NextUSN = 100, ConfigHash = "cfg" };

            var id = await journals.CreateAsync(data);
            data.NextUSN = 250;
            // The update changes NextUSN in place, and the row keeps the ID it was created with.
            await journals.UpdateAsync(data);

            var stored = (await journals.GetForFilesetAsync(1)).Single();
            Assert.Equal((id, 250L, "C:"), (stored.ID, stored.NextUSN, stored.VolumeName));
        }

        /// <summary>
        /// Builds a volume row with size 1 and operation 1; the grace time defaults to 0.
        /// </summary>
        private static RemoteVolume Volume(string name, string type, string state, long grace = 0)
            => new RemoteVolume { Name = name, Type = type, State = state, Size = 1, OperationID = 1, DeleteGraceTime = grace };

        [Fact]
        public async Task RemoteVolumes()
        {
            var volumes = new RemoteVolumeProvider(_db);
            var blocks = await volumes.CreateAsync(Volume("b1.dblock", "Blocks", "Uploaded"));
            var indexed = await volumes.CreateAsync(Volume("b2.dblock", "Blocks", "Verified"));
            var list = await volumes.CreateAsync(Volume("l1.dlist", "Files", "Uploaded"));
            await volumes.CreateAsync(Volume("l2.dlist", "Files", "Verified"));
            // b2 gets an index link and l1 is referenced by fileset 1; b1 has no index link.
            Sql($"INSERT INTO IndexBlockLink (IndexVolumeID, BlockVolumeID) VALUES (99, {indexed}); INSERT INTO Fileset (ID, VolumeID) VALUES (1, {list});");

            // The row is found by Name, and state, hash, size, operation and grace time are all
            // replaced; an unknown name throws.
            await volumes.UpdateAsync(new RemoteVolume { Name = "b1.dblock", State = "Verified", Hash = "xyz", Size = 500, OperationID = 2, DeleteGraceTime = 77 });
            var updated = await volumes.GetFirstWithNameAsync("b1.dblock");
            Assert.Equal((blocks, "Verified", "xyz", 500L, 77L), (updated.ID, updated.State, updated.Hash, updated.Size, updated.DeleteGraceTime));
            await Assert.ThrowsAsync<Exception>(() => volumes.UpdateAsync(new RemoteVolume { Name = "none", State = "Verified" }));
            // GetEntry(1) gives the volume of fileset 1, which is l1.
            Assert.Equal(list, (await volumes.GetEntry(1)).ID);
            Assert.Equal(list, await volumes.GetIdAsync("l1.dlist"));

            // b1.dblock is the only block volume without an index link, so both queries report it
            // alone.
            Assert.Equal(new[] { "b1.dblock" }, await volumes.GetMissingIndexFilesAsync());
            Assert.Equal(new[] { "b1.dblock" }, await volumes.GetMissingIndexAsync());

            // Exactly one row changes: l2.dlist becomes Deleting, while l1.dlist, which fileset 1
            // refers to, stays Uploaded.
            Assert.Equal(1, await volumes.SetDeletingStateAsync());
            Assert.Equal("Deleting", (await volumes.GetFirstWithNameAsync("l2.dlist")).State);
            Assert.Equal("Uploaded", (await volumes.GetFirstWithNameAsync("l1.dlist")).State);

            // A second l2.dlist row makes the name a duplicate; the query returns one entry, with
            // state Uploaded.
            await volumes.CreateAsync(Volume("l2.dlist", "Files", "Uploaded"));
            var duplicate = (await volumes.GetDuplicateAsync()).Single();
            Assert.Equal(("l2.dlist", "Uploaded"), (duplicate.Name, duplicate.State));
        }

        [Fact]
        public async Task UnlinkDeletesExactlyOneRowOrNothing()
        {
            var volumes = new RemoteVolumeProvider(_db);
            await volumes.CreateAsync(Volume("twice", "Blocks", "Deleting"));
            await volumes.CreateAsync(Volume("twice", "Blocks", "Deleting"));
            await volumes.CreateAsync(Volume("once", "Blocks", "Deleting"));

            // Unlink throws unless exactly one row matches both name and state: two "twice" rows
            // throw, "once" with the wrong state matches none and throws, and the right state
            // removes it.
            await Assert.ThrowsAsync<Exception>(() => volumes.Unlink("twice", "Deleting"));
            await Assert.ThrowsAsync<Exception>(() => volumes.Unlink("once", "Uploaded"));
            await volumes.Unlink("once", "Deleting");

            Assert.Equal(new[] { "twice", "twice" }, (await volumes.GetAsync()).Select(v => v.Name));
        }

        [Fact]
        public async Task RemoveDeletedOlderThanKeepsRecentAndLiveVolumes()
        {
            var volumes = new RemoteVolumeProvider(_db);
            var now = new DateTime(2026, 6, 1, 0, 0, 0, DateTimeKind.Utc);
            var epoch = Duplicati.Library.Utility.Utility.NormalizeDateTimeToEpochSeconds(now);
            // Grace times lie 10 seconds either side of now in epoch seconds; only a Deleted
            // volume past its grace time is removed, and "live" stays because it is Uploaded.
            await volumes.CreateAsync(Volume("old", "Blocks", "Deleted", epoch - 10));
            await volumes.CreateAsync(Volume("recent", "Blocks", "Deleted", epoch + 10));
            await volumes.CreateAsync(Volume("live", "Blocks", "Uploaded", epoch - 10));

            await volumes.RemoveDeletedOlderThan(now);

            Assert.Equal(new[] { "recent", "live" }, (await volumes.GetAsync()).Select(v => v.Name));
            // GetAsync with a type and a state filters on both.
            Assert.Equal(new[] { "recent" }, (await volumes.GetAsync("Blocks", "Deleted")).Select(v => v.Name));
        }

        [Fact]
        public async Task DeleteRemoteVolumePurgesOnlyThatVolumesData()
        {
            // Each of A and B has a block volume with one content block and one metadata block,
            // their blocksets, a metadataset, a file, a fileset recorded through a dlist volume,
            // and an index link.
            Sql(@"INSERT INTO Remotevolume (ID, Name, Type, State) VALUES (1, 'A.dblock', 'Blocks', 'Uploaded'), (2, 'B.dblock', 'Blocks', 'Uploaded'), (3, 'A.dlist', 'Files', 'Uploaded'), (4, 'B.dlist', 'Files', 'Uploaded');
                  INSERT INTO Block (ID, Hash, Size, VolumeID) VALUES (1, 'a', 1, 1), (2, 'b', 1, 2), (3, 'ma', 1, 1), (4, 'mb', 1, 2);
                  INSERT INTO Blockset (ID, Length, FullHash) VALUES (1, 1, 'A'), (2, 1, 'B'), (3, 1, 'MA'), (4, 1, 'MB');
                  INSERT INTO BlocksetEntry (BlocksetID, ""Index"", BlockID) VALUES (1, 0, 1), (2, 0, 2), (3, 0, 3), (4, 0, 4);
                  INSERT INTO Metadataset (ID, BlocksetID) VALUES (1, 3), (2, 4);
                  INSERT INTO FileLookup (ID, PrefixID, Path, BlocksetID, MetadataID) VALUES (1, 1, 'a', 1, 1), (2, 1, 'b', 2, 2);
                  INSERT INTO Fileset (ID, VolumeID) VALUES (1, 3), (2, 4);
                  INSERT INTO FilesetEntry (FilesetID, FileID, Lastmodified) VALUES (1, 1, 0), (2, 2, 0);
                  INSERT INTO IndexBlockLink (IndexVolumeID, BlockVolumeID) VALUES (5, 1), (6, 2);");
            var volumes = new RemoteVolumeProvider(_db);

            // Removing A.dblock deletes its blocks and everything built on them: blocksets 1 and 3
            // with their entries, metadataset 1, file a, fileset 1 with its entries, the index
            // link and the volume row. B's data and both dlist volume rows stay.
            await new DeleteRemoteVolume(volumes, _db).RemoveAsync(new[] { "A.dblock" });

            Assert.Equal(new[] { 2L, 4 }, _db.Query<long>("SELECT ID FROM Block ORDER BY ID"));
            Assert.Equal(new[] { 2L, 4 }, _db.Query<long>("SELECT ID FROM Blockset ORDER BY ID"));
            Assert.Equal(new[] { 2L, 4 }, _db.Query<long>("SELECT BlocksetID FROM BlocksetEntry ORDER BY BlocksetID"));
            Assert.Equal(new[] { 2L }, _db.Query<long>("SELECT ID FROM Metadataset"));
            Assert.Equal(new[] { 2L }, _db.Query<long>("SELECT ID FROM FileLookup"));
            Assert.Equal(new[] { 2L }, _db.Query<long>("SELECT ID FROM Fileset"));
            Assert.Equal(new[] { 2L }, _db.Query<long>("SELECT FilesetID FROM FilesetEntry"));
            Assert.Equal(new[] { 2L }, _db.Query<long>("SELECT BlockVolumeID FROM IndexBlockLink"));
            Assert.Equal(new[] { "B.dblock", "A.dlist", "B.dlist" }, (await volumes.GetAsync()).Select(v => v.Name));
            // Removing a name that is no longer present throws InvalidOperationException.
            await Assert.ThrowsAsync<InvalidOperationException>(() => new DeleteRemoteVolume(volumes, _db).RemoveAsync(new[] { "A.dblock" }));
        }
    }
}
