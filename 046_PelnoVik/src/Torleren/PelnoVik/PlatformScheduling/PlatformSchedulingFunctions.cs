/*
 * Connects the kernel's native callbacks to the managed scheduler: Cdecl delegates wrap the
 * function pointers the kernel passes, and strings cross as ANSI native copies that are freed once
 * each call returns. A browse runs in three steps: Open calls StartBrowse to lay out one
 * name/value pair per kept field and asks the scheduler for records with OnOpen as the callback;
 * OnOpen stores them and calls the kernel's onOpened; GetRecord then refills the shared pair block
 * with the current record's values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.PlatformScheduling
{
    /// <summary>
    /// The kernel's function that writes a scheduler message into its error log.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void ErrorLogFunction(sbyte* message);

    /// <summary>
    /// The kernel's function that sets a resource to a state (entry or continuous command).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void StateCommandFunction(sbyte* resource, sbyte* state, int drMode);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public unsafe delegate void BrowseOpenedFunction(ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse);

    public unsafe partial class PlatformSchedulerProxy
    {
        private ErrorLogFunction _errLogFunction;

        /// <summary>
        /// A zero pointer leaves no log function, and OnLogMessage then writes nothing.
        /// </summary>
        public void SetErrorLogFunction(IntPtr errLogFunction)
        {
            _errLogFunction = NativeFunction.From<ErrorLogFunction>(errLogFunction);
        }

        private void OnLogMessage(string message)
        {
            // Read once into a local, so a SetErrorLogFunction call in between cannot change the
            // delegate between the null check and the call.
            ErrorLogFunction errLogFunction = _errLogFunction;
            if (errLogFunction != null)
            {
                sbyte* text = PlatformSchedulingUtility.NewString(message);
                try
                {
                    errLogFunction(text);
                }
                finally
                {
                    // Freed in finally, so the native copy lives only for the call and is released
                    // even if the call throws.
                    PlatformSchedulingUtility.Delete(text);
                }
            }
        }
    }

    public unsafe partial class StateCommand
    {
        private readonly StateCommandFunction _commandFunction;

        public StateCommand(ITaskQueue taskQueue, string resource, string state, int drMode, IntPtr commandFunction)
        {
            _taskQueue = taskQueue;
            _resource = resource;
            _state = state;
            _drMode = drMode;
            _commandFunction = NativeFunction.From<StateCommandFunction>(commandFunction);
        }

        private void Run(Task task)
        {
            sbyte* resource = PlatformSchedulingUtility.NewString(_resource);
            sbyte* state = PlatformSchedulingUtility.NewString(_state);
            try
            {
                _commandFunction(resource, state, _drMode);
            }
            finally
            {
                // Both copies are freed after the call returns or throws, so the pointers are
                // valid only during the call.
                PlatformSchedulingUtility.Delete(resource);
                PlatformSchedulingUtility.Delete(state);
            }
        }
    }

    public unsafe partial class PlatformSchedulerBrowser
    {
        /// <summary>
        /// Keeps what the kernel hands in and lays out one name/value pair per field that the
        /// filter keeps; the records come later through OnOpen.
        /// </summary>
        protected void StartBrowse(PlatformSchedulerProxy scheduler, ITaskQueue taskQueue, ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse, string[] fieldNames)
        {
            // Called first, before the fields of a new browse replace those of an earlier one.
            releaseResources();
            m_scheduler = scheduler;
            m_taskQueue = taskQueue;
            m_browseSession = browseSession;
            m_pOnDataBrowse = pOnDataBrowse;
            // No records yet: GetRecord answers err 412 until OnOpen stores them.
            m_browsableFields = null;
            // Sized for every name, though ignored names are not stored: with 5 names of which 2
            // are ignored, the block holds 5 pairs and m_fieldCount ends at 3.
            m_pAllFields = (NAME_VALUE_PAIR*)PlatformSchedulingUtility.New(fieldNames.Length * sizeof(NAME_VALUE_PAIR));
            m_fieldCount = 0;
            foreach (string fieldName in fieldNames)
            {
                sbyte* name = PlatformSchedulingUtility.NewString(fieldName);
                // The filter takes the native name; an ignored name is freed at once, since no
                // pair keeps it.
                if (IgnoreFilter(name))
                {
                    PlatformSchedulingUtility.Delete(name);
                    continue;
                }
                m_pAllFields[m_fieldCount].name = name;
                m_pAllFields[m_fieldCount].value = null;
                m_fieldCount++;
            }
        }

        /// <summary>
        /// The records have arrived: the browse stands before the first one, and the kernel is told.
        /// </summary>
        protected void OnOpen(List<IFields> browsableFields)
        {
            m_browsableFields = browsableFields;
            // Zero stands before the first record; m_listIndex is one past the index of the
            // current record.
            m_listIndex = 0;
            m_pOnDataBrowse->err = 0;
            // A zero onOpened pointer gives a null delegate, and then the kernel is not told.
            NativeFunction.From<BrowseOpenedFunction>(m_browseSession->onOpened)?.Invoke(m_browseSession, m_pOnDataBrowse);
        }

        /// <summary>
        /// The fields of the record that NextRecord moved to, with that record's values; err 412
        /// and null before the first record.
        /// </summary>
        public virtual NAME_VALUE_PAIR* GetRecord(DATA_BROWSE_SERVER* pOnDataBrowse, uint* pFieldCount)
        {
            *pFieldCount = 0;
            // m_listIndex 0 means NextRecord has not moved yet, so there is no current record.
            if (m_browsableFields == null || m_listIndex == 0)
            {
                pOnDataBrowse->err = 412;
                return null;
            }
            // With m_listIndex 1 this is the first record, index 0.
            IFields record = m_browsableFields[m_listIndex - 1];
            for (uint index = 0; index < m_fieldCount; index++)
            {
                // Frees the previous record's value first; on the first record it is null.
                PlatformSchedulingUtility.Delete(m_pAllFields[index].value);
                // The field name goes back from its native copy to a string to look up the
                // record's data.
                m_pAllFields[index].value = PlatformSchedulingUtility.NewString(record.GetfieldData(new string(m_pAllFields[index].name)));
            }
            *pFieldCount = m_fieldCount;
            pOnDataBrowse->err = 0;
            // The same block is returned on each call, so a pointer the kernel got earlier now
            // shows the new record's values.
            return m_pAllFields;
        }
    }

    public unsafe partial class PlatformScheduleConfigBrowser
    {
        /// <summary>
        /// Browses the configured schedules of a resource (all resources for an empty name) between
        /// two file times.
        /// </summary>
        public void Open(PlatformSchedulerProxy scheduler, ITaskQueue taskQueue, ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse, sbyte* resourceName, long startRange, long endRange)
        {
            // StartBrowse comes before the request, so the fields are laid out by the time OnOpen
            // runs with the records.
            StartBrowse(scheduler, taskQueue, browseSession, pOnDataBrowse, scheduler.GetConfigScheduleFieldNames());
            m_startRange = startRange;
            m_endRange = endRange;
            // The records arrive through OnOpen, not as a return value.
            scheduler.GetSchedules(ScheduleEntryType.Config, true, new string(resourceName), m_startRange, m_endRange, OnOpen);
        }
    }

    public unsafe partial class PlatformScheduleRuntimeBrowser
    {
        /// <summary>
        /// Browses the schedule entries as they run, of a resource between two file times.
        /// </summary>
        public void Open(PlatformSchedulerProxy scheduler, ITaskQueue taskQueue, ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse, sbyte* resourceName, long startRange, long endRange)
        {
            StartBrowse(scheduler, taskQueue, browseSession, pOnDataBrowse, scheduler.GetRuntimeScheduleFieldNames());
            m_startRange = startRange;
            m_endRange = endRange;
            // Same as the configured browse, but with runtime entries and their field names.
            scheduler.GetSchedules(ScheduleEntryType.Runtime, true, new string(resourceName), m_startRange, m_endRange, OnOpen);
        }
    }

    public unsafe partial class PlatformScheduleSpecialGroupBrowser
    {
        public void Open(PlatformSchedulerProxy scheduler, ITaskQueue taskQueue, ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse)
        {
            StartBrowse(scheduler, taskQueue, browseSession, pOnDataBrowse, scheduler.GetCategoryFieldNames());
            scheduler.GetCategories(true, OnOpen);
        }
    }

    public unsafe partial class PlatformScheduleSpecialItemBrowser
    {
        public void Open(PlatformSchedulerProxy scheduler, ITaskQueue taskQueue, ReportBrowse* browseSession, DATA_BROWSE_SERVER* pOnDataBrowse)
        {
            StartBrowse(scheduler, taskQueue, browseSession, pOnDataBrowse, scheduler.GetSpecialDayFieldNames());
            scheduler.GetSpecialDays(true, OnOpen);
        }
    }
}
