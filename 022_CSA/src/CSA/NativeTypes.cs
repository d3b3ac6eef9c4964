// The native half of the mixed-mode CSA module, which the product built from C++ and which is not
// in the tree: the blocks that the kernel holds by pointer, the slots that hold managed objects
// for it (a GCHandle stored in four bytes), and the enumerations of its entry points.
using System;
using System.Runtime.InteropServices;

namespace CSA
{
    /// <summary>The kernel's PSI client block (57 bytes, addressed by offset from Module1).</summary>
    [StructLayout(LayoutKind.Sequential, Size = 57)]
    internal struct CSAToPSI { }

    /// <summary>Tags counted for licensing: the table handle at offset 8 and the count at offset 12.</summary>
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct LicensedTags { }

    internal enum SubsEvent
    {
        ValueChanged = 0,
    }
}

/// <summary>The value block handed to the kernel; the value table handle sits at offset 4.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct CSATagValueCache { }

internal struct StringRoot { public int handle; }
internal struct KernelTaskQueueRoot { public int handle; }
internal struct TagValueTableRoot { public int handle; }
internal struct LicensedTagTableRoot { public int handle; }
internal struct TagResolverRoot { public int handle; }
internal struct StatusChangedEventsRoot { public int handle; }
internal struct SubsBufferMapRoot { public int handle; }
internal struct TaskBufferXRefRoot { public int handle; }
internal struct TaskCompletedHandlerRoot { public int handle; }
internal struct SubscriptionTableRoot { public int handle; }
internal struct ClusterListRoot { public int handle; }
internal struct LocalTagTableRoot { public int handle; }
internal struct ClientRoot { public int handle; }
internal struct TaskQueueRoot { public int handle; }
internal struct TagMappingRoot { public int handle; }
internal struct HINSTANCE__ { public int unused; }
internal struct _EXCEPTION_POINTERS { public IntPtr ExceptionRecord; public IntPtr ContextRecord; }

/// <summary>Types of the values the kernel reads, in its own numbering.</summary>
internal enum CSAValueType
{
    CSAVALUETYPE_INVALID = 0,
    CSAVALUETYPE_INT,
    CSAVALUETYPE_LONG,
    CSAVALUETYPE_NUMERIC,
    CSAVALUETYPE_STRING,
}

/// <summary>The kernel's quality word: the PSI quality bits.</summary>
internal struct CtQuality { public ulong bits; }

/// <summary>How a subscribed value is scaled for the kernel (the PSI scaling modes).</summary>
internal enum ScaleMode
{
    Scaled = 0,
    Raw,
    Percent,
}

/// <summary>Which name of a subscribed tag CSASubscriptionGetTag gives.</summary>
internal enum SubGetTagMode
{
    TagName = 0,
    ClusterAndTagName,
}

/// <summary>The C++ runtime's support types that the module glue names.</summary>
internal static class RuntimeSupport
{
    internal struct LanguageSupport { public int handle; }

    internal static class Progress
    {
        internal enum State { NotStarted = 0, Started, Finished }
    }

    internal class ThisModule { }
}
