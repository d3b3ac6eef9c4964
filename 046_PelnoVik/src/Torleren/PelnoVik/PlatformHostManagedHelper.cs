/*
 * Wraps two release methods, whose bodies do nothing, in the dispose pattern. The private
 * constructor means only code inside the class can create an instance.
 */
using System;

namespace Torleren.PelnoVik
{
    public class PlatformHostManagedHelper : IDisposable
    {
        private PlatformHostManagedHelper()
        {
        }

        private void releaseResources()
        {
            return;
        }

        private void releaseManagedResources()
        {
            return;
        }

        #region IDisposable Members

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing)
            {
                // The finally makes releaseManagedResources run even when releaseResources throws.
                try
                {
                    this.releaseResources();
                }
                finally
                {
                    this.releaseManagedResources();
                }
            }
            else
            {
                return;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Suppressing finalization stops the runtime from calling a finalizer on an object
            // that was already disposed explicitly.
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
