/*
 * Implements the device-facing side of a field data source. The constructor builds a native device
 * callback bound to this object, and native code reports back through HandleReadCompleted and
 * HandleControlModeChanged. Pending reads wait in _taskMap under their operation handle until
 * their completion arrives. Subscribe and Unsubscribe resolve the tag by name, let the tag manage
 * proxies, touch the device only when a subscription is created or released, and finish a pending
 * tag removal. Standby and secure writes are validated, handed to the tag and completed at once
 * when the tag reports success.
 */
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using ITag = Torleren.Platform.PSI.Server.ITag;
using ISubscription = Torleren.Platform.PSI.Server.ISubscription;
using Torleren.Platform.PSI.Server.Interfaces;
using Torleren.Platform.Tasks;

namespace Torleren.PelnoVik.DSServers
{
    using Torleren.PelnoVik.PlatformTran;
    using System.Runtime.InteropServices;
    using NativeInterop;
    using Torleren.Platform.Xml;
    using Torleren.Platform.Transport;
    using Torleren.Platform.Transport.Interfaces;

    public unsafe partial class BaseDataSource : FieldDataSource, IDisposable
    {
        /// <summary>
        /// Category passed with every log entry this class writes.
        /// </summary>
        private const LoggingCategory LogCategory = 0;

        /// <summary>
        /// Native device pointer supplied by the caller, stored as given without a null check.
        /// </summary>
        protected IIODevice* _device;
        /// <summary>
        /// Native callback object created in the constructor and bound to this instance; it is null
        /// if the allocation returned null.
        /// </summary>
        protected DeviceCallback* _callback;
        protected long _nextOperationHandler;
        protected long _nextSubHandle;

        /// <summary>
        /// Pending read tasks keyed by operation handle; HandleReadCompleted removes an entry once
        /// it has completed that task.
        /// </summary>
        protected IDictionary<long, BaseManualCompletionTask> _taskMap;
        protected IDictionary<ISubscription, long> _subsMap;
        protected ISecureWriteManager _secureWriteManager;

        public BaseDataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name, string cluster, IIODevice* device, ISecureWriteManager secureWriteManager)
            : base(taskQueue, delayedEnqueueManager, id, name, cluster)
        {
            _device = device;
            _nextOperationHandler = 0;
            _secureWriteManager = secureWriteManager;

            // Raw native memory is allocated first, and the callback is then constructed in place
            // with a reference to this instance. If construction throws, the block is released and
            // the exception rethrown, so no half-built callback is kept.
            DeviceCallback* pCallback = (DeviceCallback*)Module1.AllocateMemory(24);
            try
            {
                // When allocation returns null, construction is skipped and _callback is set to
                // null.
                if (pCallback != null)
                {
                    pCallback = Module1.ConstructDeviceCallback(pCallback, this);
                }
            }
            catch
            {
                Module1.delete(pCallback, 24);
                throw;
            }

            _callback = pCallback;
            _taskMap = new Dictionary<long, BaseManualCompletionTask>();
            _subsMap = new Dictionary<ISubscription, long>();
        }

