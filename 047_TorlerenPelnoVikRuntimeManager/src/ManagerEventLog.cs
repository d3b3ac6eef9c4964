using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// Provides a generic trace and event logging facility.
    /// </summary>
    public class ManagerEventLog
    {
        /// <summary>
        /// The name of the log file name used.
        /// </summary>
        private const string logFileName = "\\RuntimeManager.log";

        /// <summary>
        /// The name of the log used.
        /// </summary>
        private const string logName = "RuntimeManagerLog";

        /// <summary>
        /// The source of the log entry.
        /// </summary>
        private const string eventSource = "Torleren Runtime Manager";

        /// <summary>
        /// Tracing switch
        /// </summary>
        private static TraceSwitch traceSwitch = new TraceSwitch("General", "Entire Application");

        /// <summary>
        /// Contains the file name and full path path of the trace log file.
        /// </summary>
        string logFileNameFull;

        /// <summary>
        /// Reference to the application event log.
        /// </summary>
        EventLog applicationLog = null;

        /// <summary>
        /// Reference to the trace log.
        /// </summary>
        TextWriterTraceListener textListener = null;

        /// <summary>
        /// method that runs in a separate thread to handle multiple non-modal messages.
        /// </summary>
        Thread nonModalThread = null;

        /// <summary>
        /// Stores the id's to use when posting non-modal messages.
        /// </summary>
        public Queue<string> nonModalMessages = new Queue<string>();

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagerEventLog"/> class.
        /// </summary>
        public ManagerEventLog()
        {
            // Any failure while attaching to the event log or creating the trace file is reported
            // only as a queued non-modal warning, so construction never throws and later calls may
            // find applicationLog or textListener null.
            try
            {
                // Create the application log or  attach to it
                applicationLog = new EventLog("Application");
                applicationLog.Source = eventSource;

                // Create the tracing facility or attach to it
                textListener = Trace.Listeners[logName] as TextWriterTraceListener;
                
                // The listener is looked up by name in the process-wide Trace.Listeners, so a
                // second instance reuses the first one's listener instead of opening the same file
                // twice; in that case logFileNameFull stays null.
                if (textListener == null)
                {
                    // Are all logs logged in the Log folder?
                    StringBuilder folderPath = new StringBuilder(260);
                    // The folder path is filled into a 260-character buffer, and its capacity is
                    // passed as the limit.
                    DiskAid.GetTorlerenLogFolder(folderPath, folderPath.Capacity);

                    // logFileName begins with a backslash, so the folder path is expected to have
                    // no trailing separator.
                    logFileNameFull = folderPath.ToString() + logFileName;
                    textListener = new TextWriterTraceListener(logFileNameFull, logName);
                    Trace.Listeners.Add(textListener);
                }
            }
            catch (Exception)
            {
                // The warning is shown on its own thread, so a failed setup never blocks the
                // constructor on a dialog.
                NonModalWarning(Resources.UIResources.strErrorEventLogSetup);
            }
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Releases unmanages resources and performs other cleanup operations before the
        /// <see cref="ManagerEventLog"/> is reclaimed by garbage collection.
        /// </summary>
        ~ManagerEventLog()
        {
            // The finalizer runs Dispose first, so the listener is removed and closed before the
            // file is opened to measure it.
            Dispose();
            try
            {
                // If the log file is empty then delete it!
                FileStream logFile = File.OpenRead(logFileNameFull);
                // An empty trace file is deleted on finalization; any failure here, including a
                // null path when an existing listener was reused, is swallowed.
                long size = logFile.Length;
                logFile.Close();
                if (size == 0)
                {
                    File.Delete(logFileNameFull);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Releases all resources used.
        /// </summary>
        public void Dispose()
        {
            try
            {
                // The listener is removed before it is flushed so that no other thread's Trace
                // call can write to it while it is being disposed.
                if (textListener != null)
                {
                    // Remove the listener before flushing
                    Trace.Listeners.Remove(textListener);
                    textListener.Flush();
                    textListener.Dispose();
                    textListener = null;
                }

                // Interrupt the none-modal messages in progress and no more will occur
                Thread nonModelThreadReference = null;

                // The queue is cleared and the thread captured under the same lock NonModalWarning
                // uses, so no new message can be queued for a thread that is about to be aborted.
                lock (nonModalMessages)
                {
                    nonModalMessages.Clear();
                    nonModelThreadReference = nonModalThread;
                }

                if (nonModelThreadReference != null && nonModelThreadReference.IsAlive)
                {
                    // Abort runs outside the lock, because the warning thread takes the same lock
                    // and would otherwise block the abort.
                    nonModelThreadReference.Abort();
                }
            }
            catch (Exception)
            {
                // Nowhere to log about it!!
            }
        }

        /// <summary>
        /// Writes a warning to the log and to the text log.
        /// </summary>
        /// <param name="message">The message to write to the log.</param>
        public void Warning(string message)
        {
            try
            {
                // The event log entry is written before the trace line, so a failure in the event
                // log skips the trace line for this message as well.
                applicationLog.WriteEntry(message, EventLogEntryType.Warning);

                // write any trace info
                Trace.WriteLineIf(traceSwitch.TraceWarning,  DateTime.Now.ToString() + " Warning: " + message);
            }
            catch (Exception)
            {
                // The event log is *probably* broken
                NonModalWarning(Resources.UIResources.strErrorEventLogWrite + ":\n" + message);
            }
        }

        /// <summary>
        /// Writes an error to the log and to the text log.
        /// </summary>
        /// <param name="message"> The message to write to the log.</param>
        public void Error(string message)
        {
            try
            {
                applicationLog.WriteEntry(message, EventLogEntryType.Error);

                // write any trace info

                Trace.WriteLineIf(traceSwitch.TraceError, DateTime.Now.ToString() + " Error: " + message);
            }
            catch (Exception)
            {
                // The event log is *probably* broken
                NonModalWarning(Resources.UIResources.strErrorEventLogWrite + ":\n" + message);
            }
        }

        /// <summary>
        /// Writes an information message to the text log only.
        /// </summary>
        /// <param name="message">The message to write to the log.</param>
        public void Information(string message)
        {
            // write any trace info
            Trace.WriteLineIf(traceSwitch.TraceInfo, DateTime.Now.ToString() + " Info: " + message);
        }

        /// <summary>
        /// Displays a none-modal tip style warning.
        /// </summary>
        /// <param name="message">The message to be displayed.</param>
        public void NonModalWarning(string message)
        {
            // Add the message to the queue
            Thread nonModelThreadReference = null;

            // Enqueueing the message and checking for a running thread happen under one lock, so
            // at most one warning thread exists at a time.
            lock (nonModalMessages)
            {
                nonModalMessages.Enqueue(message);
                
                // If there is no thread then start one! 
                if (nonModalThread == null)
                {
                    nonModelThreadReference = new Thread(warningDialog);
                    nonModalThread = nonModelThreadReference;
                }
            }

            if (nonModelThreadReference != null)
            {
                try
                {
                    // Start is called outside the lock; a failed start leaves nonModalThread set,
                    // so later messages only queue up.
                    nonModelThreadReference.Start();
                }
                catch (Exception)
                {
                    // Nothing else we can do here!
                }
            }
        }

        /// <summary>
        /// Displays a modal error with the message and title of the project name.
        /// </summary>
        /// <param name="message">The message to be displayed.</param>
        public void ShowError(String message)
        {
            MessageBox.Show(message, Resources.UIResources.strTitleText, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Displays the queued messages one after another.
        /// </summary>
        private void warningDialog()
        {
            // Messages are shown one after another, each waiting for the user to close it; the
            // thread ends once the queue is empty.
            while (true)
            {
                string message = null;

                // Read the next message from the queue & display it!
                lock (nonModalMessages)
                {
                    if (nonModalMessages.Count > 0)
                    {
                        message = nonModalMessages.Dequeue();
                    }
                    else
                    {
                        // nonModalThread is cleared under the lock before exiting, so a message
                        // queued after this point starts a new thread instead of being left
                        // behind.
                        nonModalThread = null;
                        break;
                    }
                }
                
                // Outside the mutex block to keep things orderly
                if (message != null)
                {
                    MessageBox.Show(message, Resources.UIResources.strTitleText, MessageBoxButtons.OK, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1);
                }
            }
        }
        #endregion
    }
}
