// The native half of the bridge that the decompiled files lean on: the kernel's structures as the
// bridge sees them, and its memory and string helpers (native memory through Marshal).
using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The native kernel's block of a Windows user's details: it begins with its own size in bytes,
/// and the details follow.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct USERINFO_VAR
{
    public int size;
}

/// <summary>
/// One field of a browse record: its name and the value of the current record, both native
/// strings owned by the browser.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public unsafe struct NAME_VALUE_PAIR
{
    public sbyte* name;
    public sbyte* value;
}

/// <summary>
/// The kernel's browse session; onOpened (void (*)(ReportBrowse*, DATA_BROWSE_SERVER*)) is called
/// once the records of an open have arrived.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct ReportBrowse
{
    public IntPtr onOpened;
}

/// <summary>
/// The kernel's request block of a browse; err carries the result of the last call.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct DATA_BROWSE_SERVER
{
    public int err;
}

internal static unsafe class NativeFunction
{
    /// <summary>
    /// The delegate for a native function pointer; null for a null pointer.
    /// </summary>
    public static T From<T>(IntPtr function) where T : class
    {
        return function == IntPtr.Zero ? null : Marshal.GetDelegateForFunctionPointer<T>(function);
    }
}

internal partial class Module1
{
    internal static unsafe void* AllocateMemory(uint size)
    {
        return (void*)Marshal.AllocHGlobal((int)size);
    }
}

internal static unsafe class Mem
{
    public static void memcpy(void* destination, void* source, uint count)
    {
        Buffer.MemoryCopy(source, destination, count, count);
    }

    public static void DeleteRaw(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }
}

internal static unsafe class SysUtility
{
    public static uint Size(USERINFO_VAR* userInfo)
    {
        return (uint)userInfo->size;
    }
}

internal static unsafe class PlatformSchedulingUtility
{
    public static void* New(int size)
    {
        return (void*)Marshal.AllocHGlobal(size);
    }

    public static void Delete(void* block)
    {
        Marshal.FreeHGlobal((IntPtr)block);
    }

    /// <summary>
    /// A native copy of the text (ANSI, ended by a zero byte); null for null.
    /// </summary>
    public static sbyte* NewString(string text)
    {
        return (sbyte*)Marshal.StringToHGlobalAnsi(text);
    }

    /// <summary>
    /// Writes the text and its ending zero byte into the buffer; 0 when it does not fit.
    /// </summary>
    public static int MarshalStringToUnMan(string text, sbyte* buffer, int bufferSize)
    {
        byte[] bytes = Encoding.Default.GetBytes(text ?? string.Empty);
        if (bytes.Length >= bufferSize)
        {
            return 0;
        }
        Marshal.Copy(bytes, 0, (IntPtr)buffer, bytes.Length);
        buffer[bytes.Length] = 0;
        return 1;
    }
}
