// The native half of the IO data sources (C++ in the product, not in the tree), written from their
// callers: a data source serves the tags of one IO device of the IO server. Reads go to the device
// and come back through its callback; writes pass the secure write manager, then the device; each
// new subscription subscribes the device, which then hands the tag's values to the tag. The device
// calls back on its own threads: every callback goes on to the data source's task queue.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using NativeInterop;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Server;
using Torleren.Platform.PSI.Server.Interfaces;
using Torleren.Platform.Tasks;
using ISubscription = Torleren.Platform.PSI.Server.ISubscription;
using ITag = Torleren.Platform.PSI.Server.ITag;

namespace Torleren.PelnoVik.DSServers
{
    /// <summary>The device's entry points and the module's callbacks, as the native side calls them.</summary>
    internal static unsafe class DeviceEntry
    {
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IAsynchReadWriteCallback.AsynchStatus Read(IIODevice* device, ITagDefinition* tag, long operationHandle, IAsynchReadWriteCallback* callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate IAsynchReadWriteCallback.AsynchStatus Write(IIODevice* device, ITagDefinition* tag, sbyte* value, ushort* torlerenError, uint* driverError);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Subscribe(IIODevice* device, ITagDefinition* tag, long subscriptionHandle, uint pollRate, TagCallback* callback);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void Unsubscribe(IIODevice* device, long subscriptionHandle);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ValueArrived(void* callback, IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void ControlModeChange(DeviceCallback* callback, IStatusCallback._ON_CONTROL_MODE_CHANGE_ARGS* args);

        public static T At<T>(IntPtr address) where T : class
        {
            return Marshal.GetDelegateForFunctionPointer<T>(address);
        }

        /// <summary>The object whose GCHandle a callback block holds in its first eight bytes.</summary>
        public static T Owner<T>(void* callback) where T : class
        {
            return (T)GCHandle.FromIntPtr((IntPtr)(*(long*)callback)).Target;
        }

        /// <summary>Frees the owner's handle and the block.</summary>
        public static void Release(void* callback, ulong size)
        {
            Module1.FreeSlot(callback);
            Module1.delete(callback, size);
        }
    }

    public unsafe partial class BaseDataSource
    {
        /// <summary>A polled source reads the device for each client read.</summary>
        public virtual bool IsPolled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return true; }
        }

