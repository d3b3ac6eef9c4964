/*
 * Browses a list of fields record by record and owns an unmanaged array of name/value string
 * pairs. NextRecord moves m_listIndex through m_browsableFields and reports success or exhaustion
 * in the caller's err field. Explicit disposal frees every name and value string and then the
 * array itself. IgnoreFilter is a virtual hook that excludes nothing here.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.PlatformScheduling
{
    public unsafe partial class PlatformSchedulerBrowser : IDisposable
    {
        // Attributes
        protected PlatformSchedulerProxy m_scheduler;
        protected ITaskQueue m_taskQueue;
        /// <summary>
        /// Unmanaged array of m_fieldCount name/value records; releaseResources frees each name and
        /// value string on its own before freeing the array.
        /// </summary>
        protected NAME_VALUE_PAIR* m_pAllFields;
        protected uint m_fieldCount;
        /// <summary>
        /// Position of the next record in m_browsableFields; each successful NextRecord call moves
        /// it on by one.
        /// </summary>
        protected int m_listIndex;
        protected List<IFields> m_browsableFields;
        protected ReportBrowse* m_browseSession;
        protected DATA_BROWSE_SERVER* m_pOnDataBrowse;
        private void releaseResources()
        {
            if (m_pAllFields != null)
            {

                // Each record holds a name pointer and a value pointer.
                uint index = 0;
                // The check before the do/while skips the loop when m_fieldCount is zero, so no
                // record is read from the array.
                if (index < m_fieldCount)
                {
                    do
                    {
                        sbyte** pNameSlot = &m_pAllFields[index].name;
                        // Each slot is set to null after deletion, so no freed pointer is left in
                        // a record.
                        if (*pNameSlot != null)
                        {
                            PlatformSchedulingUtility.Delete(*pNameSlot);
                            *pNameSlot = null;
                        }
                        sbyte** pValueSlot = &m_pAllFields[index].value;
                        if (*pValueSlot != null)
                        {
                            PlatformSchedulingUtility.Delete(*pValueSlot);
                            *pValueSlot = null;
                        }
                        index++;
                    }
                    while (index < m_fieldCount);
                }
                // The array is freed only after all the strings it points to have been freed.
                PlatformSchedulingUtility.Delete(m_pAllFields);
                m_pAllFields = null;
            }
        }

        // Operations
        public virtual void NextRecord(DATA_BROWSE_SERVER* pOnDataBrowse)
        {
            int nextFieldName;
            List<IFields> browsables = this.m_browsableFields;
            // Example: with three browsable fields, calls made while m_listIndex is 0, 1 and 2 set
            // err to 0 and move the index to 3; the fourth call sets err to 412. A null list also
            // gives 412.
            if ((browsables != null) && ((nextFieldName = this.m_listIndex) < this.m_browsableFields.Count))
            {
                ++this.m_listIndex;
                pOnDataBrowse->err = 0;
                return;
            }
            pOnDataBrowse->err = 412;
        }

        /// <summary>
        /// The base filter excludes nothing; because the method is virtual, derived browsers can
        /// override it to skip fields by name.
        /// </summary>
        protected virtual bool IgnoreFilter(sbyte* name)
        {
            return false;
        }

        #region IDisposable Members
        protected virtual void Dispose(bool disposing)
        {
            // Unmanaged memory is released only on explicit disposal; a call with false frees
            // nothing here.
            if (disposing)
            {
                this.releaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
   }
}
