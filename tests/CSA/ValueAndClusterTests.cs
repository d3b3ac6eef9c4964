/*
 * Tests value handles from CSAValueCreate and clusters registered by name, on the module that
 * Kernel.Start allocates once per process.
 */
using System.Threading;
using Xunit;

namespace CSA.Tests
{
    /// <summary>Value handles of the kernel and the clusters it names.</summary>
    public unsafe class ValueAndClusterTests
    {
        public ValueAndClusterTests()
        {
            Kernel.Start();
        }

        [Fact]
        public void ValueHandleKeepsItsTypeAndRefusesOtherIndexes()
        {
            short error = -1;
            int hVal = Module1.CSAValueCreate(&error);
            Assert.Equal(0, error);
            Assert.Equal(0, Module1.CSAValueSetAsInt(hVal, 0, 42));
            // The handle keeps the int type from its first set. The double 7.6 is stored as an int
            // and reads back as 8, so it is rounded, not cut to 7.
            Assert.Equal(0, Module1.CSAValueSetAsDouble(hVal, 0, 7.6));
            Assert.Equal(8, Module1.CSAValueGetAsInt(hVal, 0, &error));
            // Index 1 is refused with 274, so only element 0 exists in this handle.
            Assert.Equal(274, Module1.CSAValueSetAsInt(hVal, 1, 1));
            sbyte[] text = new sbyte[16];
            CSAValueType type;
            fixed (sbyte* buffer = text)
            {
                // The type comes back through the pointer alongside the text, here INT and "8".
                Assert.Equal(0, Module1.CSAValueGetAsByteString(hVal, 0, &type, buffer, text.Length, 0));
            }
            Assert.Equal(CSAValueType.CSAVALUETYPE_INT, type);
            Assert.Equal("8", Kernel.Text(text));
            Assert.Equal(0, Module1.CSAValueFree(hVal));
            Assert.Equal(274, Module1.CSAValueFree(hVal));
        }

        [Fact]
        public void ClusterIsAddedOnceAndReportsEnabled()
        {
            fixed (sbyte* name = Kernel.Ansi("Plant"))
            fixed (sbyte* unknown = Kernel.Ansi("Nowhere"))
            {
                Assert.Equal(0, Module1.CSAClusterAdd(name));
                // Adding the same name again gives 402, and enabling an unknown name gives 23.
                Assert.Equal(402, Module1.CSAClusterAdd(name));
                Assert.Equal(23, Module1.CSAClusterEnable(unknown));
                // Status is 0 until the cluster is enabled. It then becomes 1 asynchronously, so
                // it is polled up to 100 times at 50 ms, about 5 seconds.
                Assert.Equal(0, Module1.CSAClusterStatus(name));
                Assert.Equal(0, Module1.CSAClusterEnable(name));
                for (int i = 0; i < 100 && Module1.CSAClusterStatus(name) != 1; i++)
                    Thread.Sleep(50);
                Assert.Equal(1, Module1.CSAClusterStatus(name));
            }
        }
    }
}