        public virtual bool IsBackgroundPolled
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _device->backgroundPolled != 0; }
        }

        /// <summary>The device's tags become the source's tags; the source is then online.</summary>
        protected override void Start(Task<IDataSource, List<string>> task)
        {
            for (int i = 0; i < _device->tagCount; i++)
            {
                GetTag(new string(_device->tags[i]->name));
            }
            base.Start(task);
            OnStatusChanged(true, 1);
        }

        /// <summary>
        /// A name the source has no tag for yet becomes its tag when the device holds it, so a tag
        /// the device gained after Start (an alarm property tag that AddAlarmPropertyTag announces)
        /// is served too.
        /// </summary>
        protected override Tag GetTag(string name)
        {
            Tag tag = base.GetTag(name);
            for (int i = 0; tag == null && i < _device->tagCount; i++)
            {
                if (string.Equals(new string(_device->tags[i]->name), name, StringComparison.InvariantCultureIgnoreCase))
                {
                    tag = new BaseTag(this, _device->tags[i]);
                    tag.Initialize();
                    AddTagInstance(tag);
                }
            }
            return tag;
        }

        protected override void ReadTag(Task<ReadTagData, TagValue> task)
        {
            ReadTagData tagData = task.Prop1;
            bool created;
            tagData.Tag = GetTag(tagData.TagName);
            tagData.TagElement = tagData.Tag == null ? null : tagData.Tag.GetElement(tagData.ElementName, out created);
            if (tagData.TagElement == null)
            {
                task.Prop2 = new TagValue(null, Quality.BadInvalidTag, DateTime.UtcNow.ToFileTime());
            }
            else if (IsPolled && tagData.Tag.ReadReceivedFromClient(task))
            {
                task.Prop2 = tagData.TagElement.Value;
            }
        }

        /// <summary>A client's write waits in the secure write manager until its session may write.</summary>
        protected override void WriteTag(Task<WriteTagData, TagWriteStatus> task)
        {
            task.CompleteManually = true;
            if (ValidateWriteTagDataFor(task))
            {
                _secureWriteManager.PerformSecureWrite(new SecureWriteTask(task, DateTime.UtcNow.ToFileTime(), true, TaskQueue, WriteTagSecure));
            }
        }

        public override void ReadFromDevice(Task<ReadTagData, TagValue> task)
        {
            long operationHandle = ++_nextOperationHandler;
            task.CompleteManually = true;
            _taskMap.Add(operationHandle, task);
            IAsynchReadWriteCallback.AsynchStatus status = DeviceEntry.At<DeviceEntry.Read>(_device->Read)(_device, ((BaseTag)task.Prop1.Tag).TagDefinition, operationHandle, (IAsynchReadWriteCallback*)_callback);
            if (status != IAsynchReadWriteCallback.AsynchStatus.Pending)
            {
                IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS args = new IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS();
                args.OperationHandle = operationHandle;
                args.Status = status;
                HandleReadCompleted(&args);
            }
        }

        public override void WriteToDevice(Task<WriteTagData, TagWriteStatus> task)
        {
            ushort torlerenError = 0;
            uint driverError = 0;
            IntPtr value = Marshal.StringToHGlobalAnsi(task.Prop1.RawValue.GetAsString(0, CultureInfo.InvariantCulture));
            try
            {
                IAsynchReadWriteCallback.AsynchStatus status = DeviceEntry.At<DeviceEntry.Write>(_device->Write)(_device, ((BaseTag)task.Prop1.Tag).TagDefinition, (sbyte*)value, &torlerenError, &driverError);
                task.Prop2 = new TagWriteStatus(OperationStatusFromAsyncStatus(status, torlerenError, driverError), new PSIValue<uint>(driverError), true);
            }
            finally
            {
                Marshal.FreeHGlobal(value);
            }
        }

        /// <summary>The device's answer updates the tag; the reader gets it scaled as it asked.</summary>
        protected void CompleteReadTask(Task<ReadTagData, TagValue> task, IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
        {
            BaseTag tag = (BaseTag)task.Prop1.Tag;
            TagValue value = tag.ValueFromDevice(args);
            tag.UpdateReceivedFromDevice(value, ValueUpdateMode.Normal, 0, ValueUpdateModeServerClient.All);
            IPSIValue scaledValue = value.Value;
            if (tag.ValueScaler != null && value.Value != null)
            {
                tag.ValueScaler.ConvertValueFromRawToScaled(value.Value, out scaledValue, PSIAttribute.GetScalingMode(task.Prop1.Attributes), PSIAttribute.GetRoundToFormat(task.Prop1.Attributes));
            }
            task.Prop2 = new TagValue(scaledValue, value.Quality, value.Timestamp);
            task.Complete();
        }

        /// <summary>Finds the written tag; an unknown tag ends the write.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool ValidateWriteTagDataFor(Task<WriteTagData, TagWriteStatus> task)
        {
            task.Prop1.Tag = GetTag(task.Prop1.TagName);
            if (task.Prop1.Tag == null)
            {
                CompleteWriteTask(task, PSIConstants.StatusIdGeneral.Value.BadInvalidTag);
                return false;
            }
            return true;
        }

        protected void CompleteWriteTask(Task<WriteTagData, TagWriteStatus> task, OperationStatus status)
        {
            if (task.Prop2.GeneralStatus != status)
            {
                task.Prop2 = new TagWriteStatus(status);
            }
            task.Complete();
        }

        public void SubscribeDevice(ISubscription subscription, IList<PSIAttribute> attributes)
        {
            long subscriptionHandle = ++_nextSubHandle;
            BaseTag tag = (BaseTag)subscription.Tag;
            _subsMap.Add(subscription, subscriptionHandle);
            DeviceEntry.At<DeviceEntry.Subscribe>(_device->Subscribe)(_device, tag.TagDefinition, subscriptionHandle, PSIAttribute.GetPollRate(attributes), tag.Callback);
        }

        public void UnsubscribeDevice(ISubscription subscription)
        {
            long subscriptionHandle;
            if (_subsMap.TryGetValue(subscription, out subscriptionHandle))
            {
                _subsMap.Remove(subscription);
                DeviceEntry.At<DeviceEntry.Unsubscribe>(_device->Unsubscribe)(_device, subscriptionHandle);
            }
        }

        protected virtual void FinalizeResources()
        {
            if (_callback != null)
            {
                DeviceEntry.Release(_callback, 24);
                _callback = null;
            }
        }
    }

    public unsafe partial class AlarmDataSource
    {
        /// <summary>
        /// An alarm source's property tags come and go with its alarms, so the server asks it for a
        /// name it does not know rather than listing its tags once at Start.
        /// </summary>
        public override bool UsesDynamicTagDefinitions
        {
            get { return true; }
        }
    }

    public partial class SecureWriteTask
    {
        static SecureWriteTask()
        {
            _timeout = (Timestamp)TimeSpan.FromSeconds(10).Ticks;
        }

        /// <summary>A held write times out ten seconds after it was made.</summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool TimedOut(Timestamp now)
        {
            return (long)now - (long)_writeTime > (long)(Timestamp)_timeout;
        }
    }

    public unsafe partial class IODataSource
    {
        public IODataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name, string cluster, IIODevice* device, ISecureWriteManager secureWriteManager)
            : base(taskQueue, delayedEnqueueManager, id, name, cluster, device, secureWriteManager)
        {
        }
    }

    public unsafe partial class SubscribedIODataSource
    {
        private IDictionary<ISubscription, SubscriptionProxy> _readProxies;
        private IDictionary<ISubscription, SubValueChangedEventHandler> _initialReadHandlers;

        /// <summary>
        /// Reads are answered from subscriptions at subscriptionRate (ms); one unused for
        /// evictionPeriod seconds is dropped, and a read waits at most subscriptionTimeout seconds
        /// for a subscription's first value.
        /// </summary>
        public SubscribedIODataSource(ITaskQueue taskQueue, DelayedEnqueueManager delayedEnqueueManager, int id, string name, string cluster, IIODevice* device, ISecureWriteManager secureWriteManager,
            int subscriptionRate, int evictionPeriod, int subscriptionTimeout)
            : base(taskQueue, delayedEnqueueManager, id, name, cluster, device, secureWriteManager)
        {
            _tagToSubscription = new Dictionary<ITag, ISubscription>();
            _pendingReadTasks = new Dictionary<ISubscription, IList<Task<ReadTagData, TagValue>>>();
            _readProxies = new Dictionary<ISubscription, SubscriptionProxy>();
            _initialReadHandlers = new Dictionary<ISubscription, SubValueChangedEventHandler>();
            _subscriptionRate = subscriptionRate;
            _evictionPeriod = evictionPeriod;
            _subscriptionTimeout = subscriptionTimeout;
        }
    }
}

