using System;
using System.Runtime.Serialization;

namespace Torleren.Common
{
    /// <summary>
    /// Possible outcome of a TimeLimiter.Execute(MethodInvoker) method call.
    /// </summary>
    [Serializable()]
    public class TimeLimitedMethodFailedException : Exception
    {
        /// <summary>
        /// Basic constructor.
        /// </summary>
        public TimeLimitedMethodFailedException()
            : base()
        {
        }

        /// <summary>
        /// Constructor containing the time-limited exception.
        /// </summary>
        /// <param name="message"></param>
        /// <param name="timeLimitedMethodException"></param>
        public TimeLimitedMethodFailedException(string message, Exception timeLimitedMethodException)
            : base(message, timeLimitedMethodException)
        {
        }

        /// <summary>
        /// For serialization.
        /// </summary>
        protected TimeLimitedMethodFailedException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
