using System;
using System.Diagnostics;
using System.Text;

namespace Torleren.Common
{
    /// <summary>
    /// Encapsulates a diagnostic message that can be published to a <see cref="DiagnosticService"/>.
    /// </summary>
    /// <remarks>
    /// This class provides the basic functionality of a diagnostic message and can used directly as a generic 
    /// diagnostic message container. To provide custom diagnostic information, create derived class that 
    /// implements the diagnostic details for a subject.
    /// </remarks>
    [Serializable]
    public class DiagnosticMessage
    {
        /// <summary>
        /// Standard format for timestamps using the invariant culture.
        /// </summary>
        public static readonly string TimestampFormat = "dd/MM/yyyy hh:mm:ss.fffffff tt";
        /// <summary>
        /// ToString cuts its text at this many characters.
        /// </summary>
        private const int maximumLogEntryMessageLength = 32000;
        private readonly string description;
        /// <summary>
        /// Only the formatted description is serialized; format and args are lost, so Format and
        /// Args return null after deserialization.
        /// </summary>
        [NonSerialized]
        private readonly string format;
        [NonSerialized]
        private readonly object[] args;
        private readonly TraceLevel traceLevel = TraceLevel.Error;
        /// <summary>
        /// The timestamp is taken when the object is built and stored in UTC; ToShortString turns
        /// it into local time only for display.
        /// </summary>
        private readonly DateTime utcTimestamp = DateTime.UtcNow;


        /// <summary>
        /// Initializes a new instance of the <see cref="DiagnosticMessage"/> class, given a specified 
        /// <paramref name="format"/> and message arguments.
        /// </summary>
        /// <param name="traceLevel">Trace level associated with the diagnostic message.</param>
        /// <param name="format">Format message describing the state changes of a subject.</param>
        /// <param name="args">Optional list of format arguments.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="format"/> is <see langword="null"/>.
        /// </exception>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <paramref name="traceLevel"/> is not one of the <see cref="TraceLevel"/> values.
        /// </exception>
        public DiagnosticMessage(TraceLevel traceLevel, string format, params object[] args)
        {
            // The cast lets an undefined numeric TraceLevel be rejected before it is stored.
            ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(TraceLevel));
            ArgumentCheck.IsNotNull(format, "format");

            this.traceLevel = traceLevel;
            this.format = format;
            this.args = args;
            // The description is formatted once, here, so later changes to objects in args do not
            // alter it.
            description = Diagnostics.SafeStringFormat(this.format, this.args);
        }


        /// <summary>
        /// Gets the severity <see cref="TraceLevel"/> of the diagnostic message.
        /// </summary>
        public TraceLevel Level
        {
            get { return traceLevel; }
        }


        /// <summary>
        /// Gets a description of the diagnostic message.
        /// </summary>
        public string Description
        {
            get { return description; }
        }


        /// <summary>
        /// Gets the Coordinated Universal Time (UTC) timestamp of when the diagnostic message was created.
        /// </summary>
        public DateTime UtcTimestamp
        {
            get { return utcTimestamp; }
        }


        /// <summary>
        /// Gets the raw format message describing the state changes of a subject.
        /// </summary>
        internal string Format
        {
            get { return format; }
        }


        /// <summary>
        /// Gets the format arguments containing additional information about a subject or the
        /// state change being reported.
        /// </summary>
        internal object[] Args
        {
            get { return args; }
        }


        /// <summary>
        /// Serialized state of the diagnostic message.
        /// </summary>
        public override string ToString()
        {
            // The cut happens after the short header and the full description are joined, so an
            // overlong description loses its tail. For example, 32,500 characters come out as the
            // first 32,000.
            string text = ToShortString() + Environment.NewLine + 
                "Description: " + FullDescription();
                // Limit the message to our maximum log entry length.
            if (text.Length > maximumLogEntryMessageLength)
            {
                text = text.Substring(0, maximumLogEntryMessageLength);
            }
            return text;
        }


        /// <summary>
        /// Serializes a concise form of the diagnostic message's state.
        /// </summary>
        public virtual string ToShortString()
        {
            StringBuilder description = new StringBuilder();

            description.Append("Level: " + Level);
            description.Append(Environment.NewLine);
            // The local time follows the machine's time zone at the moment ToShortString is
            // called, not TimestampFormat.
            description.Append("Timestamp: " + UtcTimestamp.ToLocalTime());
            return description.ToString();
        }


        /// <summary>
        /// Serializes a full description of the diagnostic message's state.
        /// </summary>
        public virtual string FullDescription()
        {
            return Description;
        }
    }
}
