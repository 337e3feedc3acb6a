using Dapper;
using System;
using System.Data;

namespace Shared.Data
{
    /// <summary>
    /// GUIDs travel as text, matching the TEXT type Guid columns get under SQLite.
    /// </summary>
    public class GuidTypeHandler : SqlMapper.TypeHandler<Guid>
    {
        public override Guid Parse(object value)
        {
            // Parse the database value, which is a string, into a GUID.
            var stringValue = value.ToString();
            try
            {
                return new Guid(stringValue);
            }
            catch (Exception)
            {
                // Text that is not a GUID reads back as Guid.Empty instead of failing.
                return Guid.Empty;
            }
        }

        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            // Convert the GUID to a string when setting the database value.
            parameter.Value = value.ToString();
        }
    }
}
