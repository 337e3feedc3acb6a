/*
 * Unit tests for the Dapper type handlers' Parse and SetValue and for VolatilObject's expiry. The
 * expected values show which input kinds each handler accepts and which make it throw.
 */
using System;
using System.Threading;
using Microsoft.Data.Sqlite;
using Shared.Data;
using Xunit;

namespace Shared.Data.Tests
{
    public class HandlerTests
    {
        /// <summary>
        /// Expectations use the zone's standard offset, which ignores daylight saving.
        /// </summary>
        static readonly TimeSpan Offset = TimeZoneInfo.Local.BaseUtcOffset;
        static readonly DateTime Day = new DateTime(2026, 1, 2, 3, 4, 5);

        [Fact]
        public void OffsetHandlerParsesDatesTextAndUnixSeconds()
        {
            var handler = DateTimeOffsetTypeHandler.Default;
            Assert.Equal(new DateTimeOffset(Day, Offset), handler.Parse(Day));
            Assert.Equal(new DateTimeOffset(Day, Offset), handler.Parse("2026-01-02 03:04:05"));
            // A long is read as Unix seconds: 86400 is one day after the epoch, 1970-01-02.
            Assert.Equal(new DateTimeOffset(new DateTime(1970, 1, 2), Offset), handler.Parse(86400L));
            // A double and an unknown object both throw rather than convert.
            Assert.Throws<InvalidOperationException>(() => handler.Parse(1.5));
            Assert.Throws<InvalidOperationException>(() => handler.Parse(new object()));
        }

        [Fact]
        public void DateTimeHandlerParsesFractionsAndRejectsBadInput()
        {
            var handler = DateTimeTypeHandler.Default;
            Assert.Equal(Day, handler.Parse(Day));
            // Fractional seconds survive parsing: .25 becomes 250 milliseconds.
            Assert.Equal(Day.AddMilliseconds(250), handler.Parse("2026-01-02 03:04:05.25"));
            Assert.Equal(new DateTime(1970, 1, 2), handler.Parse(86400L));
            Assert.Throws<InvalidOperationException>(() => handler.Parse(1.5));
            Assert.Throws<InvalidOperationException>(() => handler.Parse("not a date"));
        }

        [Fact]
        public void GuidHandlerReadsTextAndEmptyForOtherText()
        {
            var guid = Guid.NewGuid();
            Assert.Equal(guid, new GuidTypeHandler().Parse(guid.ToString()));
            // Unparseable text yields Guid.Empty instead of throwing.
            Assert.Equal(Guid.Empty, new GuidTypeHandler().Parse("not a guid"));
        }

        [Fact]
        public void HandlersSetTheParameter()
        {
            var parameter = new SqliteParameter();
            DateTimeOffsetTypeHandler.Default.SetValue(parameter, new DateTimeOffset(Day, TimeSpan.Zero));
            // A value at UTC is stored as Day plus the standard offset, its local clock time.
            Assert.Equal(Day.Add(Offset), parameter.Value);
            DateTimeTypeHandler.Default.SetValue(parameter, Day);
            Assert.Equal(Day, parameter.Value);
            var guid = Guid.NewGuid();
            new GuidTypeHandler().SetValue(parameter, guid);
            // Guids are written as their text form.
            Assert.Equal(guid.ToString(), parameter.Value);
        }

        [Fact]
        public void VolatilObjectExpiresAfterItsPeriod()
        {
            var volatil = new VolatilObject(200) { Value = 1 };
            Assert.False(volatil.IsExpired);
            // The 300 ms sleep outlasts the 200 period given to the constructor.
            Thread.Sleep(300);
            Assert.True(volatil.IsExpired);
        }
    }
}
