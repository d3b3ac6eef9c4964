/*
 * Declares two persistence operations, each taking a number of entries.
 */
namespace Torleren.Common.Queuing
{
    public interface IPersistentQueueTest
    {
        void PersistWithSplit(int numberOfEntries);

        void PersistWithChunked(int numberOfEntries);
    }
}
