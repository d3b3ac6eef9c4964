using Xunit;

namespace CSA.Tests
{
    /// <summary>Local variables, served by CSA itself without a cluster.</summary>
    public unsafe class LocalTagTests
    {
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
                hSubs = Module1.CSASubscribe(null, tag, null, 500, 0, ScaleMode.Scaled, &error, 1, 0, 0, 0);
            }
            Assert.Equal(0, error);
            Assert.True(hSubs >= 0);

            Assert.Equal(1, Module1.CSASubscriptionHasValueChanged(hSubs));
            Assert.Equal(0, Module1.CSASubscriptionHasValueChanged(hSubs));
            error = -1;
            int value = Module1.CSASubscriptionGetValueAsInt(hSubs, 0, &error);
            Assert.Equal(0, error);
            Assert.Equal(0, value);

            sbyte[] name = new sbyte[32];
            fixed (sbyte* buffer = name)
            {
                Assert.Equal(0, Module1.CSASubscriptionGetTag(hSubs, buffer, name.Length, SubGetTagMode.TagName));
            }
            Assert.Equal("Level", Kernel.Text(name));
            Assert.Equal(0, Module1.CSASubscriptionGetValueQualityAsError(hSubs));

            Assert.Equal(0, Module1.CSAUnsubscribe(hSubs));
            Assert.Equal(274, Module1.CSAUnsubscribe(hSubs));
        }
    }
}
