using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Torleren.Common
{
    /// <summary>
    /// This static class provides properties and methods to assist in exception handling.
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// Gets a summary of the Exception, i.e. combined messages and stack traces of all exceptions
        /// </summary>
        /// <param name="ex">Exception</param>
        /// <returns>Summary of the Exception (full message)</returns>
        public static string GetFullMessage(Exception ex)
        {
            // Handle null exception
            if (ex == null)
            {
                // A null exception yields an empty string, with no "Stack Trace:" section.
                return "";
            }

            StringBuilder sb = new StringBuilder();
            // Messages run outermost first, joined by " ---> ", for example
            // "InvalidOperationException: A ---> IOException: B".
            getCombinedMessage(ex, sb);

            sb.AppendLine();
            sb.AppendLine();
            sb.Append("Stack Trace:");
            // Stack traces run innermost first, the reverse of the message order. Each inner trace
            // is followed by an end-of-inner-exception line.
            getCombinedStackTrace(ex, sb);

            return sb.ToString();
        }

        /// <summary>
        /// Gets an exception with key/value combinations of extra information
        /// </summary>
        /// <param name="coverMessage">some introductory text</param>
        /// <param name="ex">The exception</param>
        /// <param name="extraInfo">key/value pairs where key is the name of the extra data and value is the string representation of the extra data (e.g. IntValue.ToString()) </param>
        /// <returns>The contructed exception message</returns>
        public static string GetExtraInfoMessage(string coverMessage, Exception ex, IDictionary<string, string> extraInfo)
        {
            // Check if extraInfo is not null
            if (extraInfo == null)
            {
                // Create a new dictionary if null is passed in
                extraInfo = new Dictionary<string, string>();
            }

            // Perform check for specific exception types
            addExtraInfoFromException(ex, extraInfo);

            // By this point the caller's dictionary (when one was passed) has received the
            // exception-specific entries.
            StringBuilder sb = new StringBuilder();

            // Perform a cover message
            if ((coverMessage != null) && (coverMessage.Length > 0))
            {
                // The cover text, a rule line and a blank line appear only for a non-empty cover
                // message.
                sb.AppendLine(coverMessage);
                sb.AppendLine("--------------------------------------------");
                sb.AppendLine();
            }

            // Perform the message
            if (ex != null)
            {
                sb.AppendLine(GetFullMessage(ex));
            }

            // If there is extra data perform them now
            if (extraInfo.Count > 0)
            {
                sb.Append(getExtraInfoMessage(extraInfo));
            }

            return sb.ToString();
        }


        /// <summary>
        /// Gets a combined message for the exception and the inner exceptions.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="messageBuilder">
        /// <see cref="StringBuilder"/> in use to build up the message as it gets it.
        /// </param>
        static void getCombinedMessage(Exception exception, StringBuilder messageBuilder)
        {
            if (exception != null)
            {
                messageBuilder.Append(exception.GetType().Name);
                messageBuilder.Append(": ");
                messageBuilder.Append(exception.Message);

                if (exception.InnerException != null)
                {
                    messageBuilder.Append(" ---> ");

                    getCombinedMessage(exception.InnerException, messageBuilder);
                }
            }
        }

        /// <summary>
        /// Gets a combined stack trace for the exception and the inner exceptions.
        /// </summary>
        /// <param name="exception">
        /// The exception.
        /// </param>
        /// <param name="messageBuilder">
        /// <see cref="StringBuilder"/> in use to build up the message as it gets it.
        /// </param>
        static void getCombinedStackTrace(Exception exception, StringBuilder messageBuilder)
        {
            if (exception != null)
            {
                if (exception.InnerException != null)
                {
                    getCombinedStackTrace(exception.InnerException, messageBuilder);

                    messageBuilder.AppendLine("--- End of inner exception stack trace ---");
                }

                messageBuilder.AppendLine();
                messageBuilder.Append(exception.StackTrace);
            }

            messageBuilder.AppendLine();
        }

        /// <summary>
        /// Gets a string representation of the additional information.
        /// </summary>
        /// <param name="extraInfo">The additional information to get a string representation of.</param>
        /// <returns>A string representation of the additional information.</returns>
        static string getExtraInfoMessage(IDictionary<string, string> extraInfo)
        {
            // Keys are padded to the longest key plus the colon and a space. With keys "Id" and
            // "Object Name" the width is 13, so every value starts at column 15.
            int maxKeyLength = 0;

            // Determine the maximum length of key names (for pretty printing).
            foreach (string key in extraInfo.Keys)
            {
                if (key != null)
                {
                    maxKeyLength = Math.Max(key.Length, maxKeyLength);
                }
            }

            StringBuilder extraInfoMessageBuilder = new StringBuilder();

            extraInfoMessageBuilder.AppendLine("---------- Additional Information ----------");

            foreach (string key in extraInfo.Keys)
            {
                extraInfoMessageBuilder.Append("  ");
                // Concatenation treats a null key as empty, so it prints as a bare colon.
                extraInfoMessageBuilder.Append((key+":").PadRight(maxKeyLength + 2));
                extraInfoMessageBuilder.AppendLine(extraInfo[key]);
            }

            extraInfoMessageBuilder.AppendLine("--------------------------------------------");

            return extraInfoMessageBuilder.ToString();
        }

        /// <summary>
        /// Adds any exception specific extra information.
        /// </summary>
        /// <param name="ex">The exception.</param>
        /// <param name="extraInfo">The exception extra information.</param>
        static void addExtraInfoFromException(Exception ex, IDictionary<string, string> extraInfo)
        {
            ObjectDisposedException objectDisposedException = ex as ObjectDisposedException;
            if (objectDisposedException != null)
            {
                // Entries go straight into the caller's dictionary. Add throws ArgumentException
                // if that key is already present.
                extraInfo.Add("Object Name", objectDisposedException.ObjectName);

                return;
            }

            ArgumentException argumentException = ex as ArgumentException;
            if (argumentException != null)
            {
                // Derived types such as ArgumentNullException and ArgumentOutOfRangeException also
                // match here.
                extraInfo.Add("Parameter Name", argumentException.ParamName);

                return;
            }

            FileLoadException fileLoadException = ex as FileLoadException;
            if (fileLoadException != null )
            {
                extraInfo.Add( "File Name", fileLoadException.FileName );
                // FusionLog may be null. A null value then prints as an empty line.
                extraInfo.Add("Fusion Log", fileLoadException.FusionLog);
            }
        }
    }
}
