/*
 * Dapper handler that reads DateTimeOffset values from a DateTime, text or Unix seconds, and
 * writes them back as a plain DateTime in the machine's local zone. Parse gets a DateTime through
 * TryGetDateTime and attaches the local zone's base UTC offset. SetValue converts to that same
 * offset before writing, so both directions agree on one fixed offset that ignores daylight
 * saving.
 */
using System;
using System.Data;
using Dapper;

namespace Shared.Data
{
    public class DateTimeOffsetTypeHandler : SqlMapper.TypeHandler<DateTimeOffset>
    {
        public static DateTimeOffsetTypeHandler Default { get; } = new DateTimeOffsetTypeHandler();
        /// <summary>
        /// TimeZoneInfo.Local is captured once, when the class is initialized.
        /// </summary>
        private static readonly TimeZoneInfo databaseTimeZone = TimeZoneInfo.Local;
        private static readonly DateTime unixOrigin = new DateTime(1970, 1, 1, 0, 0, 0, 0);

        public DateTimeOffsetTypeHandler()
        {
        }

        public override DateTimeOffset Parse(object value)
        {
            DateTime dt;
            if (!TryGetDateTime(value, out dt))
                throw new InvalidOperationException(string.Format("Unable to parse value {0} as DateTimeOffset", value));
            var utc = dt.ToUniversalTime();
            // A minimum date comes back as DateTimeOffset.MinValue. Attaching a positive offset to
            // it would put the UTC time below the range, and the constructor would throw.
            if (utc <= DateTimeOffset.MinValue.UtcDateTime)
            {
                return DateTimeOffset.MinValue;
            }
            return new DateTimeOffset(dt, databaseTimeZone.BaseUtcOffset);
        }

        public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
        {
            // Example: 12:00 +00:00 with a base offset of +09:00 becomes 21:00 +09:00, and only
            // the clock time 21:00 is written.
            var offsetValue = value.ToOffset(databaseTimeZone.BaseUtcOffset);
            parameter.Value = offsetValue.DateTime;
        }

        private bool TryGetDateTime(object value, out DateTime dateTimeValue)
        {
            dateTimeValue = new DateTime();
            //take care for date value.
            if (value is DateTime)
            {
                dateTimeValue = (DateTime)value;
                return true;
            }
            else if (value is string)
            {
                //textdate, parse it.
                dateTimeValue = DateTime.Parse((string)value);
                return true;
            }
            else if (long.TryParse(value?.ToString() ?? string.Empty, out long seconds))
            {
                //number of seconds since unix origin
                dateTimeValue = unixOrigin.AddSeconds(seconds);
                return true;
            }
            else if (float.TryParse(value?.ToString() ?? string.Empty, out float _))
            {
                throw new InvalidOperationException("Unsupported Sqlite datetime type, REAL.");
            }
            return false;
        }
    }
}
