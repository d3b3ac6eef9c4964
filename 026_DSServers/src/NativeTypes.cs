// The native half of the mixed-mode DSServers module, which the product built from C++ inside the
// IO server and which is not in the tree: the blocks the IO server hands over by pointer, only as
// far as the managed half reads them. The IO server's device interface (IIODevice) is outside code:
// only what this module calls is declared, its entry points held as plain addresses (Mono 6.8
// cannot lay out a struct with function-pointer fields); stubs/native/IODevice is a device of it.
using System;
using System.Runtime.InteropServices;

internal struct HINSTANCE__ { public int unused; }
internal struct _EXCEPTION_POINTERS { public IntPtr ExceptionRecord; public IntPtr ContextRecord; }

namespace CrtImplementationDetails
{
    internal enum Progress { uninitialized, started, completed }
}

namespace a
{
    internal struct ConnectorAddressBuffer { }
}

namespace Torleren
{
    internal struct BaStorage { }
}

namespace Torleren.CommonLibrary
{
    internal struct CommonLibraryUnused { }
}

namespace Torleren.Drivers.DriverRuntime
{
    public struct RuntimeDatabaseFieldDefn { }
    public struct RuntimeDatabaseFile { }
    public struct RuntimeDatabaseTable { }
}

namespace Torleren.PelnoVik.EquipmentDSServer
{
    /// <summary>State of a Tran server session the update manager sends to.</summary>
    public enum TRAN_SERVER_STATE { WAITING, INCONTACT }
}

namespace Torleren.PelnoVik.DSServers
{
    /// <summary>
    /// A changed value of an alarmed or trended tag as it goes to the alarm and trend servers:
    /// the tag's name and value as text, the quality bits and the time (file time, UTC).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct EVENT_ITEM
    {
        public fixed sbyte tagName[255];
        public fixed sbyte value[255];
        public ulong quality;
        public long timestamp;
        public byte isAlarmed;
        public byte isTrended;
    }

    /// <summary>
    /// A tag's value callback (16 bytes): the GCHandle of its BaseTag, and the address of
    /// void OnValueChanged(TagCallback*, IAsynchReadWriteCallback._ON_READ_COMPLETED_ARGS*).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TagCallback
    {
        public long tag;
        public IntPtr onValueChanged;
    }

    /// <summary>The unit of a peer driver message: the same two words as LogicalUnitID on the wire.</summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct _LogicalUnitID
    {
        public short NetworkNumber;
        public short Priority;
    }

    /// <summary>
    /// The IO server's definition of a device tag: its name, type, display format, raw and
    /// engineering scales, and whether the alarm and trend servers follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct ITagDefinition
    {
        public enum DataType
        {
            dataType_Boolean, dataType_Byte, dataType_Short, dataType_Unsigned_Short,
            dataType_Long, dataType_Float, dataType_String, dataType_Unsigned_Long,
        }

        public sbyte* name;
        public DataType dataType;
        public int format;
        public double rawZero;
        public double rawFull;
        public double engZero;
        public double engFull;
        public byte isAlarmed;
        public byte isTrended;
        public byte hasEventData;
    }
}

namespace NativeInterop
{
    /// <summary>
    /// An IO device of the IO server. Read answers through the callback's OnReadCompleted and gives
    /// back Pending, or an Error with its codes; Write gives its status at once; a subscribed tag
    /// gets its values through its TagCallback:
    /// AsynchStatus Read(IIODevice*, ITagDefinition*, long operationHandle, IAsynchReadWriteCallback*);
    /// AsynchStatus Write(IIODevice*, ITagDefinition*, sbyte* value, ushort* torlerenError, uint* driverError);
    /// void Subscribe(IIODevice*, ITagDefinition*, long subscriptionHandle, uint pollRate, TagCallback*);
    /// void Unsubscribe(IIODevice*, long subscriptionHandle).
    /// Its tags are the tagCount definitions at tags; backgroundPolled is set when the device keeps
    /// its values current without being asked.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public unsafe struct IIODevice
    {
        public IntPtr Read;
        public IntPtr Write;
        public IntPtr Subscribe;
        public IntPtr Unsubscribe;
        public int backgroundPolled;
        public int tagCount;
        public Torleren.PelnoVik.DSServers.ITagDefinition** tags;
    }

