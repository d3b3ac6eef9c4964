// The C++ runtime's module state and the standard containers' helpers that the glue in Module1.cs
// reads (native in the product, not in the tree). Under Mono this module is an ordinary managed
// assembly: it is never inside DllMain and has no native initializers or exit callbacks of its own.
// A container block of this module holds the GCHandle of a managed collection in its first eight
// bytes; tidying a block frees that handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using NativeInterop;

internal unsafe partial class Module1
{
    internal enum __scrt_native_startup_state { uninitialized, initializing, initialized }

    internal static uint __scrt_native_dllmain_reason = UInt32.MaxValue;
    internal static __scrt_native_startup_state __scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
    internal static bool defaultDomainInitialized;
    internal static bool nativeStartupRegistered;
    internal static bool nativeCrtInitialized;
    internal static bool moduleInitialized;
    internal static int moduleReferenceCount;
    internal static delegate*<void>* onExitBegin;
    internal static delegate*<void>* onExitEnd;
    internal static ulong exitListSize;

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDefaultDomainStartup() { return AppDomain.CurrentDomain.IsDefaultAppDomain(); }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsNativeStartupAllowed() { return false; }

    internal static void InitializeDefaultDomain() { defaultDomainInitialized = true; }
    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }

    internal static void InitializeModule(LanguageSupport* t)
    {
        FailModuleUnloadRegistration(t);
        unloadRegistered = 1;
        moduleInitialized = true;
    }

    internal static void UninitializeModule() { moduleInitialized = false; }

    internal static void StoreValueHandle(object value)
    {
        storedValueHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
    }

    internal static object GetStoredObject()
    {
        return storedValueHandle == null ? null : GCHandle.FromIntPtr((IntPtr)storedValueHandle).Target;
    }

    internal static void ClearStoredValue()
    {
        if (storedValueHandle != null)
        {
            GCHandle.FromIntPtr((IntPtr)storedValueHandle).Free();
            storedValueHandle = null;
        }
    }

    internal static void ThrowBadArrayLength()
    {
        throw new OverflowException("The array is too long for this process.");
    }

    internal static void* AllocateLargeBlock(ulong size)
    {
        return AllocateAlignedBlock(size);
    }

    internal static void FreeNativeBuffer(NativeCppBuffer24* t) { FreeNativeBuffer((ulong)(*(long*)t)); }
    internal static void FreeNativeBuffer(ulong block) { DeallocateRaw((void*)block); }

    /// <summary>The managed collection held by a container block, or null for an empty block.</summary>
    internal static object GetSlot(void* t)
    {
        return *(long*)t == 0 ? null : GCHandle.FromIntPtr((IntPtr)(*(long*)t)).Target;
    }

    /// <summary>A new block holding the collection.</summary>
    internal static T* NewSlot<T>(object collection) where T : unmanaged
    {
        T* t = (T*)AllocateMemory(16);
        *(long*)t = (long)GCHandle.ToIntPtr(GCHandle.Alloc(collection));
        *((long*)t + 1) = 0;
        return t;
    }

    internal static void FreeSlot(void* t)
    {
        if (*(long*)t != 0)
        {
            GCHandle.FromIntPtr((IntPtr)(*(long*)t)).Free();
            *(long*)t = 0;
        }
    }

    internal static void TidyBlStorage(StdBlStorage* t) { FreeSlot(t); }
    internal static void TidyBhStorage(StdBhStorage* t) { FreeSlot(t); }
    internal static void TidyEkStorage(StdEkStorage* t) { FreeSlot(t); }
    internal static void TidyCoStorage(StdCoStorage* t) { FreeSlot(t); }
    internal static void TidyDhStorage(StdDhStorage* t) { FreeSlot(t); }
    internal static void TidyRegionBlock(RegionBlock24* t) { FreeSlot(t); }
    internal static void TidyCcStorage(StdCcStorage* t, StdCfStorage* allocator) { FreeSlot(t); }

    /// <summary>The node that a map block holds for the key, 0 when there is none.</summary>
    internal static long FindKeyNode(StdBxStorage* t, StdSizeTraits* key)
    {
        long node;
        IDictionary<long, long> map = GetSlot(t) as IDictionary<long, long>;
        return map != null && map.TryGetValue(*(long*)key, out node) ? node : 0;
    }
}

internal class ThisModule { }
