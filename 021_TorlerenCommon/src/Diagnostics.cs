using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Runtime.CompilerServices;

using Torleren.Common.Caching;
using Torleren.Common.Globalization;
using Torleren.Common.Queuing;
using Torleren.Common.Settings;

namespace Torleren.Common
{
    /// <summary>
    /// Provides abstracted methods for sending diagnostic message data.
    /// </summary>
    /// <remarks>
    /// <para>
    /// This class aggregates other products diagnostics data and allows any client
    /// to connect to the service and receive diagnostic data. 
    /// </para>
    /// </remarks>
    [Serializable]
    public sealed class Diagnostics : MarshalByRefObject, INotifyDiagnostics
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="Diagnostics"/> class.
        /// </summary>
        public Diagnostics()
        {
            // This sets global Trace state on every construction. Each Trace.WriteLine is then
            // flushed to its listeners immediately.
            Trace.AutoFlush = true;
        }
        
        #endregion

        #region Public properties
        /// <summary>
        /// Gets the number of subscriptions to this Diagnostics instance.
        /// </summary>
        /// <value>The subscription count.</value>
        public int SubscriptionCount
        {
            get
            {
                return handlers.Count;
            }
        }

        // fix for eventlogTraceListener
        private static volatile string eventSourceName = string.Empty;
        /// <summary>
        /// The value is shared by all instances. The volatile field makes a write visible to other
        /// threads without a lock.
        /// </summary>
        public static string EventSourceName
        {
            get
            {
                return eventSourceName;
            }
            set
            {
                eventSourceName = value;
            }
        }
        /// <summary>
        /// Gets the synchronization root.
        /// </summary>
        /// <value>The sync root.</value>
        private object syncRoot
        {
            get
            {
                // handlers and traceLevels are parallel lists matched by index. Every read or
                // change of either list must hold this single lock, so the two never fall out of
                // step.
                return ((System.Collections.ICollection)handlers).SyncRoot;
            }
        }

        #endregion

        #region Private Variables

        /// <summary>
        /// Subscribed handlers.
        /// </summary>
        private readonly List<MessageReceivedEventHandler> handlers = 
            new List<MessageReceivedEventHandler>();

        /// <summary>
        /// Trace levels relating to index in <see cref="handlers"/> collection.
        /// </summary>
        private readonly List<TraceLevel> traceLevels = 
            new List<TraceLevel>();

        #endregion

        #region Public methods

