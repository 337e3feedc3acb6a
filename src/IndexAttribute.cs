/*
 * Attribute marking a property for an index, with a name, an order, unique and clustered flags,
 * and a per-instance TypeId. BuildCreateIndexQuery reads only Name and combines it with the table
 * name to form the index name.
 */
using System;

namespace Shared.Data
{
    public class IndexAttribute : Attribute
    {
        private string _name;
        private int _order;
        protected Guid instanceGUID = Guid.NewGuid();

        public IndexAttribute() {}

        public IndexAttribute(string name)
        {
            _name = name;
        }

        /// <summary>
        /// Order stays 0 unless it is set through this constructor or through the Order property.
        /// </summary>
        public IndexAttribute(string name, int order)
        {
            _name = name;
            _order = order;
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public virtual bool IsClustered { get; set; }

        public virtual bool IsClusteredConfigured { get; }

        public virtual bool IsUnique { get; set; }

        public virtual bool IsUniqueConfigured { get; }

        public virtual int Order
        {
            get
            {
                return _order;
            }
            set
            {
                _order = value;
            }
        }
        public override object TypeId
        {
            get { return this.instanceGUID; }
        }
    }
}
