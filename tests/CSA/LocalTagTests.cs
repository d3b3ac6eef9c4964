/*
 * Tests the local variables that Kernel.Start declares ("Level" as Int16, "Recipe" as Double[4])
 * through the module's subscribe, resolve and constant-subscription entry points. No cluster is
 * involved. Each test passes names as zero-terminated ANSI buffers pinned with fixed, and checks
 * the numeric codes the entry points return.
 */
using Xunit;

namespace CSA.Tests
{
    /// <summary>Local variables, served by CSA itself without a cluster.</summary>
    public unsafe class LocalTagTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so Start runs every time, but its flag makes
        /// every call after the first return at once, and all tests share one module.
        /// </summary>
        public LocalTagTests()
        {
            Kernel.Start();
        }

        [Fact]
        public void SubscribedLocalTagGivesItsValueOnceChanged()
        {
            short error = -1;
            int hSubs;
            fixed (sbyte* tag = Kernel.Ansi("Level"))
            {
                // The error code is written through the pointer, which is why it starts at -1: a 0
                // afterwards proves the call set it.
                hSubs = Module1.CSASubscribe(null, tag, null, 500, 0, ScaleMode.Scaled, &error, 1, 0, 0, 0);
            }
            Assert.Equal(0, error);
            Assert.True(hSubs >= 0);

            // The first query reports a change and the second does not, so each query clears the
            // flag it reports.
            Assert.Equal(1, Module1.CSASubscriptionHasValueChanged(hSubs));
            Assert.Equal(0, Module1.CSASubscriptionHasValueChanged(hSubs));
            error = -1;
            int value = Module1.CSASubscriptionGetValueAsInt(hSubs, 0, &error);
            Assert.Equal(0, error);
            // Level is never set here, so it reads as 0.
            Assert.Equal(0, value);

            sbyte[] name = new sbyte[32];
            fixed (sbyte* buffer = name)
            {
                // The 32-byte buffer is read back only up to its first zero byte, so unused bytes
                // do not matter.
                Assert.Equal(0, Module1.CSASubscriptionGetTag(hSubs, buffer, name.Length, SubGetTagMode.TagName));
            }
            Assert.Equal("Level", Kernel.Text(name));
            Assert.Equal(0, Module1.CSASubscriptionGetValueQualityAsError(hSubs));

            Assert.Equal(0, Module1.CSAUnsubscribe(hSubs));
            // A second unsubscribe of the same handle gives 274, the code these tests expect for a
            // handle that is no longer valid.
            Assert.Equal(274, Module1.CSAUnsubscribe(hSubs));
        }

        [Fact]
        public void ResolvedTagIsCountedOnceAndReleasedOnce()
        {
            short error = -1;
            int hTag;
            // Reads the pointer stored 52 bytes into the module instance and uses it as the
            // licensed-tags object, so the count can be compared before and after resolving.
            LicensedTags* licensed = (LicensedTags*)*(int*)((int)Module1.theInstance + 52);
            int counted = Module1.CSALicensedTags_tagCount(licensed);
            fixed (sbyte* tag = Kernel.Ansi("Recipe"))
            {
                hTag = Module1.CSAResolve(null, tag, &error);
                Assert.Equal(0, error);
                int second = Module1.CSAResolve(null, tag, &error);
                // Each resolve of the same tag returns its own handle.
                Assert.NotEqual(hTag, second);
                Assert.Equal(0, Module1.CSAUnresolve(second));
            }
            // The array of four counts once, by its size, however often it is resolved.
            Assert.Equal(counted + 4, Module1.CSALicensedTags_tagCount(licensed));
            Assert.Equal(0, Module1.CSAUnresolve(hTag));
            Assert.Equal(274, Module1.CSAUnresolve(hTag));
        }

        [Fact]
        public void ConstantSubscriptionGivesItsText()
        {
            short error = -1;
            int hSubs;
            fixed (sbyte* text = Kernel.Ansi("12.5"))
            {
                hSubs = Module1.CSASubscribeConstant(text, &error);
            }
            Assert.Equal(0, error);
            // With the terminator, "12.5" needs 5 bytes. The 3-byte buffer holds "12" and a zero,
            // and the call returns 257 instead of 0 for the shortened text.
            sbyte[] value = new sbyte[3];
            fixed (sbyte* buffer = value)
            {
                Assert.Equal(257, Module1.CSASubscriptionGetValueAsString(hSubs, 0, buffer, value.Length, 0));
            }
            Assert.Equal("12", Kernel.Text(value));
            Assert.Equal(12.5, Module1.CSASubscriptionGetValueAsDouble(hSubs, 0, &error));
            // A constant handle is refused by CSAUnsubscribe with 274. Only CSAUnsubscribeConstant
            // frees it.
            Assert.Equal(274, Module1.CSAUnsubscribe(hSubs));
            Assert.Equal(0, Module1.CSAUnsubscribeConstant(hSubs));
        }
    }
}
