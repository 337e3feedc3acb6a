/*
 * Marks a property as a table column and carries its name, key and nullability flags, CLR type and
 * length. Schema turns that CLR type into the column type text for a given database kind. The type
 * it checks is the DataType property, not the property's own type, so DataType must be set on any
 * column that goes into a CREATE TABLE. Types with no mapping come back as null, and MySQL has no
 * branch, so it also gets null.
 */
using System;
using System.Linq;

namespace Shared.Data
{
    public class ColumnAttribute : Attribute
    {
        private string _name;
        /// <summary>
        /// Created once per attribute instance and returned as TypeId, so each applied attribute
        /// counts as distinct even when its settings match another one.
        /// </summary>
        protected Guid instanceGUID = Guid.NewGuid();
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// The query builders read this flag. A key column is left out of INSERT column lists and
        /// UPDATE SET lists, and it supplies the column for WHERE clauses.
        /// </summary>
        public virtual bool IsPrimaryKey { get; set; }
        /// <summary>
        /// Read only for non-key columns, where true adds NULL and false adds NOT NULL in CREATE
        /// TABLE.
        /// </summary>
        public virtual bool CanBeNull { get; set; }
        /// <summary>
        /// Checked by exact Type, so a nullable type matches only where it is listed. DateTime?
        /// matches under SQLite, but under SQL the nullable forms fall through to null.
        /// </summary>
        public virtual Type DataType { get; set; }
        /// <summary>
        /// Read only for string, char array and byte array under SQL. The default 0 gives no type
        /// and -1 means max.
        /// </summary>
        public virtual int Length { get; set; }
        public override object TypeId
        {
            get { return this.instanceGUID; }
        }
        /// <summary>
        /// Returns the column type text for dbType. Under SQLite, Boolean and integral types give
        /// INTEGER, while dates, times, Guid, Char and Decimal are stored as TEXT. For example,
        /// DataType typeof(long) gives INTEGER for SQLite and bigint for SQL.
        /// </summary>
        public string Schema(DbType dbType)
        {
            if (dbType == DbType.SQLite)
            {
                if (DataType == typeof(System.Boolean) || DataType == typeof(System.Byte) || DataType == typeof(System.Int16) || DataType == typeof(System.Int32) || DataType == typeof(System.Int64)
                || DataType == typeof(System.UInt16) || DataType == typeof(System.UInt32) || DataType == typeof(System.UInt64) || DataType == typeof(System.SByte)
                || DataType == typeof(System.UInt16) || DataType == typeof(System.UInt32) || DataType == typeof(System.UInt64))
                {
                    return "INTEGER";
                }
                else if (DataType == typeof(System.Char) || DataType == typeof(System.DateTime?) || DataType == typeof(System.DateTime) || DataType == typeof(System.DateTimeOffset?) || DataType == typeof(System.DateTimeOffset) || DataType == typeof(System.Decimal) || DataType == typeof(Guid) || DataType == typeof(System.TimeSpan))
                {
                    return "TEXT";
                }
                else if (DataType == typeof(System.Double) || DataType == typeof(System.Single))
                {
                    return "real";
                }
                else if (DataType == typeof(byte[]))
                {
                    return "BLOB";
                }
                else if (DataType == typeof(string) || DataType == typeof(System.String))
                {
                    return "TEXT";
                }
                else if (DataType == typeof(byte[]))
                {
                    return "BLOB";
                }
                else
                {
                    return null;
                }
            }
            else if (dbType == DbType.SQL)
            {
                // Only the listed types map under SQL, so Boolean, Byte, Int16 and Single return
                // null.
                if (DataType == typeof(System.Int32))
                {
                    return "int";
                }
                else if (DataType == typeof(System.UInt64) || DataType == typeof(System.UInt32) || DataType == typeof(System.Int64))
                {
                    return "bigint";
                }
                else if (DataType == typeof(System.DateTime))
                {
                    return "datetime";
                }
                else if (DataType == typeof(System.Decimal))
                {
                    return "decimal";
                }
                else if (DataType == typeof(System.Double))
                {
                    return "float";
                }
                else if (DataType == typeof(System.DateTimeOffset))
                {
                    return "datetimeoffset";
                }
                else if (DataType == typeof(System.String) || DataType == typeof(string))
                {
                    // Length 0 means unset and falls through to null, -1 means max, and any other
                    // value is the size. For example, Length 50 gives nvarchar(50).
                    if (Length != 0)
                    {
                        if (Length == -1)
                        {
                            return "nvarchar(max)";
                        }
                        else
                        {
                            return $"nvarchar({Length})";
                        }
                    }
                }
                else if (DataType == typeof(char[]) || DataType == typeof(System.Char[]))
                {
                    // Char arrays follow the same Length rule as strings.
                    if (Length != 0)
                    {
                        if (Length == -1)
                        {
                            return "nvarchar(max)";
                        }
                        else
                        {
                            return $"nvarchar({Length})";
                        }
                    }
                }
                else if (DataType == typeof(byte[]))
                {
                    // Byte arrays use the same Length rule but map to varbinary, so Length 16
                    // gives varbinary(16).
                    if(Length != 0)
                    {
                        if (Length == -1)
                        {
                            return "varbinary(max)";
                        }
                        else
                        {
                            return $"varbinary({Length})";
                        }
                    }
                }
                else if (DataType == typeof(System.Guid))
                {
                    return "UNIQUEIDENTIFIER";
                }
                // Reached by a string, char array or byte array whose Length is 0, and by any
                // unlisted type.
                return null;
            }
            // MySQL ends here.
            return null;
        }
    }

}
