using System;
using System.Runtime.Serialization;

namespace Torleren.Common.Queuing
{
    /// <summary>
    /// Represents an error which occurred during
    /// processing of an entry off of a queue.
    /// </summary>
    [Serializable]
    public class ProcessingException : Exception
    {
        #region Fields

        /// <summary>
        /// These are the serialization keys shared by GetObjectData and the deserialization
        /// constructor. Renaming one breaks reading data written with the old name.
        /// </summary>
        const string entryPropertyTypeName = "EntryType";
        const string entryPropertyName = "Entry";
        const string dequeuePropertyName = "Dequeue";

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="ProcessingException"/>.
        /// </summary>
        public ProcessingException(object entry, bool dequeue)
        {
            // GetObjectData calls Entry.GetType(), so an instance built with a null entry cannot
            // be serialized.
            Entry = entry;
            Dequeue = dequeue;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ProcessingException"/>.
        /// </summary>
        public ProcessingException(object entry, bool dequeue, string message)
            : base(message)
        {
            Entry = entry;
            Dequeue = dequeue;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ProcessingException"/>.
        /// </summary>
        public ProcessingException(object entry, bool dequeue, string message, Exception innerException)
            : base(message, innerException)
        {
            Entry = entry;
            Dequeue = dequeue;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ProcessingException"/>.
        /// </summary>
        protected ProcessingException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The type name must be read before the entry, because GetValue needs the target type.
            // With throwOnError true, an entry type whose assembly cannot be loaded on the reading
            // side makes deserialization throw.
            Type entryType = Type.GetType(info.GetString(entryPropertyTypeName), true);
            Entry = info.GetValue(entryPropertyName, entryType);
            Dequeue = info.GetBoolean(dequeuePropertyName);
        }

        #endregion

        #region Properties

        /// <summary>
        /// The entry which was being processed. If the queue was
        /// recurring, this object may have already been replaced with a new entry.
        /// </summary>
        public object Entry { get; private set; }

        /// <summary>
        /// Indicates if the entry will be removed
        /// from the queue. When <see langword="false"/>,
        /// the processing agent will have to attempt to process
        /// the entry again.
        /// </summary>
        public bool Dequeue { get; private set; }
        
        #endregion

        #region Public methods

        /// <summary>
        /// Gets the object data for serialisation.
        /// </summary>
        /// <param name="info">The serialization info.</param>
        /// <param name="context">The streaming context.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Allow base to add data.
            base.GetObjectData(info, context);

            // Add our properties.
            info.AddValue(entryPropertyTypeName, Entry.GetType().AssemblyQualifiedName);
            // The entry object itself is serialized, so its runtime type must be serializable by
            // the formatter in use.
            info.AddValue(entryPropertyName, Entry);
            info.AddValue(dequeuePropertyName, Dequeue);
        }

        #endregion
    }
}
