namespace Torleren.Common
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an exception that indicates that an empty string
    /// has been passed when a non-empty string was expected.
    /// </summary>
    [Serializable]
    public class ArgumentEmptyStringException : ArgumentException
    {
        /// <summary>
        /// Empty string error message
        /// </summary>
        private const string emptyMessage = "Value cannot be an empty string.";

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentEmptyStringException"/> class.
        /// </summary>
        public ArgumentEmptyStringException()
            : base(ArgumentEmptyStringException.emptyMessage)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentEmptyStringException"/> class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        public ArgumentEmptyStringException(string parameterName)
            : base(ArgumentEmptyStringException.emptyMessage, parameterName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentEmptyStringException"/> class.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="message">The message.</param>
        public ArgumentEmptyStringException(string parameterName, string message)
            : base(message, parameterName)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentEmptyStringException"/> class.
        /// </summary>
        /// <param name="info">The info.</param>
        /// <param name="context">The context.</param>
        protected ArgumentEmptyStringException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
