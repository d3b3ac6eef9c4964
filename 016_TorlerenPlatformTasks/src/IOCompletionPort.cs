/*
 * Wraps a Win32 I/O completion port that carries no I/O and serves as a blocking queue of integer
 * signals for pool threads. Create opens the port and must come before any other call. Post puts
 * an int into a packet's completion key; Get blocks until a packet arrives and returns that int.
 * The key 0x7FFFFFFF, posted by NotifyShutdown, makes Get return false instead of a value. Notify
 * and Wait are the value-free forms of Post and Get, and _dataPackets counts packets posted but
 * not yet taken.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.ConstrainedExecution;
using System.ComponentModel;
using System.Security.Permissions;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Security;

namespace Torleren.Platform.Tasks
{
    /// <summary>
    /// Provides I/O completion port functionality for the thread pool.
    /// </summary>
    public class IOCompletionPort : IDisposable
    {
        private class NativeMethods
        {
            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern IntPtr CreateIoCompletionPort(
                                           IntPtr fileHandle,
                                           IntPtr existingCompletionPort,
                                           UIntPtr completionKey,
                                           uint numberOfConcurrentThreads);

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern bool CloseHandle(IntPtr handle);

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern bool PostQueuedCompletionStatus(
                                            IntPtr completionPort,
                                            uint numberOfBytesTransferred,
                                            UIntPtr completionKey,
                                            IntPtr notUsed);

            [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
            internal static extern bool GetQueuedCompletionStatus(
                                           IntPtr completionPort,
                                           out uint numberOfBytes,
                                           out UIntPtr completionKey,
                                           out NativeOverlapped overlapped,
                                           uint uiMilliseconds);
        }

        /// <summary>
        /// The Win32 value for an unbounded wait, so Get blocks until a packet arrives.
        /// </summary>
        private const uint INFINITE = UInt32.MaxValue;
        /// <summary>
        /// Equals int.MaxValue, the value NotifyShutdown posts, so Get reads any Post(int.MaxValue)
        /// as shutdown.
        /// </summary>
        private const uint SHUTDOWN = 0x7FFFFFFF;
        /// <summary>
        /// Sent as the transferred-byte count, which Get ignores.
        /// </summary>
        private const uint IGNORE_VALUE = 0;

        private IntPtr _completionPortHandle = IntPtr.Zero;
        private bool _disposed;
        /// <summary>
        /// Rises before each post and falls after each successful Get, so it may briefly count a
        /// packet that is not yet queued.
        /// </summary>
        private int _dataPackets;

        ~IOCompletionPort()
        {
            Dispose(false);
        }

        public int DataPackets
        {
            get { return _dataPackets; }
        }

        /// <summary>
        /// Creates the completion port.
        /// </summary>
        /// <exception cref="Win32Exception">
        /// On failure to create a completion port.
        /// </exception>
        public void Create(int concurrency)
        {
            //
            // Create I/O completion port
            //
            _completionPortHandle = NativeMethods.CreateIoCompletionPort(
                    new IntPtr(-1),
                    IntPtr.Zero,
                    UIntPtr.Zero,
                    (uint) concurrency);

            // CreateIoCompletionPort returns null on failure. The SafeFileHandle is made with
            // ownsHandle false, so it only tests for 0 or -1 and never closes the port.
            if (new SafeFileHandle(_completionPortHandle, false).IsInvalid)
            {
                CheckWin32Error();
            }
        }

        /// <summary>
        /// Signals a thread in the thread pool.
        /// </summary>
        /// <param name="value">
        /// Value passed as the completion key.
        /// </param>
        /// <exception cref="Win32Exception">
        /// On completion port failure.
        /// </exception>
        public void Post(int value)
        {
            // Counted before posting, so a Get on another thread cannot decrement first and drive
            // the count below zero.
            Interlocked.Increment(ref _dataPackets);

            if (!NativeMethods.PostQueuedCompletionStatus(
                _completionPortHandle,
                IGNORE_VALUE,
                (UIntPtr)(ulong)value,
                IntPtr.Zero))
            {
                CheckWin32Error();
            }
        }

        /// <summary>
        /// Blocks a thread in the thread pool.
        /// </summary>
        /// <returns>If successful, the method returns true.  If the thread
        /// was signalled to shut down, the method returns false.</returns>
        /// <exception cref="Win32Exception">
        /// On completion port failure.
        /// </exception>
        public bool Get(out int value)
        {
            uint numBytes;
            UIntPtr completionKey = UIntPtr.Zero;
            NativeOverlapped lpOverlapped;

            if (!NativeMethods.GetQueuedCompletionStatus(_completionPortHandle,
                out numBytes, out completionKey, out lpOverlapped, INFINITE))
            {
                // After Dispose, CheckWin32Error does not throw, so a Get that fails on a closed
                // port just returns false, as it does for shutdown.
                CheckWin32Error();
                value = 0;
                return false;
            }

            Interlocked.Decrement(ref _dataPackets);

            if (completionKey.ToUInt32() == SHUTDOWN)
            {
                value = 0;
                return false;
            }

            // Cuts the key to 32 bits and reinterprets it as int, undoing the widening done in
            // Post.
            value = (int)(uint)completionKey;
            return true;
        }

        public void NotifyShutdown()
        {
            Post(int.MaxValue);
        }

        public void Notify()
        {
            Post(0);
        }

        public bool Wait()
        {
            int value;
            // Returns false on a shutdown packet and true for any other value, which is discarded.
            return Get(out value);
        }

        /// <summary>
        /// Disposes the completion port.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // Closes the handle on both the Dispose and finalizer paths, since it is a raw
                // unmanaged handle.
                if (_completionPortHandle != IntPtr.Zero)
                {
                    NativeMethods.CloseHandle(_completionPortHandle);
                    _completionPortHandle = IntPtr.Zero;
                }

                _disposed = true;
            }
        }

        void CheckWin32Error()
        {
            // Throws only when not disposed and the last Win32 error, kept by SetLastError on the
            // imports, is non-zero; otherwise it returns and the caller carries on.
            if (!_disposed)
            {
                int errorCode = Marshal.GetLastWin32Error();
                if (errorCode != 0)
                {
                    throw new Win32Exception(errorCode);
                }
            }
        }
    }
}
