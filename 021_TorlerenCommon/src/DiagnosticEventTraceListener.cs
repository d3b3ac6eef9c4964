namespace Torleren.Common
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Provides a Trace Listener that intercepts messages from <see cref="Trace"/> class 
    /// and passes them to the <see cref="Diagnostics"/> subsystem.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This TraceListener will only pass DiagnosticMessage object instances and will not
    /// process any other messages.
    /// </para>
    /// </remarks>
    public class DiagnosticEventTraceListener : TraceListener
    {
        /// <summary>
        /// Not null-checked; a null here only fails when a DiagnosticMessage arrives.
        /// </summary>
        private readonly Diagnostics diagnostics;

        /// <summary>
        /// Allocate a new instance of the <see cref="DiagnosticEventTraceListener"/> class.
        /// </summary>
        /// <param name="diagnostics">Instance of a Diagnostics object</param>
        public DiagnosticEventTraceListener (Diagnostics diagnostics)
        {
            this.diagnostics = diagnostics;
        }

        /// <summary>
        /// Write a text message.
        /// </summary>
        /// <param name="message">Message to write.</param>
        public override void Write (string message)
        {
            // ignore
        }

        /// <summary>
        /// Write a text message with a line terminator
        /// </summary>
        /// <param name="message">Message to write.</param>
        public override void WriteLine (string message)
        {
            // ignore
        }

        /// <summary>
        /// Write an object to the trace message.
        /// </summary>
        /// <param name="o">Object to write.</param>
        public override void Write (object o)
        {
            // Routes objects through WriteLine so both calls filter the same way.
            WriteLine (o);
        }

        /// <summary>
        /// Write an object with a line terminator.
        /// </summary>
        /// <param name="o">Object to write.</param>
        public override void WriteLine (object o)
        {
            // Any other object, and all plain strings, are dropped without output.
            if (o is DiagnosticMessage)
            {
                diagnostics.OnMessageReceived (new MessageReceivedEventArgs ((DiagnosticMessage)o));
            }
        }
    }
}
