/*
 * Dapper handler for nullable DateTime that accepts the same raw forms as the offset handler
 * (DateTime, text or Unix seconds) but keeps the result without any offset. Text is split at its
 * first period, so the fractional seconds are parsed separately and added back. Text that cannot
 * be parsed makes TryGetDateTime return false, which Parse reports as InvalidOperationException.
 * SetValue writes the wrapped DateTime as it is.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using Dapper;

namespace Shared.Data
{
    public class DateTimeTypeHandler : SqlMapper.TypeHandler<DateTime?>
    {
        public static DateTimeTypeHandler Default { get; } = new DateTimeTypeHandler();
        private static readonly TimeZoneInfo databaseTimeZone = TimeZoneInfo.Local;
        private static readonly DateTime unixOrigin = new DateTime(1970, 1, 1, 0, 0, 0, 0);
        static CultureInfo ci = new CultureInfo("ja-JP");

        public DateTimeTypeHandler()
        {
        }

        public override DateTime? Parse(object value)
        {
            DateTime dt;
            if (!TryGetDateTime(value, out dt))
                throw new InvalidOperationException(string.Format("Unable to parse value {0} as DateTimeOffset", value));
            var utc = dt.ToUniversalTime();
            // A value that converts to DateTime.MinValue in UTC comes back as DateTime.MinValue
            // instead of dt.
            if (utc <= DateTimeOffset.MinValue.UtcDateTime)
            {
                return DateTime.MinValue;
            }
            return dt;
        }

        public override void SetValue(IDbDataParameter parameter, DateTime? value)
        {
            parameter.Value = value.Value;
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
                try
                {
                    //textdate, parse it.
                    string datePart, fractionPart;
                    // Example: "2020-01-01 10:00:00.25" splits into "2020-01-01 10:00:00" and
                    // ".25", and the second part is added as 0.25 seconds where the current
                    // culture uses a period as decimal separator. Without a period, the fraction
                    // is "0" and adds nothing.
                    if ((value as string).Contains('.'))
                    {
                        datePart = (value as string).Substring(0, (value as string).IndexOf('.'));
                        fractionPart = (value as string).Substring((value as string).IndexOf('.'));
                    }
                    else
                    {
                        datePart = value as string;
                        fractionPart = "0";
                    }
                    dateTimeValue = DateTime.Parse(datePart);
                    dateTimeValue = dateTimeValue.AddSeconds(Double.Parse(fractionPart));
                    return true;
                }
                catch
                {
                    // A failure in either part ends as false rather than as an exception.
                    return false;
                }
            }
            else if (long.TryParse(value?.ToString() ?? string.Empty, out long seconds))
            {
                //number of seconds since unix origin
                dateTimeValue = unixOrigin.AddSeconds(seconds);
                return true;
            }
            else if (float.TryParse(value?.ToString() ?? string.Empty, out float _))
            {
                // Non-integral numbers, such as a REAL value of 1.5, are refused with their own
                // message.
                throw new InvalidOperationException("Unsupported Sqlite datetime type, REAL.");
            }
            return false;
        }
    }
}
