/*
 * Declares the database kinds and source kinds used by the data layer, and the ISql contract for a
 * backend. The contract covers raw execution and queries, transactions, table and index upkeep,
 * and typed insert, update, select and delete calls, several of which take an optional
 * DbTransaction defaulting to null. Inside Shared.Data, this DbType takes precedence over
 * System.Data.DbType from the using directive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;

namespace Shared.Data
{
    public enum SourceType
    {
        NA,
        Table,
        View,
        StoredProcedure,
        Function
    }

    /// <summary>
    /// Chooses the branch in ColumnAttribute.Schema and the key syntax in BuildCreateTableQuery,
    /// where MySQL has no branch of its own.
    /// </summary>
    public enum DbType
    {
        SQLite,
        SQL,
        MySQL
    }
    public interface ISql
    {
        void Execute(string query);
        IEnumerable<T> Query<T>(string query);
        DbTransaction BeginTransaction();
        void Commit(DbTransaction tran);
        void CreateTable(Type type);
        void CompactDatabase();
        void RebuildIndex();
        void DropTable(Type type);
        bool IsTableExist(Type type);
        bool IsExist<tc>(object obj, DbTransaction transaction = null);
        void UpdateOrInsert<tc>(object obj, DbTransaction transaction = null);
        void Insert(object obj, DbTransaction transaction = null);
        void InsertRange(IEnumerable<object> objects, DbTransaction transaction = null);
        void Update(object obj, string condition, System.Data.Common.DbTransaction transaction = null);
        void Update(object obj, DbTransaction transaction = null);
        IEnumerable<tc> Select<tc>(string condition = null, string table = null);        
        IEnumerable<tc> Select<tc>(object obj, string table = null);
        int Delete<tc>(string condition = null, DbTransaction transaction = null);
    }
}
