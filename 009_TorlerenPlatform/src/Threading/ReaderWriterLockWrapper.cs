/*
 * Puts reader and writer locking behind an interface, forwarding each call to one
 * System.Threading.ReaderWriterLock.
 */
using System.Threading;

namespace Torleren.Platform.Threading
{
    public interface IReaderWriterLock
    {
        void AcquireReaderLock(int millisecondsTimeout);
        void AcquireWriterLock(int millisecondsTimeout);
        void UpgradeToWriterLock(int millisecondsTimeout);
        void ReleaseReaderLock();
        void ReleaseWriterLock();
        void ReleaseLock();
    }

    /// <summary>
    /// IReaderWriterLock over System.Threading.ReaderWriterLock: a timeout throws
    /// ApplicationException, and ReleaseLock frees whatever this thread holds.
    /// </summary>
    public class ReaderWriterLockWrapper : IReaderWriterLock
    {
        private readonly ReaderWriterLock _lock = new ReaderWriterLock();

        public void AcquireReaderLock(int millisecondsTimeout)
        {
            _lock.AcquireReaderLock(millisecondsTimeout);
        }

        public void AcquireWriterLock(int millisecondsTimeout)
        {
            _lock.AcquireWriterLock(millisecondsTimeout);
        }

        public void UpgradeToWriterLock(int millisecondsTimeout)
        {
            // ReaderWriterLock may release the reader lock before granting the writer lock, so
            // data read under it can change in between.
            _lock.UpgradeToWriterLock(millisecondsTimeout);
        }

        public void ReleaseReaderLock()
        {
            _lock.ReleaseReaderLock();
        }

        public void ReleaseWriterLock()
        {
            _lock.ReleaseWriterLock();
        }

        public void ReleaseLock()
        {
            // The check lets ReleaseLock be called when this thread holds nothing; ReleaseLock
            // then frees every reader and writer count the thread holds at once.
            if (_lock.IsReaderLockHeld || _lock.IsWriterLockHeld)
                _lock.ReleaseLock();
        }
    }
}
