/*
 * Defines the exceptions that activities throw: configuration and data errors, which fail the same
 * way when tried again, merge failures as a kind of data error, and run-time validation failures
 * that carry the validator's errors. Each class has the usual exception constructors, and the
 * protected one rebuilds the exception when it is deserialized.
 */
using System;
using System.Runtime.Serialization;
using System.Workflow.ComponentModel.Compiler;

namespace Torleren.Vellelia.Workflow.Common.Exceptions
{
    /// <summary>An activity is set up wrongly; trying again fails the same way.</summary>
    [Serializable]
    public class ActivityConfigurationException : Exception
    {
        public ActivityConfigurationException() { }
        public ActivityConfigurationException(string message) : base(message) { }
        public ActivityConfigurationException(string message, Exception innerException) : base(message, innerException) { }
        protected ActivityConfigurationException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The data that an activity was given cannot be processed; trying again fails the same way.</summary>
    [Serializable]
    public class ActivityDataException : Exception
    {
        public ActivityDataException() { }
        public ActivityDataException(string message) : base(message) { }
        public ActivityDataException(string message, Exception innerException) : base(message, innerException) { }
        protected ActivityDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>Submitted data cannot be merged with the stored records.</summary>
    [Serializable]
    public class MergeDataException : ActivityDataException
    {
        /// <summary>
        /// Because it derives from ActivityDataException, a handler for ActivityDataException also
        /// catches a merge failure.
        /// </summary>
        public MergeDataException() { }
        public MergeDataException(string message) : base(message) { }
        public MergeDataException(string message, Exception innerException) : base(message, innerException) { }
        protected MergeDataException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>The values of an activity failed its validator when it ran.</summary>
    [Serializable]
    public class RuntimeValidationException : Exception
    {
        public RuntimeValidationException() { }
        public RuntimeValidationException(string message) : base(message) { }
        public RuntimeValidationException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// ActivitySupport.RuntimeValidation uses this constructor. The message is a heading that
        /// names the activity, followed by one error text per line.
        /// </summary>
        public RuntimeValidationException(string activityName, ValidationErrorCollection errors)
            : base(format(activityName, errors))
        {
            // Only this constructor sets Errors; the others, the deserializing one included, leave
            // it null.
            Errors = errors;
        }
        protected RuntimeValidationException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public ValidationErrorCollection Errors { get; private set; }

        private static string format(string activityName, ValidationErrorCollection errors)
        {
            string text = "Activity '" + activityName + "' failed runtime validation:";
            // Example: activity 'Send' with the errors 'A missing' and 'B empty' gives three
            // lines: the heading, 'A missing', then 'B empty'. An empty collection gives the
            // heading alone.
            foreach (ValidationError error in errors) text += Environment.NewLine + error.ErrorText;
            return text;
        }
    }
}
