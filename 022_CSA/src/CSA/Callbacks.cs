namespace CSA
{
    /// <summary>The kernel's function told of a finished read or write: its instance, the buffer's
    /// value handle and the CSA status code.</summary>
    internal partial class AsyncTaskBuffer
    {
        unsafe public delegate* unmanaged[Cdecl]<void*, int, short, void> fnCallBack;
    }

    /// <summary>The kernel's function told of a subscription event: its instance, the subscription
    /// handle and the event.</summary>
    internal partial class SubsEventBuffer
    {
        unsafe public delegate* unmanaged[Cdecl]<void*, int, SubsEvent, void> fnCallBack;
    }
}
