/*
 * Collects several exceptions in one exception object so they can be passed or thrown together.
 * For serialization it writes a count plus one entry per exception, keyed by its index, and
 * rebuilds the list from those entries.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;

namespace Torleren.Common
{
    /// <summary>
    /// Exception container for a collection of exceptions.
    /// </summary>
    /// <seealso cref="System.Runtime.Serialization.ISerializable" />
    [Serializable]
    public class AggregatedException : Exception, ISerializable
    {
        private const string countName = "Count";
        /// <summary>
        /// Holds the collected exceptions in the order they were added; the serialization
        /// constructor replaces it with a list sized from the stored count.
        /// </summary>
        ArrayList aggregatedExceptions = new ArrayList();

        public AggregatedException() { }
        public AggregatedException(string message) : base(message) { }
        public AggregatedException(string message, Exception innerException) : base(message, innerException) { }

        protected AggregatedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            int count = (int)info.GetValue(countName, typeof(int));
            aggregatedExceptions = new ArrayList(count);

            for (int i = 0; i < count; i++)
            {
                // Keys are the decimal indices written by GetObjectData, so a count of 3 reads
                // back entries "0", "1" and "2".
                aggregatedExceptions.Add(info.GetValue(i.ToString(), typeof(Exception)));
            }
        }

        public Exception[] GetAggregatedExceptions()
        {
            // Returns a new typed array, so changing it does not alter the collection.
            return (Exception[])aggregatedExceptions.ToArray(typeof(Exception));
        }

        public void Add(Exception ex)
        {
            aggregatedExceptions.Add(ex);
        }

        public void AddRange(IList list)
        {
            aggregatedExceptions.AddRange(list);
        }

        public int Count
        {
            get { return aggregatedExceptions.Count; }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue(countName, aggregatedExceptions.Count);
            for (int i = 0; i < aggregatedExceptions.Count; i++)
            {
                info.AddValue(i.ToString(), aggregatedExceptions[i]);
            }
        }
    }
}