internal unsafe partial class Module1
{
    private static readonly Torleren.PelnoVik.DSServers.DeviceEntry.ValueArrived _onReadCompleted = OnReadCompleted;
    private static readonly Torleren.PelnoVik.DSServers.DeviceEntry.ControlModeChange _onControlModeChange = OnControlModeChange;

    /// <summary>Binds the device callback block to its data source.</summary>
    internal static DeviceCallback* ConstructDeviceCallback(DeviceCallback* callback, Torleren.PelnoVik.DSServers.BaseDataSource dataSource)
    {
        callback->dataSource = (long)GCHandle.ToIntPtr(GCHandle.Alloc(dataSource));
        callback->onReadCompleted = Marshal.GetFunctionPointerForDelegate(_onReadCompleted);
        callback->onControlModeChange = Marshal.GetFunctionPointerForDelegate(_onControlModeChange);
        return callback;
    }

    private static void OnReadCompleted(void* callback, IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS* args)
    {
        Torleren.PelnoVik.DSServers.BaseDataSource dataSource = Torleren.PelnoVik.DSServers.DeviceEntry.Owner<Torleren.PelnoVik.DSServers.BaseDataSource>(callback);
        IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS copy = *args;
        new Torleren.Platform.Tasks.Task(dataSource.TaskQueue, t => { IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS a = copy; dataSource.HandleReadCompleted(&a); }).Enqueue();
    }

    private static void OnControlModeChange(DeviceCallback* callback, IStatusCallback._ON_CONTROL_MODE_CHANGE_ARGS* args)
    {
        Torleren.PelnoVik.DSServers.BaseDataSource dataSource = Torleren.PelnoVik.DSServers.DeviceEntry.Owner<Torleren.PelnoVik.DSServers.BaseDataSource>(callback);
        IStatusCallback._ON_CONTROL_MODE_CHANGE_ARGS copy = *args;
        new Torleren.Platform.Tasks.Task(dataSource.TaskQueue, t => { IStatusCallback._ON_CONTROL_MODE_CHANGE_ARGS a = copy; dataSource.HandleControlModeChanged(&a); }).Enqueue();
    }
}
