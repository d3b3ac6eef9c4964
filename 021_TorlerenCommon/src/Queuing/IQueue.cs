using System.Collections;
using System.Collections.Generic;

namespace Torleren.Common.Queuing
{
    /// <summary>
    /// Describes a portable thread safe queue.
    /// </summary>
    public interface IQueue : IEnumerable
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get;}

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IQueue"/> is enabled.
        /// </summary>
        /// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
        bool Enabled { get; set;}

        /// <summary>
        /// Gets or sets a value indicating whether [allow processing].
        /// </summary>
        /// <value><c>true</c> if [allow processing]; otherwise, <c>false</c>.</value>
        /// <remarks>
        /// A queue when enabled continues to queue data.  When allow processing is disabled 
        /// the queued data will not be processed but instead will accumilate rather then draining from the queue.
        /// </remarks>
        bool AllowProcessing { get; set; }
     
        /// <summary>
        /// Gets the number of items on the queue.
        /// </summary>
        /// <value>The number of queued items.</value>
        int Count { get; }

        /// <summary>
        /// Adds the specified item to the queue. If a duplicate item is found
        /// matching on the implementation and configured duplicate criteria, there
        /// will be no siginificant change.
        /// </summary>
        /// <param name="obj">The item to add to the queue.</param>
        void Enqueue(object obj);

        /// <summary>
        /// Dequeues the next item of the queue.
        /// </summary>
        /// <returns>Returns the queueItem.</returns>
        object Dequeue();

        /// <summary>
        /// Returns the queueItem, without removing it from the queue.
        /// </summary>
        /// <returns>Returns the queueItem.</returns>
        object Peek();
        
        /// <summary>
        /// Try to peek at the next item on the queue.
        /// If an item was dequeued successfully, return true, else false.
        /// </summary>
        /// <param name="queueItem">The item at the front of the queue.</param>
        /// <returns>True of an queueItem was dequeued, else false.</returns>
        bool TryPeek(out object queueItem);

        /// <summary>
        /// Clears all items from the queue.
        /// </summary>
        void Clear();
    }
}
