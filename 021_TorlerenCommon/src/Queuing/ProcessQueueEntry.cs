namespace Torleren.Common.Queuing
{
    /// <summary>
    /// A delegate for the queue to wrap an external method to invoke while processing the queue.
    /// </summary>
    /// <param name="entry">The queue entry being processed.</param>
    public delegate void ProcessQueueEntry(object entry);
}
