namespace Torleren.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Exception to indicate that a thread timed out, waiting for a lock.
    /// </summary>
    [Serializable]
    public class LockTimeoutException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LockTimeoutException"/> class.
        /// </summary>
        public LockTimeoutException()
            : base("A thread timed out waiting for a lock.")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LockTimeoutException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected LockTimeoutException(SerializationInfo info, StreamingContext context) 
            : base(info, context)
        {
        }
    }
}
