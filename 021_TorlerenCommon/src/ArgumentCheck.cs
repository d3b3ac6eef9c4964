using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections;

namespace Torleren.Common
{
    /// <summary>
    /// Checks the value of an argument and throws an exception if the value is invalid.
    /// Centralizes the checking seen in the Framework.
    /// </summary>
    public static class ArgumentCheck
    {
        #region Constants
        /// <summary>
        /// The messages with {0} are filled with either the checked type's full name or the set
        /// point.
        /// </summary>
        const string emptyArrayMessage = "Value cannot be an empty array.";
        const string emptyCollectionMessage = "Value cannot be an empty collection.";
        const string emptyGuidMessage = "Value cannot be an empty GUID.";
        const string isAssignableFromMessage = "An instance of Value must be assignable from an instance of the type '{0}'.";
        const string isInstanceOfTypeMessage = "Value must be an instance of the type '{0}'.";
        const string isNotInstanceOfTypeMessage = "Value must not be an instance of the type '{0}'.";
        const string areEqualMessage = "Value must be equal to '{0}'.";
        const string areNotEqualMessage = "Value must not be equal to '{0}'.";
        const string greaterMessage = "Value must be greater than '{0}'.";
        const string greaterOrEqualMessage = "Value must be greater than or equal to '{0}'.";
        const string lessMessage = "Value must be less than '{0}'.";
        const string lessOrEqualMessage = "Value must be less than or equal to '{0}'.";
        #endregion

        #region Null/Empty Checks
        /// <summary>
        /// Checks that the object supplied is not null.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="System.ArgumentNullException">Thrown when the argumentValue is null.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotNull(object argumentValue, string parameterName)
        {
            if (argumentValue == null)
            {
                throw new ArgumentNullException(parameterName);
            }
        }

        /// <summary>
        /// Checks that a String argument supplied is not empty.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="Torleren.Common.ArgumentEmptyStringException">Thrown when the argumentValue 
        /// is an empty String, i.e. "".</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotEmpty(String argumentValue, String parameterName)
        {
            // A null value passes this check and only "" fails. Whitespace such as " " also
            // passes. Use IsNotNullOrEmpty to reject both null and "".
            if (argumentValue != null && argumentValue.Length == 0)
            {
                throw new ArgumentEmptyStringException(parameterName);
            }
        }

        /// <summary>
        /// Checks that an Array argument supplied is not empty.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue is an empty Array.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotEmpty(Array argumentValue, String parameterName)
        {
            // A null array passes. A multidimensional array with any zero dimension has Length 0
            // and is rejected, e.g. new int[3, 0].
            if (argumentValue != null && argumentValue.Length == 0)
            {
                throw new ArgumentException(emptyArrayMessage, parameterName);
            }
        }

        /// <summary>
        /// Guid is a value type, so there is no null case. Only Guid.Empty is rejected.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotEmpty(Guid argumentValue, String parameterName)
        {
            if (argumentValue == Guid.Empty)
            {
                throw new ArgumentException(emptyGuidMessage, parameterName);
            }
        }


