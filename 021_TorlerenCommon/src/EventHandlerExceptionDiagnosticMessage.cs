using System;
using System.Diagnostics;

namespace Torleren.Common
{
    /// <summary>
    /// Encapsulates an event handler exception <see cref="DiagnosticMessage"/>.
    /// </summary>
    [Serializable]
    public sealed class EventHandlerExceptionDiagnosticMessage : ExceptionDiagnosticMessage
    {
        private string declaringTypeFullName;
        private string eventName;
        private string additionalInformation;
        private string eventStackTrace;


        /// <summary>
        /// Initializes a new instance of the <see cref="EventHandlerExceptionDiagnosticMessage"/> class,  
        /// given the type containing the event, name of the event, and exception thrown.
        /// </summary>
        /// <param name="declaringTypeFullName">Full name of the type containing the event.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="exception">Exception thrown that caused the diagnostic message.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="declaringTypeFullName"/> is <see langword="null"/> .
        /// or
        /// <paramref name="eventName"/> is <see langword="null"/> .
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// <paramref name="declaringTypeFullName"/> is <see cref="String.Empty"/> .
        /// or
        /// <paramref name="eventName"/> is <see cref="String.Empty"/> .
        /// </exception>
        public EventHandlerExceptionDiagnosticMessage(string declaringTypeFullName, string eventName, Exception exception)
            : base(exception)
        {
            // The base constructor has already formatted the message before these arguments are
            // checked.
            this.initialize(declaringTypeFullName, eventName, null);
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="EventHandlerExceptionDiagnosticMessage"/> class,  
        /// given the type containing the event, name of the event and additional information, and exception 
        /// thrown.
        /// </summary>
        /// <param name="declaringTypeFullName">Full name of the type containing the event.</param>
        /// <param name="eventName">Name of the event.</param>
        /// <param name="additionalInformation">Optional additional information from the publisher that should be
        /// included with the exception.</param>
        /// <param name="exception">Exception thrown that caused the diagnostic message.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="declaringTypeFullName"/> is <see langword="null"/> .
        /// or
        /// <paramref name="eventName"/> is <see langword="null"/> .
        /// </exception>
        /// <exception cref="ArgumentEmptyStringException">
        /// <paramref name="declaringTypeFullName"/> is <see cref="String.Empty"/> .
        /// or
        /// <paramref name="eventName"/> is <see cref="String.Empty"/> .
        /// </exception>
        public EventHandlerExceptionDiagnosticMessage(string declaringTypeFullName, string eventName, 
            string additionalInformation, Exception exception)
            : base(exception)
        {
            this.initialize(declaringTypeFullName, eventName, additionalInformation);
        }


        /// <summary>
        /// Serializes a full description of the diagnostic message's state.
        /// </summary>
        public override string FullDescription()
        {
            // Add the event type and name
            string fullDescription = "An exception was thrown from a handler for the '" + declaringTypeFullName + 
                "." + eventName + "' event." + Environment.NewLine;

            // The blank line separates the event heading from the rest of the text.
            fullDescription += Environment.NewLine;

            // Add the publisher supplied additional information
            if (additionalInformation != null && additionalInformation.Length > 0)
            {
                fullDescription += "---------- Additional Information ----------" + Environment.NewLine;
                fullDescription += additionalInformation + Environment.NewLine;
                fullDescription += "--------------------------------------------" + Environment.NewLine;
                fullDescription += Environment.NewLine;
            }

            // Combine the exception message and the diagnostic message's description.
            fullDescription += base.FullDescription();
            // The event stack trace always comes after the exception text, whether or not there is
            // additional information.
            fullDescription += Environment.NewLine;
            fullDescription += "Stack trace of the code that raised the event:" + Environment.NewLine;
            fullDescription += eventStackTrace;

            return fullDescription;
        }


        #region Implementation

        /// <summary>
        /// Both names must be non-null and non-empty, checked in this order: a null type name is
        /// reported before anything about the event name.
        /// </summary>
        private void initialize(string declaringTypeFullName, string eventName, string additionalInformation)
        {
            if (declaringTypeFullName == null)
            {
                throw new ArgumentNullException("declaringTypeFullName");
            }
            if (declaringTypeFullName.Length == 0)
            {
                throw new ArgumentEmptyStringException("declaringTypeFullName");
            }
            if (eventName == null)
            {
                throw new ArgumentNullException("eventName");
            }
            if (eventName.Length == 0)
            {
                throw new ArgumentEmptyStringException("eventName");
            }

            this.declaringTypeFullName = declaringTypeFullName;
            this.eventName = eventName;
            this.additionalInformation = additionalInformation;
            // Skipping two frames drops this method and the calling constructor, so the trace
            // starts at the frame that built the message. Line breaks at both ends are trimmed and
            // tabs become three spaces.
            this.eventStackTrace = new StackTrace(2, true).ToString().Trim(Environment.NewLine.ToCharArray()).Replace("\t", "   ");
        }

        #endregion
    }
}
