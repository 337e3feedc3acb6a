/*
 * Holds the reflected description of a mapped type that GetSchema builds and caches. TableSchema
 * holds the class-level Table and Database attributes plus the column list. ColumnSchema pairs one
 * property with its Column, Index and Description attributes, and any of those may be null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Shared.Data
{
    public class TableSchema
    {
        public TableSchema() {
            Columns = new List<ColumnSchema>();
        }

        public TableAttribute Table { get; set; }
        public DatabaseAttribute Database { get; set; }
        public List<ColumnSchema> Columns { get; set; }

    }
    public class ColumnSchema
    {
        public ColumnAttribute Column { get; set; }
        public IndexAttribute Index { get; set; }
        public DescriptionAttribute Description { get; set; }
        public PropertyInfo Property { get; set; }
    }
}
