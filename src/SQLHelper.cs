/*
 * Builds SQL text for tables described by attributes. GetSchema reflects a type once and caches
 * the result by full type name, and every builder starts from that schema, skipping entries
 * without a ColumnAttribute. Table and column names are joined into the text as they stand, while
 * row values are left as @-prefixed parameter names for the caller to bind. Several builders can
 * end a WHERE clause right after the key column name, leaving the caller to append the comparison.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Dapper;

namespace Shared.Data
{
    public static class SqlHelper
    {
        /// <summary>
        /// Cache of reflected schemas keyed by Type.FullName. It is filled on first request and
        /// never cleared, so a later type with the same FullName gets the first one's schema.
        /// </summary>
        static SortedList<string, TableSchema> schemas = new SortedList<string, TableSchema>();
        /// <summary>
        /// Cache of the first key column per type. Types with no key are not stored, so they are
        /// searched again on every call.
        /// </summary>
        static SortedList<string, ColumnSchema> primaries = new SortedList<string, ColumnSchema>();

        public static TableSchema GetSchema(Type type)
        {
            TableSchema schema;
            MemberInfo[] properties = null;
            if (schemas.TryGetValue(type.FullName, out schema)) { return schema; }
            schema = new TableSchema();
            // Non-public instance members are included, so private properties carrying attributes
            // also become columns.
            properties = type.GetMembers(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var attr in type.GetCustomAttributes())
            {
                if (attr is TableAttribute)
                {
                    schema.Table = attr as TableAttribute;
                }
                if (attr is DatabaseAttribute)
                {
                    schema.Database = attr as DatabaseAttribute;
                }
            }
            foreach (var pro in properties.Where(f => f.MemberType == MemberTypes.Property))
            {
                var ca = Attribute.GetCustomAttribute(pro, typeof(ColumnAttribute)) as ColumnAttribute;
                var da = Attribute.GetCustomAttribute(pro, typeof(DescriptionAttribute)) as DescriptionAttribute;
                var ia = Attribute.GetCustomAttribute(pro, typeof(IndexAttribute)) as IndexAttribute;
                // A property with only a Description or Index attribute is still added with Column
                // null, and every builder skips such entries.
                if (ca != null || da != null || ia != null)
                {
                    schema.Columns.Add(new ColumnSchema
                    {
                        Column = ca,
                        Index = ia,
                        Description = da,
                        Property = (PropertyInfo)pro
                    });
                }
            }
            schemas.Add(type.FullName, schema);
            return schema;
        }

        public static ColumnSchema GetPrimaryKey(Type type)
        {
            ColumnSchema primary;
            if (primaries.TryGetValue(type.FullName, out primary)) { return primary; }
            // The first column in member order marked IsPrimaryKey is returned and cached.
            foreach (var columnSchema in GetSchema(type).Columns)
            {
                if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == true)
                {
                    primaries.Add(type.FullName, columnSchema);
                    return columnSchema;
                }
            }
            return null;
        }

        /// <summary>
        /// Emits one CREATE TABLE statement with the columns in reflection order. Example: a key Id
        /// of Int32 plus Name with DataType string, Length 50 and CanBeNull gives, under SQL,
        /// CREATE TABLE Users (Id int PRIMARY KEY IDENTITY,Name nvarchar(50)  NULL).
        /// </summary>
        public static string BuildCreateTableQuery(Type type, DbType db, string tablename = null)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            bool IsFirstColumn = true;
            sb.Append("CREATE TABLE " + schema.Table.Name + " (");
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null)
                {
                    // The comma goes before every column except the first, so no trailing comma is
                    // left.
                    if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }
                    // The key column gets no NULL or NOT NULL clause. For an Int32 key under
                    // SQLite the text reads "Id INTEGER PRIMARY KEY AUTOINCREMENT", under SQL
                    // Server "Id int PRIMARY KEY IDENTITY".
                    if (columnSchema.Column.IsPrimaryKey == true)
                    {
                        sb.Append(columnSchema.Column.Name + " " + columnSchema.Column.Schema(db) + " PRIMARY KEY");
                        if (columnSchema.Column.DataType == typeof(Int32))
                        {
                            // SQLite accepts AUTOINCREMENT only on an INTEGER PRIMARY KEY, which
                            // is what Int32 maps to there. SQL Server spells it IDENTITY.
                            sb.Append(db == DbType.SQL ? " IDENTITY" : " AUTOINCREMENT");
                        }
                    }
                    else
                    {
                        // A null from Schema concatenates as an empty string, so an unmapped type
                        // leaves the column without a type name.
                        sb.Append(columnSchema.Column.Name + " " + columnSchema.Column.Schema(db) + " ");
                    }

                    // Placed after both branches so that only non-key columns get a nullability
                    // clause.
                    if(columnSchema.Column.IsPrimaryKey == false)
                    {
                        if (columnSchema.Column.CanBeNull)
                        {
                            sb.Append(" NULL");
                        }
                        else
                        {
                            sb.Append(" NOT NULL");
                        }
                    }
                }
            }
            sb.Append(")");
            return sb.ToString();
        }


        public static string BuildDropTableQuery(Type type)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            sb.Append("DROP TABLE " + schema.Table.Name + " ");
            return sb.ToString();
        }

        /// <summary>
        /// Emits one statement per column that has both Index and Column attributes, each ending in
        /// a semicolon. Example: table Users, index ix on column Email gives CREATE INDEX Users_ix
        /// ON Users(Email);. With no indexed column, the result is empty.
        /// </summary>
        public static string BuildCreateIndexQuery(Type type)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Index != null && columnSchema.Column != null)
                {
                    sb.Append("CREATE INDEX " + schema.Table.Name + "_" + columnSchema.Index.Name + " ON " + schema.Table.Name + "(" + columnSchema.Column.Name + ");");
                }
            }
            return sb.ToString();
        }

        public static string BuildInsertQuery(Type type, bool IsBracketOnly, object obj = null)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            sb.Append("INSERT INTO " + schema.Table.Name + " ");
            bool IsFirstColumn = true;
            if (IsBracketOnly == false)
            {
                IsFirstColumn = true;                
                sb.Append("(");
                foreach (var columnSchema in schema.Columns)
                {
                    if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == false)
                    {
                        if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }
                        sb.Append(columnSchema.Column.Name ?? "");
                    }
                }
                sb.Append(")");
            }

            // obj is never read. Only whether it is null changes the tail, and non-null leaves out
            // the semicolon.
            if (obj == null)
            {
                IsFirstColumn = true;
                // The column list uses column names, but parameters use property names, so values
                // must be bound by property name.
                sb.Append(" VALUES (");
                foreach (var columnSchema in schema.Columns)
                {
                    if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == false)
                    {
                        if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }
                        sb.Append("@" + columnSchema.Property.Name);
                    }
                }
                sb.Append(");");
            }
            else
            {
                IsFirstColumn = true;
                sb.Append(" VALUES (");
                foreach (var columnSchema in schema.Columns)
                {
                    if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == false)
                    {
                        if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }
                        sb.Append("@" + columnSchema.Property.Name);
                    }
                }
                sb.Append(")");
            }
            return sb.ToString();
        }

        /// <summary>
        /// With IsBracketOnly, parameters are named after the column, otherwise after the property.
        /// </summary>
        public static string BuildUpdateQuery(Type type, bool IsBracketOnly, bool IsAttachPrimaryCondition, object obj = null)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            ColumnSchema primaryKeyColumn = null;
            bool IsFirstColumn = true;
            sb.Append("UPDATE " + schema.Table.Name + " SET ");
            // Finds the first key column. The loop below reassigns it, so with several keys the
            // last one ends up in the WHERE.
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == true)
                {
                    primaryKeyColumn = columnSchema;
                    break;
                }
            }
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null)
                {
                    if (columnSchema.Column.IsPrimaryKey == true)
                    {
                        primaryKeyColumn = columnSchema;
                    }
                    else
                    {
                        if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }

                        if (IsBracketOnly == true)
                        {
                            // Each pair keeps a trailing space here, for example "Name = @Name
                            // ,Age = @Age ".
                            sb.Append(columnSchema.Column.Name + " = @" + columnSchema.Column.Name + " ");
                        }
                        else
                        {
                            // Example: column user_name on property UserName gives user_name =
                            // @UserName.
                            sb.Append(string.Format("{0} = @{1}", columnSchema.Column.Name, columnSchema.Property.Name));
                        }
                    }
                }
            }

            if (obj != null && primaryKeyColumn != null)
            {
                // Example: UPDATE Users SET Name = @Name WHERE Id = @Id, where @Id is named after
                // the key's property.
                sb.Append(" WHERE " + primaryKeyColumn.Column.Name + " = @" + primaryKeyColumn.Property.Name);
            }
            else if (IsAttachPrimaryCondition && primaryKeyColumn != null)
            {
                // The text ends after the key column name, so the caller must append the operator
                // and value. With no key column, neither branch adds a WHERE and the text updates
                // every row.
                sb.Append(" WHERE " + primaryKeyColumn.Column.Name);
            }

            return sb.ToString();
        }

        /// <summary>
        /// With IsBracket, every column including the key is listed by name, and the key is taken
        /// during listing (the last one if several). Otherwise * is used and the first key is
        /// looked up on its own.
        /// </summary>
        public static string BuildSelectQuery(Type type, bool IsBracket, bool IsAttachPrimaryCondition, object obj = null)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            ColumnSchema primaryKeyColumn = null;
            bool IsFirstColumn = true;
            sb.Append("SELECT ");
            if (IsBracket == true)
            {
                foreach (var columnSchema in schema.Columns)
                {
                    if (columnSchema?.Column != null)
                    {
                        if (IsFirstColumn == false) { sb.Append(","); } else { IsFirstColumn = false; }
                        sb.Append(columnSchema.Column.Name ?? "");
                        if (columnSchema.Column.IsPrimaryKey == true)
                        {
                            primaryKeyColumn = columnSchema;
                        }
                    }
                }
            }
            else
            {
                foreach (var columnSchema in schema.Columns)
                {
                    if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == true)
                    {
                        primaryKeyColumn = columnSchema;
                        break;
                    }
                }
                sb.Append(" * ");
            }
            sb.Append(" FROM " + schema.Table.Name);

            if (obj != null && primaryKeyColumn != null)
            {
                // Example: SELECT Id,Name FROM Users WHERE Id = @Id.
                sb.Append(string.Format(" WHERE {0} = @{1}", primaryKeyColumn.Column.Name, primaryKeyColumn.Property.Name));
            }
            else if (IsAttachPrimaryCondition && primaryKeyColumn != null)
            {
                sb.Append(" WHERE " + primaryKeyColumn.Column.Name);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Needs a key column. Without one, primaryKeyColumn stays null and reading its Column
        /// throws NullReferenceException. When there are several key columns, the last one found is
        /// used.
        /// </summary>
        public static string BuildMaxPrimaryQuery(Type type, bool IsAttachPrimaryCondition)
        {
            TableSchema schema = GetSchema(type);
            ColumnSchema primaryKeyColumn = null;
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null)
                {
                    if (columnSchema.Column.IsPrimaryKey == true)
                    {
                        primaryKeyColumn = columnSchema;
                    }
                }
            }
            if (IsAttachPrimaryCondition)
            {
                // Ends after the key name for the caller to finish, for example SELECT MAX(Id)
                // FROM Users WHERE Id followed by the caller's comparison.
                return "SELECT MAX(" + primaryKeyColumn.Column.Name + ") FROM " + schema.Table.Name + " WHERE " + primaryKeyColumn.Column.Name;
            }
            else
            {
                return "SELECT MAX(" + primaryKeyColumn.Column.Name + ") FROM " + schema.Table.Name;
            }
        }

        /// <summary>
        /// Works like the MAX builder, using MIN and needing a key column in the same way.
        /// </summary>
        public static string BuildMinPrimaryQuery(Type type, bool IsAttachPrimaryCondition)
        {
            TableSchema schema = GetSchema(type);
            ColumnSchema primaryKeyColumn = null;
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == true)
                {
                    primaryKeyColumn = columnSchema;
                }
            }
            if (IsAttachPrimaryCondition)
            {
                return "SELECT MIN(" + primaryKeyColumn.Column.Name + ") FROM " + schema.Table.Name + " WHERE " + primaryKeyColumn.Column.Name;
            }
            else
            {
                return "SELECT MIN(" + primaryKeyColumn.Column.Name + ") FROM " + schema.Table.Name;
            }
        }

        public static string BuildCountPrimaryQuery(Type type)
        {
            TableSchema schema = GetSchema(type);
            // Counts every row of the table and does not look at any column.
            return "SELECT COUNT(*) FROM " + schema.Table.Name;
        }

        /// <summary>
        /// Without obj and without IsAttachPrimaryCondition, or when there is no key column, the
        /// text has no WHERE and deletes every row.
        /// </summary>
        public static string BuildDeleteQuery(Type type, bool IsAttachPrimaryCondition, object obj = null)
        {
            StringBuilder sb = new StringBuilder();
            TableSchema schema = GetSchema(type);
            ColumnSchema primaryKeyColumn = null;
            foreach (var columnSchema in schema.Columns)
            {
                if (columnSchema?.Column != null && columnSchema.Column.IsPrimaryKey == true)
                {
                    primaryKeyColumn = columnSchema;
                }
            }
            sb.Append("DELETE FROM " + schema.Table.Name);

            if (obj != null && primaryKeyColumn != null)
            {
                // Example: DELETE FROM Users WHERE Id = @Id.
                sb.Append(string.Format(" WHERE {0} = @{1}", primaryKeyColumn.Column.Name, primaryKeyColumn.Property.Name));
            }
            else if (IsAttachPrimaryCondition && primaryKeyColumn != null)
            {
                sb.Append(" WHERE " + primaryKeyColumn.Column.Name);
            }
            return sb.ToString();
        }
    }
}