        private void DisposeResources()
        {
            FinalizeResources();
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool fDisposing)
        {
            // Both branches end in FinalizeResources: the true branch goes through
            // DisposeResources, and the false branch calls it directly.
            if (fDisposing)
            {
                DisposeResources();
            }
            else
            {
                FinalizeResources();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // SuppressFinalize stops the runtime from running a finalizer after resources were
            // released here, and KeepAlive holds the instance reachable until this point.
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        public void HandleReadCompleted(IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
        {
            long operationHandle = args->OperationHandle;
            BaseManualCompletionTask task = null;

            // A handle of -1 is skipped entirely, with no lookup, no completion and no log entry.
            if (operationHandle != -1)
            {
                task = null;

                if (_taskMap.TryGetValue(operationHandle, out task))
                {
                    // The stored task is cast to a read task. The map entry is removed only after
                    // CompleteReadTask returns, so an exception there leaves the entry in
                    // _taskMap.
                    CompleteReadTask((Task<ReadTagData, TagValue>)task, args);

                    _taskMap.Remove(args->OperationHandle);
                }
                else
                {
                    Logger.Write("BaseDataSource::HandleReadCompleted(): No task stored for the Operation Handler=" + args->OperationHandle.ToString(), LogCategory, System.Diagnostics.TraceEventType.Error, "DataSource");
                }
            }

            GC.KeepAlive(this);
        }

        public void HandleControlModeChanged(IStatusCallback._ON_CONTROL_MODE_CHANGE_ARGS* args)
        {
            // Any nonzero native flag counts as active.
            OnControlModeChange(args->bControlModeActive != 0);
        }

        protected override void StandbyWriteReceived(Task<WriteTagData, TagWriteStatus> task)
        {
            // The task is marked for manual completion before anything else. This method completes
            // it only when the tag's StandbyWriteReceived returns true, using the status the tag
            // left in Prop2.
            task.CompleteManually = true;

            if (ValidateWriteTagDataFor(task))
            {
                if (((Tag)task.Prop1.Tag).StandbyWriteReceived(task))
                {
                    TagWriteStatus writeStatus = task.Prop2;

                    CompleteWriteTask(task, writeStatus.GeneralStatus);
                }
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Hooks the server's proxy (task.Prop2) to the tag; on any failure the proxy is given a
        /// BadInvalidTag value instead.
        /// </summary>
        protected override void Subscribe(Task<SubscribeData, SubscriptionProxy> task)
        {
            ISubscription subscription = null;
            string tagName = task.Prop2.TagName;
            IList<PSIAttribute> attributes = task.Prop1.Attributes;
            // The tag name comes from the proxy (Prop2), while the poll rate, active flag and
            // other attributes come from Prop1.
            ITag tag = GetTag(tagName);

            if (tag == null)
            {
                Logger.Write("BaseDataSource::Subscribe(): cannot subscribe to unresolved Tag=" + tagName, LogCategory, System.Diagnostics.TraceEventType.Error, "DataSource");
            }
            else if (PSIAttribute.GetPollRate(attributes) == 0)
            {
                Logger.Write(String.Format("BaseDataSource::Subscribe(): Invalid PollRate={0} specified for the Tag={1}", new object[] { PSIAttribute.GetPollRate(attributes), tagName }), LogCategory, System.Diagnostics.TraceEventType.Error, "DataSource");
            }
            else
            {
                subscription = null;

                tag.Subscribe(task.Prop2, attributes, task.Prop1.Active, out subscription);

                // The tag gives back a subscription only when it made a new one; the device is
                // subscribed once per subscription, a proxy joining an existing one is served by it.
                if (subscription != null)
                {
                    SubscribeDevice(subscription, attributes);
                }

                GC.KeepAlive(this);
                // Success returns here. Both failure branches fall through and give the proxy a
                // BadInvalidTag value stamped with the current UTC time as a file time.
                return;
            }

            task.Prop2.SetValue(new TagValue(null, Quality.BadInvalidTag, DateTime.UtcNow.ToFileTime()), true);

            GC.KeepAlive(this);
        }

        protected override void Unsubscribe(Task<SubscriptionProxy> task)
        {
            ISubscription subscription = null;
            ITag tag = GetTag(task.Prop1.TagName);

            // An unresolved tag is only logged, and the proxy is not notified.
            if (tag == null)
            {
                Logger.Write("BaseDataSource::Unsubscribe(): cannot unsubscribe to unresolved Tag=", LogCategory, System.Diagnostics.TraceEventType.Error, "DataSource");
                GC.KeepAlive(this);
                return;
            }

            tag.Unsubscribe(task.Prop1, out subscription);

            // The tag gives back the subscription only when its last proxy has left it.
            if (subscription != null)
            {
                UnsubscribeDevice(subscription);
            }

            // A tag marked for removal is removed only once no subscription remains. This check
            // runs after the device unsubscribe, so the device is always released first.
            if (tag.IsMarkedForRemoval == true && !tag.HasSubscription())
            {
                EndRemoveTag(tag.Name);
            }

            GC.KeepAlive(this);
        }

        protected void WriteTagSecure(Task task)
        {
            // The incoming task must be a SecureWriteTask, or the cast throws. Its wrapped write
            // is handled like a standby write, except it is passed to the tag's
            // WriteReceivedFromClient and is not marked for manual completion here.
            Task<WriteTagData, TagWriteStatus> originalTask = ((SecureWriteTask)task).OriginalTask;
            if (ValidateWriteTagDataFor(originalTask))
            {
                if (((Tag)originalTask.Prop1.Tag).WriteReceivedFromClient(originalTask))
                {
                    TagWriteStatus writeStatus = originalTask.Prop2;

                    CompleteWriteTask(originalTask, writeStatus.GeneralStatus);
                }
            }

            GC.KeepAlive(this);
        }

        /// <summary>
        /// Maps a native asynchronous status to an OperationStatus. Success gives 0, Pending gives
        /// 8, and any unlisted status gives 2. Error is resolved by torlerenError, and unknown
        /// codes give 1. For example, Error with code 8201 returns 22, and Error with 8224 returns
        /// 8, the same value as Pending.
        /// </summary>
        protected OperationStatus OperationStatusFromAsyncStatus(IAsynchReadWriteCallback.AsynchStatus status, ushort torlerenError, uint driverError)
        {
            switch (status)
            {
                case IAsynchReadWriteCallback.AsynchStatus.Success:
                    return (OperationStatus)0;

                case IAsynchReadWriteCallback.AsynchStatus.Error:
                    switch (torlerenError)
                    {
                        case 276:
                            return (OperationStatus)30;

                        case 8193:
                            return (OperationStatus)7;

                        case 8195:
                            return (OperationStatus)28;

                        case 8201:
                            return (OperationStatus)22;

                        case 8217:
                            return (OperationStatus)23;

                        case 8221:
                            return (OperationStatus)3;

                        case 8224:
                            return (OperationStatus)8;

                        case 8245:
                            return (OperationStatus)19;

                        case 8246:
                            return (OperationStatus)21;

                        case 16396:
                            return (OperationStatus)17;

                        case 16405:
                            return (OperationStatus)18;

                        case 16406:
                            return (OperationStatus)12;

                        case 16407:
                            return (OperationStatus)11;

                        case 16408:
                            return (OperationStatus)20;

                        default:
                            return (OperationStatus)1;
                    }

                case IAsynchReadWriteCallback.AsynchStatus.Pending:
                    return (OperationStatus)8;

                default:
                    return (OperationStatus)2;
            }
        }
    }
}