        /// <summary>
        /// Formats a string according to the given string format and objects in the arguments list.
        /// This method doesn't throw any exceptions inspite of invalid arguments or invalid format
        /// strings. Any invalid formats are identified and handled and logged via the Diagnostics service.
        /// </summary>
        /// <remarks>
        /// Given format is returned unchanged if there are no arguments. This method assumes it is supplied
        /// string formats which are Culture invariant (<see cref="DisplayFormatInfo.InvariantDisplayFormat"/>)
        /// </remarks>
        /// <param name="format">The given string format</param>
        /// <param name="args">The objects used in formating the given string format</param>
        /// <returns>The formatted string</returns>
        public static string SafeStringFormat(string format, params object[] args)
        {
            // With null or no args, the format is returned untouched even if it contains
            // placeholders, and a null format becomes string.Empty.
            if (args != null && args.Length > 0)
            {
                try
                {
                    //AMP-10969
                    //FormatException could be thrown if any of the argument values are a null reference.
                    //We now check for this possibiliy and substitute the text "null" for the argument value.
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Nulls are replaced inside the caller's array. A caller that passes its
                        // own array to the params parameter sees its elements changed.
                        if (args[i] == null)
                        {
                            args[i] = "null";
                        }
                    }

                    // For example, ("{0} of {1}", 3, null) gives "3 of null". The invariant
                    // display format keeps the output independent of the current culture.
                    return string.Format(DisplayFormatInfo.InvariantDisplayFormat, format, args);
                }
                catch (FormatException ex)
                {
                    // Only FormatException and ArgumentNullException are caught. After logging,
                    // the raw format is returned. Exceptions thrown by an argument's ToString
                    // still propagate.
                    writeWithDebug(ex, format, args);
                }
                catch (ArgumentNullException ex)
                {
                    writeWithDebug(ex, format, args);
                }
            }
            // exception occured
            return (format == null) ? string.Empty : format;
        }

        /// <summary>
        /// Obtains the values for all the properties in a given instance as a collection of
        /// key-value pairs, where keys are strings representing Property Names and values are
        /// values (as objects) of these properties.
        /// </summary>
        /// <param name="type">
        /// The type of the given instance. Introduced to overcome problems with type resolution in GetType() 
        /// in System.MarshalByRefObject. This argument is required and cannot be null.</param>
        /// <param name="instance">
        /// The instance of the given type whose properties are to be retrieved. This argument has to be a valid instance
        /// of the given type. Invalid values are caught and handled and no exception is thrown by the method.
        /// </param>
        /// <returns>A string containing a listing of key-value pairs for the properties and its values.</returns>
        public static string GetPropertiesAndValues(Type type, object instance)
        {
            // A null type, a null instance, or an instance not of the type gives an empty string
            // instead of an exception.
            if (type == null || instance == null || !type.IsInstanceOfType(instance))
            {
                return string.Empty;
            }

            StringBuilder properties = new StringBuilder();
            properties.AppendLine(SafeStringFormat("Properties and values of type '{0}':", type.FullName));
            properties.AppendLine("--------------------------------------------");
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(type))
            {
                // This writes one "Name: value" line per property. A null property value prints as
                // "null".
                properties.AppendLine(SafeStringFormat("{0}: {1}", property.Name, property.GetValue(instance)));
            }
            return properties.ToString();
        }

        /// <summary>
        /// Subscribes the specified handler with a <see cref="System.Diagnostics.TraceLevel.Verbose"/>
        /// setting.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void Subscribe(MessageReceivedEventHandler handler)
        {
            // Verbose is the highest TraceLevel value, so a handler subscribed this way receives
            // messages of every level.
            Subscribe(handler, TraceLevel.Verbose);
        }

        /// <summary>
        /// Obtains a lifetime service object to control the lifetime policy for this instance.
        /// </summary>
        /// <returns>An object of type <see cref="System.Runtime.Remoting.Lifetime.ILease"></see> used 
        /// to control the lifetime policy for this instance. This is the current lifetime service object 
        /// for this instance if one exists; otherwise, a new lifetime service object initialized with the 
        /// value of the LeaseManagerPollTimeproperty.</returns>
        /// <PermissionSet>
        /// <IPermission class="System.Security.Permissions.SecurityPermission, mscorlib, Version=2.0.3600.0, Culture=neutral, PublicKeyToken=b77a5c561934e089" version="1" Flags="Infrastructure" />
        /// </PermissionSet>
        public override object InitializeLifetimeService()
        {
            // A null lease means remoting never expires this object while its AppDomain lives.
            return null;
        }

        /// <summary>
        /// Sends a diagnostics message.
        /// </summary>
        /// <param name="diagnosticMessage">The diagnostic message.</param>
        public static void Write(DiagnosticMessage diagnosticMessage)
        {
            if (diagnosticMessage == null)
            {
                throw new ArgumentNullException("diagnosticMessage");
            }

            // This writes only to the Trace listeners. Handlers subscribed on an instance are
            // called through OnMessageReceived, not from here.
            Trace.WriteLine(diagnosticMessage);
        }

        /// <summary>
        /// Sends a diagnostics message of a given trace level.
        /// </summary>
        /// <param name="level">The level.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public static void Write(TraceLevel level, string format, params object[] args)
        {
            Trace.WriteLine(new DiagnosticMessage(level, format, args));
        }

        /// <summary>
        /// Sends an exception diagnostics message.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public static void Write(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            Trace.WriteLine(new ExceptionDiagnosticMessage(exception));
        }

        /// <summary>
        /// Sends an exception diagnostics message.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="format">The format.</param>
        /// <param name="args">The args.</param>
        public static void Write(Exception exception, string format, params object[] args)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }

            Trace.WriteLine(new ExceptionDiagnosticMessage(exception, format, args));
        }

        /// <summary>
        /// Invoked when [message received].
        /// </summary>
        /// <param name="e">The <see cref="Torleren.Common.MessageReceivedEventArgs"/> instance containing the event data.</param>
        internal void OnMessageReceived(MessageReceivedEventArgs e)
        {
            MessageReceivedEventHandler[] currentHandlers;
            TraceLevel[] currentTraceLevels;

            using (TimedLock.Lock(syncRoot, "Diagnostics.OnMessageReceived", "syncRoot"))
            {
                // Both lists are copied under the same lock, so the indices still match. Handlers
                // then run outside the lock, so they can subscribe or unsubscribe without
                // deadlocking or changing the lists mid-loop.
                currentHandlers = handlers.ToArray();
                currentTraceLevels = traceLevels.ToArray();
            }

            for (int i = 0; i < currentHandlers.Length; i++)
            {
                // TraceLevel runs Off 0, Error 1, Warning 2, Info 3, Verbose 4. A handler at
                // Warning receives Error and Warning messages but not Info. A handler at Off
                // receives only Off messages.
                if (currentTraceLevels[i] >= e.DiagnosticMessage.Level)
                {
                    try
                    {
                        // A failing handler is skipped, so the remaining handlers still receive
                        // the message.
                        currentHandlers[i](this, e);
                    }
                    catch (Exception)
                    {
                        // Ignore any unhandled exceptions - cannot log anyway
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Every argument appears in the report. For args {5, null} the lines read "arg0:5" and
        /// "arg1null".
        /// </summary>
        private static void writeWithDebug(Exception ex, string format, object[] args)
        {
            // this means that we have a bad format string somewhere
            // around bug AMP-9678
            string formatError = "An operation requesting invalid string formatting was detected."
                + Environment.NewLine;
            formatError += "The 'format' argument of the string formatting operation was '" + format + "'"
                + Environment.NewLine;
            formatError += "The args were" + ((args != null) ? ":" : " null") + Environment.NewLine;
            if (args != null)
                for (int count = 0; count < args.Length; count++)
                {
                    object temp = args[count];
                    formatError += "\t" + "arg" + count + ((temp != null) ? (":" + temp) : "null")
                        + Environment.NewLine;
                }
            DiagnosticMessage dm = new ExceptionDiagnosticMessage(ex, formatError);
            // The report goes directly to Write rather than through SafeStringFormat, so a bad
            // format cannot recurse back here.
            Write(dm);
        }

        /// <summary>
        /// Subscribes the specified handler at the given trace level.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="traceLevel">The trace level.</param>
        public void Subscribe(MessageReceivedEventHandler handler, TraceLevel traceLevel)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Numeric casts to TraceLevel that match no defined member are rejected.
            ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(TraceLevel));

            using (TimedLock.Lock(syncRoot, "Diagnostics.Subscribe", "syncRoot"))
            {
                // Delegate equality compares both target and method, so the same method on the
                // same object cannot be added twice. A duplicate throws rather than being ignored.
                if (handlers.Contains(handler))
                {
                    throw new InvalidOperationException("The specified handler has already been subscribed.");
                }

                handlers.Add(handler);
                // This is added together with the handler, so both lists keep the same length and
                // order.
                traceLevels.Add(traceLevel);
            }
        }

        /// <summary>
        /// Unsubscribes the specified handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        public void Unsubscribe(MessageReceivedEventHandler handler)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            // Unsubscribing a handler that is not subscribed does nothing, unlike
            // ChangeTraceLevel, which throws.
            using (TimedLock.Lock(syncRoot, "Diagnostics.Unsubscribe", "syncRoot"))
            {
                // find existing handler
                int index = handlers.IndexOf(handler);

                if (index >= 0)
                {
                    // remove the handler and its associated info
                    handlers.RemoveAt(index);
                    traceLevels.RemoveAt(index);
                }
            }
        }

        /// <summary>
        /// Changes the trace level for the specified handler.
        /// </summary>
        /// <param name="handler">The handler.</param>
        /// <param name="traceLevel">The trace level.</param>
        public void ChangeTraceLevel(MessageReceivedEventHandler handler, TraceLevel traceLevel)
        {
            if (handler == null)
            {
                throw new ArgumentNullException("handler");
            }

            ArgumentCheck.IsEnumDefined((int)traceLevel, "traceLevel", typeof(TraceLevel));

            using (TimedLock.Lock(syncRoot, "Diagnostics.ChangeTraceLevel", "syncRoot"))
            {
                // find existing handler
                int index = handlers.IndexOf(handler);

                if (index >= 0)
                {
                    // change the trace level
                    traceLevels[index] = traceLevel;
                }
                else
                {
                    throw new InvalidOperationException(
                        "The specified handler is not subscribed.");
                }
            }
        }
    }
}
