/*
 * Covers string encryption and hashing, the encrypting converter, ISO 8601 parsing and rounding,
 * time-period set operations, and TimedLock timing out while another thread holds the lock.
 */
using System;
using System.Threading;
using Torleren.Common;
using Xunit;

namespace Torleren.Common.Tests
{
    public class EncryptionAndTimeTests
    {
        [Fact]
        public void EncryptedSettingValuesRoundTrip()
        {
            string cipher = Encryption.EncryptString("s3cret password");
            Assert.NotEqual("s3cret password", cipher);
            Assert.Equal("s3cret password", Encryption.DecryptString(cipher));
            // The hash is deterministic, and changing one character changes it.
            Assert.Equal(Encryption.CreateHash("abc"), Encryption.CreateHash("abc"));
            Assert.NotEqual(Encryption.CreateHash("abc"), Encryption.CreateHash("abd"));

            EncryptedPersistenceConverter converter = new EncryptedPersistenceConverter();
            string stored = converter.ConvertToInvariantString("value");
            Assert.Equal("value", converter.ConvertFromInvariantString(stored));
            // Null converts to an empty string.
            Assert.Equal(string.Empty, converter.ConvertToInvariantString(null));
        }

        [Fact]
        public void DateTimeHelpersParseAndRound()
        {
            DateTime parsed = DateTimeHelper.FromIso8601String("2020-02-29T10:15:45Z");
            // The parsed value is compared after ToUniversalTime, so it may come back in local
            // time.
            Assert.Equal(new DateTime(2020, 2, 29, 10, 15, 45, DateTimeKind.Utc), parsed.ToUniversalTime());
            Assert.Equal(parsed, DateTimeHelper.FromIso8601String(DateTimeHelper.ToIso8601String(parsed)));

            DateTime time = new DateTime(2020, 1, 1, 10, 29, 31);
            // At 10:29:31, 31 seconds round up to 10:30. For hours, rounding down gives 10:00 and
            // rounding up gives 11:00.
            Assert.Equal(new DateTime(2020, 1, 1, 10, 30, 0), DateTimeHelper.RoundToNearest(time, DateTimeResolution.Minute));
            Assert.Equal(new DateTime(2020, 1, 1, 10, 0, 0), DateTimeHelper.RoundDown(time, DateTimeResolution.Hour));
            Assert.Equal(new DateTime(2020, 1, 1, 11, 0, 0), DateTimeHelper.RoundUp(time, DateTimeResolution.Hour));
            // Rounding up to the next minute would pass DateTime.MaxValue, so the result saturates
            // at MaxValue.
            Assert.Equal(DateTime.MaxValue, DateTimeHelper.RoundToNearest(DateTime.MaxValue.AddSeconds(-10), DateTimeResolution.Minute));
            Assert.Equal(DateTime.MinValue, DateTimeHelper.TryParse("not a date", System.Globalization.CultureInfo.InvariantCulture));
            // 1.5 hours expressed in minutes is 90.
            Assert.Equal(90.0, TimeSpanHelper.Total(TimeSpan.FromHours(1.5), DateTimeResolution.Minute));
        }

        [Fact]
        public void TimePeriodsIntersectAndUnite()
        {
            DateTime t = new DateTime(2020, 1, 1);
            TimePeriod a = new TimePeriod(t, t.AddHours(3));
            TimePeriod b = new TimePeriod(t.AddHours(2), t.AddHours(5));
            // Hours 0–3 and 2–5 overlap in 2–3, and their union spans 0–5.
            Assert.Equal(new TimePeriod(t.AddHours(2), t.AddHours(3)), TimePeriod.Intersection(a, b));
            Assert.Equal(new TimePeriod(t, t.AddHours(5)), TimePeriod.Union(a, b));
            // Hours 0–3 and 4–5 do not overlap, so the intersection is Undefined, whose Start
            // throws.
            Assert.Equal(TimePeriod.Undefined, TimePeriod.Intersection(a, new TimePeriod(t.AddHours(4), t.AddHours(5))));
            Assert.True(a.Includes(t.AddHours(1)));
            Assert.Equal(TimeSpan.FromHours(3), a.Duration);
            Assert.Throws<InvalidOperationException>(() => TimePeriod.Undefined.Start);
        }

        [Fact]
        public void TimedLockTimesOutWhileAnotherThreadHoldsTheLock()
        {
            object gate = new object();
            using (ManualResetEvent held = new ManualResetEvent(false))
            using (ManualResetEvent release = new ManualResetEvent(false))
            {
                // The holder takes the lock, signals held, and keeps the lock until release is
                // set.
                Thread holder = new Thread(() =>
                {
                    using (TimedLock.Lock(gate, "holder", "gate"))
                    {
                        held.Set();
                        release.WaitOne();
                    }
                });
                holder.Start();
                held.WaitOne();
                // The 50 ms timeout expires while the holder still has the lock.
                Assert.Throws<LockTimeoutException>(() => TimedLock.Lock(gate, TimeSpan.FromMilliseconds(50), "test", "gate"));
                release.Set();
                holder.Join();
            }
            // With the lock free again, even a zero timeout succeeds. Disposing the result
            // releases the monitor.
            using (TimedLock.Lock(gate, TimeSpan.Zero, "test", "gate"))
            {
                Assert.True(Monitor.IsEntered(gate));
            }
            Assert.False(Monitor.IsEntered(gate));
        }
    }
}
