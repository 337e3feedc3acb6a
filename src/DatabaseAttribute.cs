/*
 * Attribute naming the database for a class. GetSchema stores it in TableSchema.Database, and its
 * TypeId is unique per instance.
 */
using System;

namespace Shared.Data
{
    public class DatabaseAttribute : Attribute
    {
        private string _name;
        protected Guid instanceGUID = Guid.NewGuid();

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public override object TypeId
        {
            get { return this.instanceGUID; }
        }
    }
}
