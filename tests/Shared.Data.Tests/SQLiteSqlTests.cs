/*
 * Integration tests that run SQLiteSql against a fresh database file per test, using the Note
 * table with a nullable date, an offset date, a Guid and an indexed title. Because each database
 * starts empty, inserted rows get Ids 1, 2, 3 in insert order, which the conditions and key
 * lookups below depend on.
 */
using System;
using System.IO;
using System.Linq;
using Shared.Data;
using Xunit;

namespace Shared.Data.Tests
{
    [Table(Name = "Note")]
    public class Note
    {
        [Column(Name = "Id", IsPrimaryKey = true, DataType = typeof(int))]
        public int Id { get; set; }

        /// <summary>
        /// Index("title") produces an index named Note_title, checked in the first test.
        /// </summary>
        [Column(Name = "Title", DataType = typeof(string)), Index("title")]
        public string Title { get; set; }

        [Column(Name = "At", DataType = typeof(DateTime?), CanBeNull = true)]
        public DateTime? At { get; set; }

        [Column(Name = "Stamp", DataType = typeof(DateTimeOffset))]
        public DateTimeOffset Stamp { get; set; }

        [Column(Name = "Code", DataType = typeof(Guid))]
        public Guid Code { get; set; }
    }

    public class SQLiteSqlTests
    {
        /// <summary>
        /// The milliseconds and the +2 hour offset check that the handlers keep both on a round
        /// trip.
        /// </summary>
        static Note NewNote(string title) => new Note
        {
            Title = title,
            At = new DateTime(2026, 3, 4, 5, 6, 7, 890),
            Stamp = new DateTimeOffset(2026, 3, 4, 5, 6, 7, TimeSpan.FromHours(2)),
            Code = Guid.NewGuid()
        };

        static ISql Open()
        {
            // A new file under the temp folder on each call, so tests never share rows.
            ISql sql = new SQLiteSql("Data Source=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db"));
            sql.CreateTable(typeof(Note));
            return sql;
        }

        [Fact]
        public void CreatesFindsAndDropsTheTableWithItsIndex()
        {
            var sql = Open();
            Assert.True(sql.IsTableExist(typeof(Note)));
            Assert.Equal(new[] { "Note_title" }, sql.Query<string>("SELECT name FROM sqlite_master WHERE type = 'index'"));
            sql.RebuildIndex();
            sql.CompactDatabase();
            sql.DropTable(typeof(Note));
            Assert.False(sql.IsTableExist(typeof(Note)));
        }

        [Fact]
        public void InsertedValuesReadBackEqual()
        {
            var sql = Open();
            var notes = new[] { NewNote("a"), NewNote("b"), NewNote("c") };
            // One null At checks that a nullable column round-trips as null.
            notes[1].At = null;
            sql.InsertRange(notes);
            var read = sql.Select<Note>().ToList();
            Assert.Equal(new[] { 1, 2, 3 }, read.Select(n => n.Id));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(notes[i].Title, read[i].Title);
                Assert.Equal(notes[i].At, read[i].At);
                Assert.Equal(notes[i].Stamp, read[i].Stamp);
                Assert.Equal(notes[i].Code, read[i].Code);
            }
        }

        [Fact]
        public void SelectByConditionByObjectAndFromAnotherTable()
        {
            var sql = Open();
            sql.InsertRange(new[] { NewNote("a"), NewNote("b"), NewNote("c") });
            Assert.Equal(new[] { "b", "c" }, sql.Select<Note>(" > 1").Select(n => n.Title));
            // The object overload matches on its key, Id 2.
            Assert.Equal("b", sql.Select<Note>(new Note { Id = 2 }).Single().Title);
            sql.Execute("CREATE VIEW FirstNote AS SELECT * FROM Note WHERE Id = 1");
            Assert.Equal("a", sql.Select<Note>(null, "FirstNote").Single().Title);
            // With the view as table, the key lookup runs against the view, which holds only Id 1,
            // so nothing matches.
            Assert.Empty(sql.Select<Note>(new Note { Id = 2 }, "FirstNote"));
        }

        [Fact]
        public void UpdatesByKeyAndByCondition()
        {
            var sql = Open();
            sql.InsertRange(new[] { NewNote("a"), NewNote("b"), NewNote("c") });
            var first = NewNote("first");
            first.Id = 1;
            // Updates by key: only the row with Id 1 changes, including its Code.
            sql.Update(first);
            sql.Update(NewNote("rest"), " > 1");
            Assert.Equal(new[] { "first", "rest", "rest" }, sql.Select<Note>().Select(n => n.Title));
            Assert.Equal(first.Code, sql.Select<Note>(" = 1").Single().Code);
            // The cast picks the condition overload, since a bare null would be ambiguous with the
            // transaction overload; null then updates every row.
            sql.Update(NewNote("all"), (string)null);
            Assert.All(sql.Select<Note>(), n => Assert.Equal("all", n.Title));
        }

        [Fact]
        public void UpdateOrInsertUpdatesAnExistingKeyAndInsertsAnUnknownOne()
        {
            var sql = Open();
            var note = NewNote("a");
            note.Id = 7;
            Assert.False(sql.IsExist<Note>(note));
            // Id 7 is absent, so this inserts, but the insert leaves out the key and the row gets
            // Id 1; "b" then gets Id 2, and the update by Id 1 renames the first row.
            sql.UpdateOrInsert<Note>(note);
            sql.Insert(NewNote("b"));
            var existing = NewNote("changed");
            existing.Id = 1;
            Assert.True(sql.IsExist<Note>(existing));
            sql.UpdateOrInsert<Note>(existing);
            Assert.Equal(new[] { "changed", "b" }, sql.Select<Note>().Select(n => n.Title));
        }

        [Fact]
        public void DeleteCountsTheRowsItRemoves()
        {
            var sql = Open();
            sql.InsertRange(new[] { NewNote("a"), NewNote("b"), NewNote("c") });
            Assert.Equal(1, sql.Delete<Note>(" = 2"));
            // Once Id 2 is gone, a null condition removes the remaining two rows.
            Assert.Equal(2, sql.Delete<Note>());
            Assert.Empty(sql.Select<Note>());
        }

        [Fact]
        public void CommittedTransactionKeepsItsRows()
        {
            var sql = Open();
            var tran = sql.BeginTransaction();
            sql.Insert(NewNote("a"), tran);
            sql.UpdateOrInsert<Note>(NewNote("b"), tran);
            // Both writes joined the transaction, so both rows are read back after the commit.
            sql.Commit(tran);
            Assert.Equal(new[] { "a", "b" }, sql.Select<Note>().Select(n => n.Title));
        }
    }
}
