/*
 * Puts an IScheduler behind calls made on a task queue, in three patterns. Startup, Shutdown, the
 * synchronisation calls, GetResourceName and GetSchedulingFileDiskTime hand the scheduler's task
 * to KernelTaskQueue.KerBackDoorEnqueueAndWait. These calls require m_taskQueue to actually be a
 * KernelTaskQueue, or the cast throws InvalidCastException. The schedule, category and special-day
 * queries register the caller's callback on m_taskQueue and enqueue without waiting. The resource
 * and state edits enqueue with no callback at all. The field-name getters call the scheduler
 * directly. Disposal disposes the scheduler when it implements IDisposable.
 */
using System;
using System.Collections.Generic;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Scheduling.Interfaces;
using Torleren.PelnoVik.Kernel;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.PelnoVik.PlatformScheduling
{

    public unsafe partial class PlatformSchedulerProxy : IDisposable
    {
        // Attributes
        private ITaskQueue m_taskQueue;
        private Dictionary<int, int> m_PendingOperations;
        private IScheduler m_scheduler;

        /// <summary>
        /// scheduler must not be null, because the constructor subscribes OnLogMessage to its
        /// LogMessageReceived event; a null scheduler throws NullReferenceException here.
        /// </summary>
        public PlatformSchedulerProxy (ITaskQueue taskQueue, IScheduler scheduler)
        {
            m_taskQueue = taskQueue;
            m_scheduler = scheduler;
            this._errLogFunction = null;
            m_PendingOperations = new Dictionary<int, int>();
            m_scheduler.LogMessageReceived += this.OnLogMessage;           
        }

        #region IDisposable Members
        /// <summary>
        /// Disposes the scheduler only if it implements IDisposable, then drops the reference so
        /// that a repeat call does nothing.
        /// </summary>
        private void releaseResources()
        {
            if (m_scheduler != null)
            {
                IDisposable disposable = m_scheduler as IDisposable;
                if (disposable != null)
                {
                    disposable.Dispose();
                }
                m_scheduler = null;
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only explicit disposal releases the scheduler; a false flag leaves it untouched.
            if (disposing)
            {
                releaseResources();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
        // Operations
        public virtual void Startup()
        { 
            ((KernelTaskQueue)m_taskQueue).KerBackDoorEnqueueAndWait(m_scheduler.Initialise(), false);
        }

        /// <summary>
        /// Passes the Deinitialise task to the kernel queue's KerBackDoorEnqueueAndWait, as Startup
        /// does with Initialise.
        /// </summary>
        public virtual void Shutdown()
        {
            ((KernelTaskQueue)m_taskQueue).KerBackDoorEnqueueAndWait(m_scheduler.Deinitialise(), false);
        }

        /// <summary>
        /// The server, the redundant session and the primary flag go to the scheduler unchanged;
        /// the resulting task goes through the same kernel-queue call as Startup.
        /// </summary>
        public virtual void StartSynchronisation(IServer server, ISession redundantSession, bool isPrimary)
        {
            ((KernelTaskQueue)m_taskQueue).KerBackDoorEnqueueAndWait(m_scheduler.StartSynchronisation(server, redundantSession, isPrimary), false);
        }

        public virtual void StopSynchronisation()
        {
            ((KernelTaskQueue)m_taskQueue).KerBackDoorEnqueueAndWait(m_scheduler.StopSynchronisation(), false);
        }

        /// <summary>
        /// Returns 0 on success, otherwise the code mapped from the scheduler's Error. If the
        /// mapping gives 0 but MarshalStringToUnMan returns 0 while copying the name into the
        /// nBufSize buffer, the result becomes 256. A non-zero mapped error skips the copy and
        /// leaves pStrBuf untouched.
        /// </summary>
        public virtual short GetResourceName(int scheduleId, sbyte* pStrBuf, int nBufSize)
        {
            KernelTaskQueue kernelTaskQueue = (KernelTaskQueue)m_taskQueue;
            Task<GetResourceNameData> getResourceNameTask = m_scheduler.GetResourceName(scheduleId);
            kernelTaskQueue.KerBackDoorEnqueueAndWait(getResourceNameTask, false);
            // Prop1 is read as soon as the kernel-queue call returns, so this code depends on that
            // call returning only after the task has run.
            short retVal = this.ConvertSchedulerErroToTorlerenError(getResourceNameTask.Prop1.Result);
            if (retVal == 0 && PlatformSchedulingUtility.MarshalStringToUnMan(getResourceNameTask.Prop1.ResourceName, pStrBuf, nBufSize) == 0)
            {
                retVal = 256;
            }
            return retVal;
        }

        public virtual string[] GetConfigScheduleFieldNames()
        {
            return m_scheduler.GetConfigScheduleFieldNames();
        }

        public virtual string[] GetRuntimeScheduleFieldNames()
        {
            return m_scheduler.GetRuntimeScheduleFieldNames();
        }

        /// <summary>
        /// Does not wait. The callback is registered on m_taskQueue before Enqueue, so it is in
        /// place before the task can run.
        /// </summary>
        public virtual void GetSchedules(ScheduleEntryType type, bool ignoreDeleted, string resourceName, Torleren.Platform.PSI.Timestamp start, Torleren.Platform.PSI.Timestamp end, TaskCompletedEventHandler callback)
        {
            Task<GetScheduleData> getSchedulesTask = m_scheduler.GetSchedules(type, ignoreDeleted, resourceName, start, end);
            getSchedulesTask.Completed.Register(this.m_taskQueue, callback.Invoke);
            getSchedulesTask.Enqueue();
        }

        public virtual string[] GetCategoryFieldNames()
        {
            return m_scheduler.GetCategoryFieldNames();
        }

        /// <summary>
        /// Follows the same asynchronous pattern as GetSchedules and passes ignoreDeleted to the
        /// scheduler.
        /// </summary>
        public virtual void GetCategories(bool ignoreDeleted, TaskCompletedEventHandler callback)
        {
            Task<GetCategoryData> getCategoriesTask = m_scheduler.GetCategories(ignoreDeleted);
            getCategoriesTask.Completed.Register(this.m_taskQueue, callback.Invoke);
            getCategoriesTask.Enqueue();
        }

        public virtual string[] GetSpecialDayFieldNames()
        {
            return m_scheduler.GetSpecialDayFieldNames();
        }

        /// <summary>
        /// Follows the same asynchronous pattern as GetSchedules; the callback runs through
        /// m_taskQueue.
        /// </summary>
        public virtual void GetSpecialDays(bool ignoreDeleted, TaskCompletedEventHandler callback)
        {
            Task<GetSpecialDayData> getSpecialDaysTask = m_scheduler.GetSpecialDays(true);
            getSpecialDaysTask.Completed.Register(this.m_taskQueue, callback.Invoke);
            getSpecialDaysTask.Enqueue();
        }

        /// <summary>
        /// Fire-and-forget: the task is enqueued with no completion handler, so the caller learns
        /// nothing of its outcome here.
        /// </summary>
        public virtual void AddResource(string name, string description, string defaultState)
        {
            m_scheduler.AddResource(name, description, defaultState).Enqueue();
        }

        public virtual void DeleteResource(string name)
        {
            m_scheduler.DeleteResource(name).Enqueue();
        }

        public virtual void ModifyResource(string name, string description, string defaultState)
        {
            m_scheduler.ModifyResource(name, description, defaultState).Enqueue();
        }

        /// <summary>
        /// Passes every argument through unchanged and enqueues with no wait or callback, like the
        /// resource methods.
        /// </summary>
        public virtual void AddState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode)
        {
            m_scheduler.AddState(resource, stateName, preState, description, delay, entryCommand, continuousCommand, frequency, priority, drmode).Enqueue();
        }

        public virtual void DeleteState(string resource, string state, int drMode)
        {
            m_scheduler.DeleteState(resource, state, drMode).Enqueue();
        }

        public virtual void ModifyState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode)
        {
            m_scheduler.ModifyState(resource, stateName, preState, description, delay, entryCommand, continuousCommand, frequency, priority, drmode).Enqueue();
        }

        /// <summary>
        /// Reads DiskFileTime from the task result after the kernel-queue call, relying on the same
        /// ordering as GetResourceName.
        /// </summary>
        public virtual long GetSchedulingFileDiskTime()
        {
            KernelTaskQueue kernelTaskQueue = (KernelTaskQueue)m_taskQueue;
            Task<GetSchedulingFileDiskTimeData> task = m_scheduler.GetSchedulingFileDiskTime();
            kernelTaskQueue.KerBackDoorEnqueueAndWait(task, false);
            return task.Prop1.DiskFileTime;
        }

        /// <summary>
        /// Maps scheduler errors onto short codes. Ok gives 0. The data-factory-not-initialised and
        /// null-action cases give 256. Invalid or failed add cases give 274. The duplicate key,
        /// resource-not-initialised and result-not-set cases give 289. A running command gives 281.
        /// Example: Error.AddResourceDupKeyAction returns 289.
        /// </summary>
        private short ConvertSchedulerErroToTorlerenError(Error schedulerError)
        {
            switch (schedulerError)
            {
                case Error.Ok:
                    return 0;
                case Error.AddDataFactoryNotInitialisedAction:
                    return 256;
                case Error.AddResourceCannotAddDataAction:
                    return 274;
                case Error.AddResourceDataFactoryNotInitalisedAction:
                    return 256;
                case Error.AddResourceDupKeyAction:
                    return 289;
                case Error.AddResourceResourceInvalidAction:
                    return 274;
                case Error.AddScheduleAlreadyContainsScheduleAction:
                    return 274;
                case Error.AddScheduleCurrentScheduleSynchroniseFailedAction:
                    return 274;
                case Error.AddScheduleInvalidResourceAction:
                    return 274;
                case Error.AddScheduleNewScheduleSynchroniseFailedAction:
                    return 274;
                case Error.AddScheduleParseResourceScheduleFailedAction:
                    return 274;
                case Error.AddScheduleResourceNotInitialisedAction:
                    return 289;
                case Error.AddScheduleResultNotSetAction:
                    return 289;
                case Error.AddScheduleToIgoreEmptyScheduleAction:
                    return 274;
                case Error.AddScheduleUnspecifiedError:
                case Error.AddScheduleXmlException:
                    return 274;
                case Error.AddStateActionNull:
                    return 256;
                case Error.AddStateCommandIsRunningAction:
                    return 281;
                // Any other value trips Debug.Assert, which is active only in debug builds, and
                // then falls back to 256.
                default:
                    System.Diagnostics.Debug.Assert(false, "Potentially need to give error code " + schedulerError + " a little more thought as it is being converted in a default case of a switch");
                    return 256;
            }
        }

    }
}
