using System;

namespace Torleren.Platform.Threading
{
    /// <summary>
    /// The result of an asynchronous tag operation (read, write, read properties) that is handed
    /// to its callback and to the matching End call.
    /// </summary>
    public interface ICancellableAsyncResult : IAsyncResult
    {
    }

    /// <summary>
    /// Called when an asynchronous tag operation completes.
    /// </summary>
    public delegate void CancellableAsyncCallback(ICancellableAsyncResult result);
}
