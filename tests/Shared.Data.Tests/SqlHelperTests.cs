/*
 * Unit tests that pin the exact SQL text SqlHelper builds from the Table, Column, Index,
 * Description and Database attributes. Person and Tag cover a nullable column, a property with no
 * Column, a protected mapped property, a length and an Index without a Column. The expected
 * strings, including doubled spaces and missing semicolons, show that each builder returns fixed
 * text that SQLiteSql appends conditions to.
 */
using System;
using System.ComponentModel;
using Shared.Data;
using Xunit;

namespace Shared.Data.Tests
{
    [Table(Name = "Person"), Database(Name = "Main")]
    public class Person
    {
        [Column(Name = "Id", IsPrimaryKey = true, DataType = typeof(int))]
        public int Id { get; set; }

        [Column(Name = "FullName", DataType = typeof(string), CanBeNull = true), Index("name"), Description("shown name")]
        public string Name { get; set; }

        [Column(Name = "Age", DataType = typeof(int))]
        public int Age { get; set; }

        /// <summary>
        /// Has no Column attribute, so it is absent from the schema and from every statement.
        /// </summary>
        public string NotMapped { get; set; }
    }

    [Table(Name = "Tag")]
    public class Tag
    {
        [Column(Name = "Id", IsPrimaryKey = true, DataType = typeof(int))]
        public int Id { get; set; }

        /// <summary>
        /// Protected yet still mapped: Text appears in Tag's CREATE TABLE with length 20.
        /// </summary>
        [Column(Name = "Text", DataType = typeof(string), Length = 20)]
        protected string Text { get; set; }

        [Column(Name = "Uses", DataType = typeof(long))]
        public long Uses { get; set; }

        /// <summary>
        /// An Index without a Column adds no index statement, so Tag's index query is empty.
        /// </summary>
        [Index("loose")]
        public string Loose { get; set; }
    }

    public class SqlHelperTests
    {
        static readonly Type P = typeof(Person);

        [Fact]
        public void SchemaReadsTheAttributesAndTheKey()
        {
            var schema = SqlHelper.GetSchema(P);
            Assert.Equal("Person", schema.Table.Name);
            Assert.Equal("Main", schema.Database.Name);
            // Columns keep property order and use column names, FullName rather than Name.
            Assert.Equal(new[] { "Id", "FullName", "Age" }, schema.Columns.ConvertAll(c => c.Column.Name));
            Assert.Equal("name", schema.Columns[1].Index.Name);
            Assert.Equal("shown name", schema.Columns[1].Description.Description);
            Assert.Equal("Id", SqlHelper.GetPrimaryKey(P).Property.Name);
        }

        /// <summary>
        /// For DbType.SQL a string needs a length: 0 gives null and -1 gives nvarchar(max); an
        /// unmapped type such as object, and the MySQL case, also give null.
        /// </summary>
        [Theory]
        [InlineData(DbType.SQLite, typeof(long), 0, "INTEGER")]
        [InlineData(DbType.SQLite, typeof(Guid), 0, "TEXT")]
        [InlineData(DbType.SQLite, typeof(double), 0, "real")]
        [InlineData(DbType.SQLite, typeof(byte[]), 0, "BLOB")]
        [InlineData(DbType.SQLite, typeof(object), 0, null)]
        [InlineData(DbType.SQL, typeof(string), 0, null)]
        [InlineData(DbType.SQL, typeof(string), -1, "nvarchar(max)")]
        [InlineData(DbType.SQL, typeof(byte[]), 16, "varbinary(16)")]
        [InlineData(DbType.SQL, typeof(DateTimeOffset), 0, "datetimeoffset")]
        [InlineData(DbType.MySQL, typeof(int), 0, null)]
        public void ColumnSchemaPerDialect(DbType db, Type type, int length, string expected)
        {
            Assert.Equal(expected, new ColumnAttribute { DataType = type, Length = length }.Schema(db));
        }

