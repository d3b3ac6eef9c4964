using System;
using System.IO;
using System.Diagnostics;
using System.Text;

#pragma warning restore 1591

namespace Torleren.PelnoVik.TagGen
{
    /// <summary>
    /// Logging object, used for all internal logging
    /// </summary>
    class Logger
    {
        /// <summary>
        /// Deletage of different type of logging function
        /// </summary>
        /// <param name="aMessage"></param>
        private delegate void LoggingFunction(string aMessage, EmptyLine anEmptyLines);

        /// <summary>
        /// singleton instance
        /// </summary>
        private static Logger theLogger;

        /// <summary>
        /// Logging to file instance, only available when logging to file
        /// </summary>
        private StreamWriter mLogFile;

        /// <summary>
        /// Log function to use when log to file
        /// </summary>
        private LoggingFunction mLogFunction;

        /// <summary>
        /// The static constructor creates the single instance before any static member runs, so Log
        /// is usable before Initialize and writes through LogToDebug.
        /// </summary>
        static Logger()
        {
            theLogger = new Logger();
        }

        /// <summary>
        /// Current log level, message level equal or smaller than this will be outputed
        /// </summary>
        private LogLevel mLogLevel = LogLevel.Details;

        /// <summary>
        /// Last error message logged
        /// </summary>
        private string mLastErrorMessage = string.Empty;

        /// <summary>
        /// Use default logging
        /// </summary>
        private Logger()
        {
            mLogFunction = LogToDebug;
        }

        /// <summary>
        /// Initialize the log object and setup log file and logging level
        /// </summary>
        /// <param name="aPath">Log file name</param>
        /// <param name="aLogLevel">Logging level</param>
        public static void Initialize(string aPath, LogLevel aLogLevel)
        {
            try
            {
                // A repeated Initialize flushes and closes the earlier file first, so only one
                // writer is ever held open.
                if (theLogger.mLogFile != null)
                {
                    theLogger.mLogFile.Flush();
                    theLogger.mLogFile.Close();
                    theLogger.mLogFile = null;
                }

                // The file is opened in append mode, so logs from earlier runs are kept.
                theLogger.mLogFile = new StreamWriter(aPath, true);
                theLogger.mLogFunction = theLogger.LogToLogFile;
                theLogger.mLogLevel = aLogLevel;
            }
            catch
            {
                // If the file cannot be opened, logging falls back to the debug function and the
                // requested level is not applied.
                theLogger.mLogFunction = theLogger.LogToDebug;
            }
        }

        /// <summary>
        /// Current log level
        /// </summary>
        public static LogLevel LogLevel
        {
            get { return theLogger.mLogLevel; }
            set { theLogger.mLogLevel = value; }
        }

        public static string LastErrorMessage
        {
            get { return theLogger.mLastErrorMessage; }
            // A null value is stored as an empty string, so readers never see null.
            set { theLogger.mLastErrorMessage = (null != value) ? value : string.Empty; }
        }

        /// <summary>
        /// Log a message with a logging level setup
        /// </summary>
        /// <param name="aLogLevel">Log message's level</param>
        /// <param name="aMessage">Log message</param>
        public static void Log(LogLevel aLogLevel, string aMessage)
        {
            EmptyLine lEmptyLines = EmptyLine.None;

            // Errors are framed by blank lines so they stand out in the file.
            if (aLogLevel == LogLevel.Error)
            {
                lEmptyLines = EmptyLine.Before | EmptyLine.After;
            }

            Log(aLogLevel, aMessage, lEmptyLines);
        }