        /// <summary>
        /// Checks that a String argument supplied is not null nor empty.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentNullException">Thrown when the argumentValue is null.</exception>
        /// <exception cref="Torleren.Common.ArgumentEmptyStringException">Thrown when the argumentValue 
        /// is an empty String, i.e. "".</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotNullOrEmpty(String argumentValue, String parameterName)
        {
            // Null must be tested first. Otherwise reading Length would throw
            // NullReferenceException instead of ArgumentNullException.
            if (argumentValue == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (argumentValue.Length == 0)
            {
                throw new ArgumentEmptyStringException(parameterName);
            }
        }

        /// <summary>
        /// Checks that an Array argument supplied is not null nor empty.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentNullException">Thrown when the argumentValue is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the argumentValue is an empty Array.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotNullOrEmpty(Array argumentValue, String parameterName)
        {
            // Same order as the string overload. The null test guards the Length read below.
            if (argumentValue == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (argumentValue.Length == 0)
            {
                throw new ArgumentException(emptyArrayMessage, parameterName);
            }
        }

        /// <summary>
        /// Checks that an <see cref="ICollection"/> argument supplied is not null nor empty.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentNullException">Thrown when the argumentValue is null.</exception>
        /// <exception cref="ArgumentException">Thrown when the argumentValue is an empty <see cref="ICollection"/>.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotNullOrEmpty(ICollection argumentValue, String parameterName)
        {
            // This binds only to the non-generic ICollection. A type that implements only
            // ICollection<T>, such as HashSet<T>, does not match this overload.
            if (argumentValue == null)
            {
                throw new ArgumentNullException(parameterName);
            }

            if (argumentValue.Count == 0)
            {
                throw new ArgumentException(emptyCollectionMessage, parameterName);
            }
        }
        #endregion

        #region Conditional Checks

        /// <summary>
        /// Checks if the argument is true.
        /// </summary>
        /// <param name="condition">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <param name="message">The message to be displayed in the exception.</param>
        /// <param name="args">Additional information for the message.</param>
        /// <exception cref="ArgumentException">Thrown when the condition is false.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Microsoft.String.Format checks the null for us.")]
        public static void IsTrue(bool condition, String parameterName, String message, params object[] args)
        {
            // The message is formatted only when the check fails, so passing callers pay no
            // formatting cost. A message with bad placeholders throws FormatException here, not
            // ArgumentException.
            if (!condition)
            {
                throw new ArgumentException(String.Format(message, args), parameterName);
            }
        }

        /// <summary>
        /// Checks if the argument is false.
        /// </summary>
        /// <param name="condition">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <param name="message">The message to be displayed in the exception.</param>
        /// <param name="args">Additional information for the message.</param>
        /// <exception cref="ArgumentException">Thrown when the condition is true.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Microsoft.String.Format checks the null for us.")]
        public static void IsFalse(bool condition, String parameterName, String message, params object[] args)
        {
            // This is the inverse of IsTrue and has the same formatting rules for message and
            // args.
            if (condition)
            {
                throw new ArgumentException(String.Format(message, args), parameterName);
            }
        }

        #endregion

        #region Enum Checks

        /// <summary>
        /// Checks to ensure the specified enum value is valid.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <param name="enumType">The type of the enum.</param>
        /// <exception cref="InvalidEnumArgumentException">Thrown when the argumentValue is not a member of the enumType.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsEnumDefined(int argumentValue, String parameterName, Type enumType)
        {
            // Enum.IsDefined throws ArgumentException when enumType is not an enum or its
            // underlying type is not int. Flag combinations are rejected unless a member has that
            // exact value. For example, with members 1 and 2, the value 3 fails.
            if (!Enum.IsDefined(enumType, argumentValue))
            {
                throw new System.ComponentModel.InvalidEnumArgumentException(parameterName, argumentValue, enumType);
            }
        }

        #endregion

        #region Type Checks
        /// <summary>
        /// Checks that the argumentValue can be assigned to a variable of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue can not be assigned to a variable of the specified type. i.e. not assignable</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsAssignableFrom(Type type, Type argumentValue, string parameterName)
        {
            // The direction matters: argumentValue must be type itself or derive from or implement
            // it. (Stream, FileStream) passes, (FileStream, Stream) fails. A null argumentValue
            // makes IsAssignableFrom return false, so it fails too.
            if (!type.IsAssignableFrom(argumentValue))
            {
                throw new ArgumentException(string.Format(isAssignableFromMessage, type.FullName), parameterName);
            }
        }

        /// <summary>
        /// Checks that the argumentValue is an instance of the specified type (Conceptually an "is" operator).
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue is not an instance of the type.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsInstanceOfType(Type type, object argumentValue, string parameterName)
        {
            // IsInstanceOfType returns false for null, so a null argument fails here with
            // ArgumentException rather than ArgumentNullException.
            if (!type.IsInstanceOfType(argumentValue))
            {
                throw new ArgumentException(string.Format(isInstanceOfTypeMessage, type.FullName), parameterName);
            }
        }

        /// <summary>
        /// Checks that the argumentValue is not an instance of the specified type.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue is an instance of the type.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotInstanceOfType(Type type, object argumentValue, string parameterName)
        {
            // For the same reason a null argument always passes this check.
            if (type.IsInstanceOfType(argumentValue))
            {
                throw new ArgumentException(string.Format(isNotInstanceOfTypeMessage, type.FullName), parameterName);
            }
        }
        #endregion

        #region Math Checks
        /// <summary>
        /// Checks that  the argumentValue is equal to the set point using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check equal to.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue is not equal to the set point.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void AreEqual(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            // CompareTo is called on argumentValue, so a null argumentValue throws
            // NullReferenceException. Boxed values must be the same type. An int 5 compared with a
            // long 5 makes Int32.CompareTo throw ArgumentException instead of comparing.
            if (argumentValue.CompareTo(setPoint) != 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(areEqualMessage, setPoint));
            }
        }