        [Fact]
        public void TableAndIndexStatements()
        {
            // The SQLite key becomes INTEGER PRIMARY KEY AUTOINCREMENT while DbType.SQL uses
            // IDENTITY; CanBeNull decides NULL versus NOT NULL.
            Assert.Equal("CREATE TABLE Person (Id INTEGER PRIMARY KEY AUTOINCREMENT,FullName TEXT  NULL,Age INTEGER  NOT NULL)",
                SqlHelper.BuildCreateTableQuery(P, DbType.SQLite));
            Assert.Equal("DROP TABLE Person ", SqlHelper.BuildDropTableQuery(P));
            // Index names join the table and index name, Person_name, and target the column name.
            Assert.Equal("CREATE INDEX Person_name ON Person(FullName);", SqlHelper.BuildCreateIndexQuery(P));
            Assert.Equal("CREATE TABLE Tag (Id int PRIMARY KEY IDENTITY,Text nvarchar(20)  NOT NULL,Uses bigint  NOT NULL)",
                SqlHelper.BuildCreateTableQuery(typeof(Tag), DbType.SQL));
            Assert.Equal("", SqlHelper.BuildCreateIndexQuery(typeof(Tag)));
        }

        [Fact]
        public void InsertLeavesOutTheKeyAndNamesParametersAfterProperties()
        {
            // Columns use column names but parameters use property names, so @Name binds
            // Person.Name to FullName; the key is left out.
            Assert.Equal("INSERT INTO Person (FullName,Age) VALUES (@Name,@Age);", SqlHelper.BuildInsertQuery(P, false));
            Assert.Equal("INSERT INTO Person  VALUES (@Name,@Age);", SqlHelper.BuildInsertQuery(P, true));
            // Passing an object drops the trailing semicolon.
            Assert.Equal("INSERT INTO Person (FullName,Age) VALUES (@Name,@Age)", SqlHelper.BuildInsertQuery(P, false, new Person()));
        }

        [Fact]
        public void UpdateByObjectByFlagAndBracketOnly()
        {
            Assert.Equal("UPDATE Person SET FullName = @Name,Age = @Age WHERE Id = @Id", SqlHelper.BuildUpdateQuery(P, false, false, new Person()));
            // With the flag the statement stops at the key column, so a condition such as " = 3"
            // completes it.
            Assert.Equal("UPDATE Person SET FullName = @Name,Age = @Age WHERE Id", SqlHelper.BuildUpdateQuery(P, false, true));
            // The first flag names parameters after columns, @FullName, with added spaces and no
            // WHERE.
            Assert.Equal("UPDATE Person SET FullName = @FullName ,Age = @Age ", SqlHelper.BuildUpdateQuery(P, true, false));
        }

        [Fact]
        public void SelectAndDeleteForms()
        {
            // The first flag lists the columns instead of selecting *.
            Assert.Equal("SELECT Id,FullName,Age FROM Person", SqlHelper.BuildSelectQuery(P, true, false));
            Assert.Equal("SELECT  *  FROM Person WHERE Id = @Id", SqlHelper.BuildSelectQuery(P, false, false, new Person()));
            Assert.Equal("SELECT  *  FROM Person WHERE Id", SqlHelper.BuildSelectQuery(P, false, true));
            Assert.Equal("DELETE FROM Person", SqlHelper.BuildDeleteQuery(P, false));
            Assert.Equal("DELETE FROM Person WHERE Id = @Id", SqlHelper.BuildDeleteQuery(P, false, new Person()));
            Assert.Equal("DELETE FROM Person WHERE Id", SqlHelper.BuildDeleteQuery(P, true));
        }

        [Fact]
        public void AggregatesOverTheKey()
        {
            // The flag again leaves the statement at the key column for a condition.
            Assert.Equal("SELECT MAX(Id) FROM Person WHERE Id", SqlHelper.BuildMaxPrimaryQuery(P, true));
            Assert.Equal("SELECT MIN(Id) FROM Person", SqlHelper.BuildMinPrimaryQuery(P, false));
            Assert.Equal("SELECT COUNT(*) FROM Person", SqlHelper.BuildCountPrimaryQuery(P));
        }
    }
}
