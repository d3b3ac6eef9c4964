using System;
using System.Diagnostics;

namespace Torleren.Common
{
    /// <summary>
    /// Encapsulates an exception <see cref="DiagnosticMessage"/>.
    /// </summary>
    [Serializable]
    public class ExceptionDiagnosticMessage : DiagnosticMessage
    {
        private readonly Exception exception;


        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDiagnosticMessage"/> class, given 
        /// a specified <paramref name="exception"/>.
        /// </summary>
        /// <param name="exception">Exception that was thrown.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// </exception>
        public ExceptionDiagnosticMessage(Exception exception)
            : this(exception, (exception == null ? string.Empty : exception.Message))
        {
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionDiagnosticMessage"/> class, given 
        /// a specified <paramref name="exception"/> with a message containing additional details.
        /// </summary>
        /// <param name="exception">Exception that was thrown.</param>
        /// <param name="format">Format message describing why the exception was thrown.</param>
        /// <param name="args">Optional list of format arguments.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="exception"/> is <see langword="null"/>.
        /// <para/>
        /// <paramref name="format"/> is <see langword="null"/>.
        /// </exception>
        public ExceptionDiagnosticMessage(Exception exception, string format, params object[] args)
            : base(TraceLevel.Error, format, args)
        {
            // The base constructor runs first, so a null format is reported before a null
            // exception.
            ArgumentCheck.IsNotNull(exception, "exception");
            this.exception = exception;
        }


        /// <summary>
        /// Gets the exception that was thrown.
        /// </summary>
        public Exception Exception
        {
            get { return exception; }
        }


        /// <summary>
        /// Serializes a full description of the diagnostic message's state.
        /// </summary>
        public override string FullDescription()
        {
            // Combine the exception message and the diagnostic message's description.
            string description;
            // The description is left out when it is empty or only repeats exception.Message. That
            // is always true for the single-argument constructor, so the exception text never
            // shows up twice.
            if ((Description.Length > 0) && (Description != exception.Message))
            {
                description = Description + Environment.NewLine;
            }
            else
            {
                description = "";
            }
            description += ExceptionHelper.GetFullMessage(exception);
            return description;
        }
    }
}