        /// <summary>
        /// Checks that  the argumentValue is not equal to the set point using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check not equal to.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue is equal to the set point.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void AreNotEqual(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            if (argumentValue.CompareTo(setPoint) == 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(areNotEqualMessage, setPoint));
            }
        }

        /// <summary>
        /// Checks that the argumentValue is greater than the setPoint using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check greater than.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue is not greater than the setPoint.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void Greater(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            // The comparison is strict. With a set point of 5, the value 5 throws and 6 passes.
            if (argumentValue.CompareTo(setPoint) <= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(greaterMessage, setPoint));
            }
        }

        /// <summary>
        /// Checks that the argumentValue is greater than or equal to the setPoint using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check greater than or equal to.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue less than than the setPoint.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void GreaterOrEqual(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            // Equality passes. With a set point of 5, both 5 and 6 pass and 4 throws.
            if (argumentValue.CompareTo(setPoint) < 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(greaterOrEqualMessage, setPoint));
            }
        }

        /// <summary>
        /// Checks that the argumentValue is less than the setPoint using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check less than.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue more than than or equal to the setPoint.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void Less(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            // The comparison is strict. With a set point of 5, the value 5 throws and 4 passes.
            if (argumentValue.CompareTo(setPoint) >= 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(lessMessage, setPoint));
            }
        }

        /// <summary>
        /// Checks that the argumentValue is less than or equal to the setPoint using the <see cref="IComparable.CompareTo"/> method.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="setPoint">The value to check less than or equal to.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when the argumentValue is more than the setPoint.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void LessOrEqual(IComparable argumentValue, IComparable setPoint, string parameterName)
        {
            // Equality passes. With a set point of 5, the value 6 throws.
            if (argumentValue.CompareTo(setPoint) > 0)
            {
                throw new ArgumentOutOfRangeException(parameterName, argumentValue, string.Format(lessOrEqualMessage, setPoint));
            }
        }
        #endregion

        #region Time checks

        /// <summary>
        /// Checks that a <see cref="TimePeriod"/> parameter supplied is defined.
        /// </summary>
        /// <param name="argumentValue">The value of the argument in question.</param>
        /// <param name="parameterName">The paramater name of the argument in question.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue period is not defined.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsNotUndefined(TimePeriod argumentValue, string parameterName)
        {
            // The single-string ArgumentException constructor takes a message. parameterName
            // therefore becomes the Message text and ParamName is left unset. The same holds for
            // the IsUtc and IsLocal checks below.
            if (!argumentValue.IsDefined)
                throw new ArgumentException(parameterName);
        }

        /// <summary>
        /// Checks that the argument time is a UTC date and time
        /// </summary>
        /// <param name="dateTime">The value to check.</param>
        /// <param name="parameterName">The parameter name of the time that is checked.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue period is not UTC.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsUtc(DateTime dateTime, string parameterName)
        {
            // Only Kind is checked. Both Local and Unspecified values fail, even when their clock
            // time happens to equal UTC.
            if (dateTime.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException(parameterName);
            }
        }

        /// <summary>
        /// Checks that the argument time period is a UTC date and time
        /// </summary>
        /// <param name="period">The value to check.</param>
        /// <param name="parameterName">The parameter name of the time that is checked.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue period is not UTC.</exception>
        public static void IsUtc(TimePeriod period, string parameterName)
        {
            if (period.Kind != DateTimeKind.Utc)
            {
                throw new ArgumentException(parameterName);
            }
        }

        /// <summary>
        /// <para>Checks that the argument time is a local date and time</para>
        /// </summary>
        /// <param name="dateTime">The value to check.</param>
        /// <param name="parameterName">The parameter name of the time that is checked.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue period is not local.</exception>
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification=".Net frameworth does not provide the same check here (its member is an instance member).")]
        public static void IsLocal(DateTime dateTime, string parameterName)
        {
            // Both Utc and Unspecified values fail. The value is not converted.
            if (dateTime.Kind != DateTimeKind.Local)
            {
                throw new ArgumentException(parameterName);
            }
        }

        /// <summary>
        /// Checks that the argument time period is local
        /// </summary>
        /// <param name="period">The value to check.</param>
        /// <param name="parameterName">The parameter name of the time that is checked.</param>
        /// <exception cref="ArgumentException">Thrown when the argumentValue period is not local.</exception>
        public static void IsLocal(TimePeriod period, string parameterName)
        {
            if (period.Kind != DateTimeKind.Local)
            {
                throw new ArgumentException(parameterName);
            }
        }
        #endregion

        #region String Checks
        /// <summary>
        /// Checks that the argument is formatable by the supplied format using valid arguments.
        /// </summary>
        /// <param name="parameterName">The parameter name of the time that is checked.</param>
        /// <param name="format">The composite format string.</param>
        /// <param name="args">The arguments to format.</param>
        /// <exception cref="ArgumentException">Thrown when the format could not be formatted with the supplied arguments.</exception>
        public static void IsStringFormatValid(string parameterName, string format, params object[] args)
        {
            // The formatted result is discarded. Only whether formatting succeeds matters. For
            // example, "{1}" with a single argument fails.
            try
            {
                String.Format(format, args);
            }
            catch (FormatException exception)
            {
                throw new ArgumentException("The format argument was not able to be formatted with the supplied args.", parameterName, exception);
            }
        }
        #endregion
    }
}
