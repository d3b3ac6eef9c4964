// The native half of the mixed-mode DSServers module, which the product built from C++ inside the
// IO server and which is not in the tree: the blocks the IO server hands over by pointer, only as
// far as the managed half reads them.
using System;
using System.Runtime.InteropServices;

internal struct HINSTANCE__ { public int unused; }
internal struct _EXCEPTION_POINTERS { public IntPtr ExceptionRecord; public IntPtr ContextRecord; }

namespace b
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
    public struct EVENT_ITEM { }
    public struct TagCallback { }
    public struct _LogicalUnitID { }

    /// <summary>The IO server's definition of a device tag.</summary>
    public struct ITagDefinition
    {
        public enum DataType
        {
            dataType_Boolean, dataType_Byte, dataType_Short, dataType_Unsigned_Short,
            dataType_Long, dataType_Float, dataType_String, dataType_Unsigned_Long,
        }
    }
}

namespace NativeInterop
{
    public struct IIODevice { }
    public struct DeviceCallback { }
    public struct TagHandle { }
    public struct DataSourceHandle { }
    public struct IAsynchReadWriteCallback
    {
        public enum AsynchStatus { Success, Error, Pending }
        public struct _ON_READ_COMPLETED_ARGS { public long OperationHandle; }
    }
    public struct IStatusCallback
    {
        public struct _ON_CONTROL_MODE_CHANGE_ARGS { public int bControlModeActive; }
    }
    public struct IPublisherSubscriberCallback { }
    public struct ILockObject { }
    public struct LockObject { }
    public struct SmartLock { }
    public struct ModuleErrorHandle { }
    public struct LanguageSupport { }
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
    public struct StdWideBuffer { }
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
}
