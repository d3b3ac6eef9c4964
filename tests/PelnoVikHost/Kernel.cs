/*
 * Stands in for the native kernel in the scheduling host tests: Fn turns delegates into function
 * pointers while keeping each delegate reachable, and Bytes and Read move bytes into and out of
 * unmanaged memory. Take and Run bound every wait by a ten-second Timeout. As in the server tests,
 * parallel test execution is disabled for the assembly.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using Torleren.Platform.Tasks;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PelnoVikHost.Tests
{
    /// <summary>
    /// Plays the native kernel: hands out function pointers of delegates it keeps alive, and
    /// native memory.
    /// </summary>
    internal static class Kernel
    {
        public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);
        /// <summary>
        /// A function pointer from GetFunctionPointerForDelegate is valid only while its delegate
        /// is alive, so every delegate given to Fn stays referenced here for the rest of the
        /// process.
        /// </summary>
        private static readonly ConcurrentBag<Delegate> _kept = new ConcurrentBag<Delegate>();

        public static IntPtr Fn(Delegate function)
        {
            _kept.Add(function);
            return Marshal.GetFunctionPointerForDelegate(function);
        }

        public static unsafe byte* Bytes(params byte[] bytes)
        {
            // At least one byte is allocated, so an empty array still yields a usable block; the
            // caller owns it.
            IntPtr block = Marshal.AllocHGlobal(Math.Max(bytes.Length, 1));
            Marshal.Copy(bytes, 0, block, bytes.Length);
            return (byte*)block;
        }

        /// <summary>
        /// Copies length bytes out of unmanaged memory into a new array.
        /// </summary>
        public static unsafe byte[] Read(void* data, int length)
        {
            byte[] bytes = new byte[length];
            Marshal.Copy((IntPtr)data, bytes, 0, length);
            return bytes;
        }

        public static T Take<T>(BlockingCollection<T> items)
        {
            T item;
            Assert.True(items.TryTake(out item, Timeout), "the kernel was not called in time");
            return item;
        }

        public static void Run(ITask task)
        {
            // Waits only for completion and fails on timeout; unlike the server fixture's Run, it
            // does not check the task's exception.
            Assert.True(((BaseTask)task).EnqueueAndWait((int)Timeout.TotalMilliseconds), "task timed out");
        }
    }
}