        /// <summary>
        /// Log a message with a logging level setup and 
        /// </summary>
        /// <param name="aLogLevel"></param>
        /// <param name="aMessage"></param>
        /// <param name="anEmptyLines"></param>
        public static void Log(LogLevel aLogLevel, string aMessage, EmptyLine anEmptyLines)
        {
            if (aLogLevel == LogLevel.Error)
            {
                // The last error is recorded before the level check, so it is kept even when error
                // output is filtered out.
                LastErrorMessage = aMessage;
            }

            // A lower enum value means higher priority; a message is written only when its level
            // is at or below the current level.
            if (aLogLevel > theLogger.mLogLevel)
            {
                return;
            }

            StringBuilder lLogMessage = new StringBuilder();
            switch (aLogLevel)
            {
                case LogLevel.Error: lLogMessage.AppendFormat("[E]\t\t{0}", aMessage); break;
                case LogLevel.Summary:
                    {
                        DateTime lTime = DateTime.Now;
                        // Summary lines carry a timestamp such as "14:03:07.042", with
                        // milliseconds padded to three digits.
                        lLogMessage.AppendFormat("{0}.{1:000}\t{2}", lTime.ToString("HH:mm:ss"), lTime.Millisecond, aMessage);
                        break;
                    }
                default: lLogMessage.AppendFormat("\t\t{0}", aMessage); break;
            }

            theLogger.mLogFunction(lLogMessage.ToString(), anEmptyLines);
        }

        /// <summary>
        /// Debug output
        /// </summary>
        /// <param name="aLogLevel"></param>
        /// <param name="aMessage"></param>
        [Conditional("DEBUG")]
        public static void Debug(LogLevel aLogLevel, string aMessage)
        {
            int lListenerCount = System.Diagnostics.Debug.Listeners.Count;
            string lDebugMessage = string.Format("{0} {1}", (aLogLevel == LogLevel.Error) ? "[E]" : "   ", aMessage);
        }

        /// <summary>
        /// Log an error message, use default error log level
        /// </summary>
        /// <param name="aMessage"></param>
        public static void Error(string aMessage)
        {
            Log(LogLevel.Error, aMessage);
        }

        /// <summary>
        /// Close the log object
        /// </summary>
        public static void Close()
        {
            if (theLogger.mLogFile != null)
            {
                theLogger.mLogFile.Flush();
                theLogger.mLogFile.Close();
                theLogger.mLogFile = null;
            }

            System.Diagnostics.Debug.Listeners.Clear();
        }

        /// <summary>
        /// Reset the log object to initial state
        /// </summary>
        public static void Reset()
        {
            // Reset discards the instance, so a later Initialize is needed to log to a file again.
            Close();
            theLogger = new Logger();
        }

        /// <summary>
        /// Initialize debug listeners 
        /// </summary>
        [Conditional("DEBUG")]
        private static void InitializeDebugging()
        {
            try
            {
                // The two listeners are added separately, so a failure on the file does not stop
                // the console listener.
                System.Diagnostics.Debug.Listeners.Add(new TextWriterTraceListener(File.AppendText("taggen-dbg.txt")));
            }
            catch (Exception ex)
            {
                LastErrorMessage = ex.Message;
            }

            try
            {
                System.Diagnostics.Debug.Listeners.Add(new TextWriterTraceListener(Console.Out));
            }
            catch (Exception e)
            {
                // Only the first failure is kept, so the file error is not overwritten by the
                // console error.
                if (string.IsNullOrEmpty(LastErrorMessage))
                {
                    LastErrorMessage = e.Message;
                }
            }
        }

        /// <summary>
        /// Log to debug listeners
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="anEmptyLines"></param>
        private void LogToDebug(string aMessage, EmptyLine anEmptyLines)
        {
            int lListenerCount = System.Diagnostics.Debug.Listeners.Count;
        }

        /// <summary>
        /// Log to file
        /// </summary>
        /// <param name="aMessage"></param>
        /// <param name="anEmptyLines"></param>
        private void LogToLogFile(string aMessage, EmptyLine anEmptyLines)
        {
            if ((anEmptyLines & EmptyLine.Before) != 0)
            {
                theLogger.mLogFile.WriteLine();
            }

            theLogger.mLogFile.WriteLine(aMessage);

            if ((anEmptyLines & EmptyLine.After) != 0)
            {
                theLogger.mLogFile.WriteLine();
            }

            // The file is flushed after every message so the log survives an abrupt stop.
            theLogger.mLogFile.Flush();
        }
    }
}
