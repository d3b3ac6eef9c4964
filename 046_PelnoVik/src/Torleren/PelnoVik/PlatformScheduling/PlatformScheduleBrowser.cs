/*
 * Adds two range fields to the scheduler browser. The Dispose override passes the disposing flag
 * on to the base class, whose release of the unmanaged field records runs only when the flag is
 * true.
 */
using System;
using Torleren.Platform.Scheduling.Definitions;

namespace Torleren.PelnoVik.PlatformScheduling
{
    public unsafe partial class PlatformScheduleBrowser : PlatformSchedulerBrowser
    {
        // Attributes
        protected long m_startRange;
        protected long m_endRange;

        #region IDisposable Members
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    base.Dispose(true);
                }
                finally
                {
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        #endregion
    }
}
