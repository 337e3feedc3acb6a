/*
 * Implements ISql by pairing statements built by SqlHelper with Dapper calls on one SQLite
 * connection that the constructor opens and the methods reuse. Methods taking a condition append
 * it to a statement that ends at the key column name, so a null condition leaves no WHERE and the
 * call covers every row. Object overloads instead bind the object's properties as parameters and
 * match on its key. A transaction from BeginTransaction applies only to the calls it is passed to.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Microsoft.Data.Sqlite;

namespace Shared.Data
{
    /// <summary>
    /// ISql over one open SQLite connection. Statements come from SqlHelper with DbType.SQLite; a
    /// condition is the text that follows the key column name, such as " = 5", and null means no
    /// WHERE at all.
    /// </summary>
    public class SQLiteSql : ISql
    {
        private readonly SqliteConnection connection;

        /// <summary>
        /// Registers the date and Guid handlers with Dapper's global SqlMapper once, before the
        /// first instance can run a query, so those types are converted on every read and
        /// parameter.
        /// </summary>
        static SQLiteSql()
        {
            SqlMapper.AddTypeHandler(DateTimeOffsetTypeHandler.Default);
            SqlMapper.AddTypeHandler(DateTimeTypeHandler.Default);
            SqlMapper.AddTypeHandler(new GuidTypeHandler());
        }

        public SQLiteSql(string connectionString)
        {
            connection = new SqliteConnection(connectionString);
            connection.Open();
        }

        public void Execute(string query) => connection.Execute(query);

        public IEnumerable<T> Query<T>(string query) => connection.Query<T>(query);

        public DbTransaction BeginTransaction() => connection.BeginTransaction();

        public void Commit(DbTransaction tran) => tran.Commit();

        public void CreateTable(Type type)
        {
            connection.Execute(SqlHelper.BuildCreateTableQuery(type, DbType.SQLite));
            var indexes = SqlHelper.BuildCreateIndexQuery(type);
            // The index statement is empty when no mapped column carries an Index, and an empty
            // command is not sent.
            if (indexes.Length > 0)
            {
                connection.Execute(indexes);
            }
        }

        public void CompactDatabase() => connection.Execute("VACUUM", commandType: CommandType.Text);

        public void RebuildIndex() => connection.Execute("REINDEX", commandType: CommandType.Text);

        public void DropTable(Type type) => connection.Execute(SqlHelper.BuildDropTableQuery(type));

        /// <summary>
        /// Counts sqlite_master rows whose name is the mapped table name, with the name bound as a
        /// parameter.
        /// </summary>
        public bool IsTableExist(Type type) =>
            connection.ExecuteScalar<long>("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @name",
                new { name = SqlHelper.GetSchema(type).Table.Name }) > 0;

        public bool IsExist<tc>(object obj, DbTransaction transaction = null) =>
            connection.Query(SqlHelper.BuildSelectQuery(typeof(tc), false, false, obj), obj, transaction).Any();

        /// <summary>
        /// Checks and then writes as two statements; passing the same transaction keeps both inside
        /// it.
        /// </summary>
        public void UpdateOrInsert<tc>(object obj, DbTransaction transaction = null)
        {
            if (IsExist<tc>(obj, transaction))
            {
                Update(obj, transaction);
            }
            else
            {
                Insert(obj, transaction);
            }
        }

        /// <summary>
        /// The key column is left out of the INSERT, so SQLite assigns it and the object's own key
        /// value is ignored.
        /// </summary>
        public void Insert(object obj, DbTransaction transaction = null) =>
            connection.Execute(SqlHelper.BuildInsertQuery(obj.GetType(), false, obj), obj, transaction);

        public void InsertRange(IEnumerable<object> objects, DbTransaction transaction = null)
        {
            foreach (var obj in objects)
            {
                Insert(obj, transaction);
            }
        }

        /// <summary>
        /// With " &gt; 1" the statement reads ...WHERE Id &gt; 1; with null no WHERE is built and
        /// appending null adds nothing, so every row changes.
        /// </summary>
        public void Update(object obj, string condition, DbTransaction transaction = null) =>
            connection.Execute(SqlHelper.BuildUpdateQuery(obj.GetType(), false, condition != null) + condition, obj, transaction);

        public void Update(object obj, DbTransaction transaction = null) =>
            connection.Execute(SqlHelper.BuildUpdateQuery(obj.GetType(), false, false, obj), obj, transaction);

        /// <summary>
        /// The optional table replaces the mapped table name in the FROM clause, for example a view
        /// with the same columns.
        /// </summary>
        public IEnumerable<tc> Select<tc>(string condition = null, string table = null) =>
            connection.Query<tc>(From<tc>(SqlHelper.BuildSelectQuery(typeof(tc), false, condition != null), table) + condition);

        public IEnumerable<tc> Select<tc>(object obj, string table = null) =>
            connection.Query<tc>(From<tc>(SqlHelper.BuildSelectQuery(typeof(tc), false, false, obj), table), obj);

        /// <summary>
        /// Execute returns the affected row count, and a null condition deletes every row.
        /// </summary>
        public int Delete<tc>(string condition = null, DbTransaction transaction = null) =>
            connection.Execute(SqlHelper.BuildDeleteQuery(typeof(tc), condition != null) + condition, null, transaction);

        /// <summary>
        /// Reads the given table, when there is one, in place of the class's own.
        /// </summary>
        private static string From<tc>(string query, string table) =>
            table == null ? query : query.Replace(" FROM " + SqlHelper.GetSchema(typeof(tc)).Table.Name, " FROM " + table);
    }
}
