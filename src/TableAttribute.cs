/*
 * Attribute giving the table name for a class. Every SqlHelper builder reads its Name, and its
 * TypeId is unique per instance.
 */
using System;

namespace Shared.Data
{
    public class TableAttribute : Attribute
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