    /// <summary>
    /// The data source's callback (24 bytes): the GCHandle of its BaseDataSource, and the addresses
    /// of void OnReadCompleted(IAsynchReadWriteCallback*, _ON_READ_COMPLETED_ARGS*) and
    /// void OnControlModeChange(IStatusCallback*, _ON_CONTROL_MODE_CHANGE_ARGS*).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct DeviceCallback
    {
        public long dataSource;
        public IntPtr onReadCompleted;
        public IntPtr onControlModeChange;
    }

    /// <summary>A slot that holds a GCHandle of a tag for the IO server.</summary>
    public struct TagHandle { public long handle; }

    /// <summary>A slot that holds a GCHandle of a data source for the IO server.</summary>
    public struct DataSourceHandle { public long handle; }

    public struct IAsynchReadWriteCallback
    {
        public enum AsynchStatus { Success, Error, Pending }

        /// <summary>A value from the device: its status, codes, text and time (file time, UTC).</summary>
        [StructLayout(LayoutKind.Sequential)]
        public unsafe struct _ON_READ_COMPLETED_ARGS
        {
            public long OperationHandle;
            public AsynchStatus Status;
            public ushort TorlerenError;
            public uint DriverError;
            public long Timestamp;
            public fixed sbyte Value[255];
        }
    }
    public struct IStatusCallback
    {
        public struct _ON_CONTROL_MODE_CHANGE_ARGS { public int bControlModeActive; }
    }
    public struct IPublisherSubscriberCallback { }
    public struct ILockObject { }
    public struct LockObject { }
    public struct SmartLock { }
    /// <summary>A slot that holds the GCHandle of the module's load error message.</summary>
    public struct ModuleErrorHandle { public long handle; }
    public struct LanguageSupport { public long handle; }
    public struct CounterHolder { }
    public struct NativeCppBuffer24 { }
    public struct RegionBlock24 { }
    public struct RegionTag16 { }
    public struct TorlerenConnector { }
    public struct TORLEREN_SERVICE { }
    public struct _s__ThrowInfo { }
    public struct __std_exception_data { }
    public struct StdCallbackMap { }
    public struct StdStringBuffer { }
    /// <summary>A wide string of the IO server (UTF-16, ending in 0).</summary>
    public unsafe struct StdWideBuffer { public char* text; }
    public struct StdTranHandle { }
    public struct StdConnectorState { }
    public struct StdSizeTraits { }
    public struct StdCharAllocator { }
    public struct StdAllocatorBase { }
    public struct StdAllocatorBxty { }
    public struct StdAeBxty { }
    public struct StdEventList { }
    public struct StdEventNode { }
    public struct StdEventNodeIterator { }
    public struct StdEventItemAllocator { }
    public struct StdBiArray { }
    public struct StdCbArray { }
    public struct StdCxArray { }
    public struct StdCzArray { }
    public struct StdAcStorage { }
    public struct StdAyStorage { }
    public struct StdAzStorage { }
    public struct StdBhStorage { }
    public struct StdBjStorage { }
    public struct StdBlStorage { }
    public struct StdBvStorage { }
    public struct StdBxStorage { }
    public struct StdCfStorage { }
    public struct StdChStorage { }
    public struct StdCjStorage { }
    public struct StdCpStorage { }
    public struct StdDbStorage { }
    public struct StdDcStorage { }
    public struct StdDiStorage { }
    public struct StdEcStorage { }
    public struct StdEjStorage { }
    public struct StdElStorage { }
    public struct StdEkStorage { }
    public struct StdCcStorage { }
    public struct StdCoStorage { }
    public struct StdDhStorage { }
    public struct StdMapBase { }
}
