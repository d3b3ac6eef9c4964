namespace Torleren.Common
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Resources;
    using System.Diagnostics;
    using System.Threading;

    #region TypeConverterHelper class

    /// <summary>
    /// Helper class with convenient methods for persisting 'friendly' data. 
    /// </summary>
    /// <para>
    /// Traditionally data persisted with the .Net Formatters have been serialized and 
    /// deserialized using .net binary serialization.
    /// </para>
    /// <para>
    /// This returns a byte array, and as such is not very portable, and also a bit obscure to read
    /// back. No so easy to diagnose problems in the field, either.
    /// </para>
    /// <para>
    /// The methods available can change your data representation to a ‘friendly’, format that can be saved directly
    /// in any database - text file, xml, etc.
    /// </para>
    /// <para>
    /// In simple terms, the extension assumes that you have an object instance that can actually be converted 
    /// into a ‘string’. The extension class defined here helps you 
    /// out by checking the library assembly to see if one way conversion exists. In automatically determining 
    /// what kind of <see cref="TypeConverter"/> exists, we can serialize DateTime values as an invariant string 
    /// instead of translated string (casuing us troubles when reading persisted data back under different cultures).
    /// </para>
    public static class TypeConverterHelper
    {
        /// <summary>
        /// Converts the specified specified argument into an invariant string. If no suitable
        /// string converter can be found, falls back to soap serialization.
        /// </summary>
        /// <param name="value">The argument to convert.</param>
        /// <returns>A text representation of argument.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when a soap serialization operation failed.
        /// </exception>
        public static string ConvertToInvariantString (object value)
        {
            if (value != null)
            {
                return ConvertToInvariantString (value, value.GetType ());
            }
            return null;
        }

        /// <summary>
        /// Converts the specified specified argument into an invariant string. If no suitable
        /// string converter can be found, falls back to soap serialization. 
        /// </summary>
        /// <param name="value">The value in string format.</param>
        /// <param name="type">Desired type representation.</param>
        /// <returns>A text representation of the value argument.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>type</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when a soap serialization operation failed.
        /// </exception>
        public static string ConvertToInvariantString (object value, Type type)
        {
            if (value == null)
            {
                return null;
            }
            TypeConverter converter = GetStringConverter (type);
            if (converter == null)
            {
                return Serialization.SerializeSoap (value);
            }
            return converter.ConvertToInvariantString (value);
        }

        /// <summary>
        /// Converts the specified system persisted argument into an appropriate type object. If no suitable
        /// string converter can be found, falls back to soap deserialization.
        /// </summary>
        /// <param name="type">The desired type representation.</param>
        /// <param name="text">The argument to convert.</param>
        /// <returns>An object instance that represents the converted argument.</returns>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when a soap serialization operation failed.
        /// <para> Another reason that might cause this exception is a mismatch in the serialized object version.
        /// You may not be able to convert objects serialized with one version of Vellelia with any other version.</para>
        /// </exception>
        public static object ConvertFromInvariantString (Type type, string text)
        {
            return ConvertFromInvariantString (type, text, null);
        }

        /// <summary>
        /// Converts the specified system persisted argument into an appropriate type object. If no suitable
        /// string converter can be found, falls back to soap deserialization.
        /// </summary>
        /// <param name="type">The desired type representation.</param>
        /// <param name="text">The argument to convert.</param>
        /// <param name="binder">The binder to use when deserializing from soap in the fallback case.</param>
        /// <returns>An object instance that represents the converted argument.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>type</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="System.InvalidOperationException">
        /// Thrown when a soap serialization operation failed.
        /// </exception>
        public static object ConvertFromInvariantString (Type type, string text, SerializationBinder binder)
        {
            if (text == null)
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException ("type");
            }
            TypeConverter converter = GetStringConverter (type);
            if (converter == null)
            {
                return Serialization.DeserializeSoap (text, binder);
            }
            return converter.ConvertFromInvariantString (text);
        }

        /// <summary>
        /// Gets a type converter which can convert the specified argument to and 
        /// from strings as defined by the <see cref="TypeConverter"/> class.
        /// </summary>
        /// <remarks>
        /// <p> Converters are cached (by Type) in a dictionary so they should only incur the startup load cost once. </p>
        /// <para>
        /// Why use DateTimeHighResConverter?
        /// <para> Essentially, to ensure appropriate accuracy between a database storage
        /// date and a date stored in a .net datatype. (SQLServer datetime is accurate to 3.33 milliseconds,
        /// whereas .net DateTime is accurate to 100 nanoseconds).</para>
        /// <para>(Note: this converter is the converter used for all DateTime values.)</para>
        /// </para>
        /// </remarks>
        /// <param name="type">The type to convert from or to.</param>
        /// <returns>A converter instance, or null if no appropriate converter could be found.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>type</b> is <b>null</b>.
        /// </exception>
        public static TypeConverter GetStringConverter (Type type)
        {
            // Every type is cached after its first lookup, including types with no usable
            // converter, which are stored as null.
            Dictionary<Type, TypeConverter> dict = converters;
            // Lookup and insert happen under one lock so two threads cannot both add the same type
            // and make Add throw.
            using (TimedLock.Lock (((ICollection) dict).SyncRoot, "TypeConverterHelper.GetStringConverter", "converters.SyncRoot"))
            {
                // A null type reaches ContainsKey, which throws ArgumentNullException.
                if (dict.ContainsKey (type))
                {
                    return dict[type];
                }

                TypeConverter converter;
                // DateTime always gets the high-resolution converter instead of the default one.
                if (type == typeof (DateTime))
                {
                    // Workaround the .Net 1.1 limitation on accuracy with DateTime

                    converter = new DateTimeHighResConverter ();
                }
                else
                {
                    // Try to get the converter normally
                    converter = TypeDescriptor.GetConverter (type);
                    // Only converters that work in both directions are kept, so a value written as
                    // text can always be read back.
                    if (!converter.CanConvertTo (typeof (string)) || !converter.CanConvertFrom (typeof (string)))
                    {
                        converter = null;
                    }
                }
                dict.Add (type, converter);

                return converter;
            }      
        }

        /// <summary>
        /// Locates the <see cref="PersistenceTypeConverterAttribute"/> that is associated with the
        /// specified <see cref="Type"/> instance and returns a <see cref="TypeConverter"/> corresponding
        /// to that attribute.
        /// </summary>
        /// <param name="type">Type for which a converter is required.</param>
        /// <remarks>
        /// This is typically called by the persistence mechanism since the BinaryFormatter 
        /// and XmlFormatter don't honour any instance of a <see cref="TypeConverterAttribute"/> 
        /// placed on fields in class instances.
        /// </remarks>
        /// <returns>Converter implementation or null if it didn't exist.</returns>
        public static TypeConverter GetPersistenceConverter (Type type)
        {
            // Uses a plain lock, unlike GetStringConverter.
            lock (((ICollection)persistenceConverters).SyncRoot)
            {
                // Only successful lookups are cached, so a type without a usable attribute is
                // searched again on every call.
                if (persistenceConverters.ContainsKey (type))
                {
                    return persistenceConverters[type];
                }

                // Get the custom attributes of the field.
                PersistenceTypeConverterAttribute[] fieldAttribs = (PersistenceTypeConverterAttribute[])type.GetCustomAttributes (typeof (PersistenceTypeConverterAttribute), true);

                // Loop through the custom attributes.
                foreach (PersistenceTypeConverterAttribute t in fieldAttribs)
                {
                    // If this is a converter attribute then look for a suitable converter to do the conversion.
                    if (!String.IsNullOrEmpty (t.ConverterTypeName))
                    {
                        // Get the converter type.
                        Type converterType = Type.GetType (t.ConverterTypeName);
                        if (converterType != null && typeof (TypeConverter).IsAssignableFrom (converterType))
                        {
                            TypeConverter converter = (TypeConverter)Activator.CreateInstance (converterType);
                            if (converter.CanConvertFrom (typeof (string)) && converter.CanConvertTo (typeof (string)))
                            {
                                // The first attribute naming a two-way string converter wins;
                                // later attributes are not examined.
                                persistenceConverters.Add (type, converter);
                                return converter;
                            }
                        }
                    }
                }
            }

            // No suitable converter found.
            return null;
        }

        /// <summary>
        /// Determines if the specified type is convertible to and from a string using methods 
        /// defined in the <see cref="TypeConverter"/> class. This includes user-defined converters. 
        /// </summary>
        /// <param name="type">The type to check.</param>
        /// <returns>True if the specified type has a valid string converter, false otherwise.</returns>
        public static bool IsConvertibleToFromString (Type type)
        {
            // Also caches the result, so the first call for a type pays the lookup cost.
            return GetStringConverter (type) != null;
        }

        #region Attributes

        /// <summary>
        /// Cache of converters that is used to convert to and from arbitrary types.
        /// </summary>
        private static readonly Dictionary<Type, TypeConverter> converters =
            new Dictionary<Type, TypeConverter>();

        /// <summary>
        /// Cache of converters that is used to serialise objects.
        /// </summary>
        private static readonly Dictionary<Type, TypeConverter> persistenceConverters =
            new Dictionary<Type, TypeConverter>();
        #endregion
    }
    #endregion
}

namespace Torleren.Common.UpgradeServices
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Used to record a message from the upgrade engine.
    /// </summary>
    [Serializable]
    public class UpgradeMessage
    {
        // Cached values
        private static int maxMessageLevelLength = determineMaxMessageLevelLength ();

        private UpgradeMessageLevel messageLevel;
        private string message;
        private Exception exception;

        /// <summary>
        /// Allocates a new instance of the <b>UpgradeMessage</b> class.
        /// </summary>
        /// <param name="messageLevel">The level of this upgrade message.</param>
        /// <param name="format">A format string containing zero or more format items.</param>
        /// <param name="messageArgs">An array containing zero or more objects to format.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>format</b> is <b>null</b>,
        /// or when <b>messageArgs</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="System.FormatException">
        /// <b>format</b> is invalid.
        /// <para> -or- </para> 
        /// <para> The index of a format item is less than zero, or greater than  or equal to <b>messageArgs.Length</b>. </para>
        /// </exception>
        public UpgradeMessage(UpgradeMessageLevel messageLevel, string format, params object[] messageArgs)
            :
            this(messageLevel, null, String.Format(format, messageArgs))
        {
        }

        /// <summary>
        /// Allocates a new instance of the <b>UpgradeMessage</b> class.
        /// </summary>
        /// <param name="messageLevel">The level of this upgrade message.</param>
        /// <param name="message">The message to be recorded.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>message</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="Torleren.Common.ArgumentEmptyStringException">
        /// Thrown when <b>message</b> is empty.
        /// </exception>
        public UpgradeMessage(UpgradeMessageLevel messageLevel, string message)
            :
            this(messageLevel, null, message)
        {
        }

        /// <summary>
        /// Allocates a new instance of the <b>UpgradeMessage</b> class.
        /// </summary>
        /// <param name="exception">The exception that has occurred.</param>
        /// <param name="format">A format string containing zero or more format items.</param>
        /// <param name="messageArgs">An array containing zero or more objects to format.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>format</b> is <b>null</b>,
        /// or when <b>messageArgs</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="System.FormatException">
        /// <b>format</b> is invalid.
        /// <para> -or- </para> 
        /// <para> The index of a format item is less than zero, or greater than  or equal to <b>messageArgs.Length</b>. </para>
        /// </exception>
        public UpgradeMessage(Exception exception, string format, params object[] messageArgs)
            :
            this(UpgradeMessageLevel.Error, exception, String.Format(format, messageArgs))
        {
        }

        /// <summary>
        /// Allocates a new instance of the <b>UpgradeMessage</b> class.
        /// </summary>
        /// <param name="exception">The exception that has occurred.</param>
        /// <param name="message">The message to be recorded.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <b>message</b> is <b>null</b>.
        /// </exception>
        /// <exception cref="Torleren.Common.ArgumentEmptyStringException">
        /// Thrown when <b>message</b> is empty.
        /// </exception>
        public UpgradeMessage(Exception exception, string message)
            :
            this(UpgradeMessageLevel.Error, exception, message)
        {
        }

        private UpgradeMessage(UpgradeMessageLevel messageLevel, Exception exception, string message)
        {
            // Every constructor funnels through here, so no message is ever null or empty; the
            // exception may be null.
            ArgumentCheck.IsNotNullOrEmpty (message, "message");

            this.messageLevel = messageLevel;
            this.exception = exception;
            this.message = message;
        }

        /// <summary>
        /// Gets the level of this upgrade message.
        /// </summary>
        /// <value>The level of this upgrade message.</value>
        public UpgradeMessageLevel MessageLevel
        {
            get { return this.messageLevel; }
        }

        /// <summary>
        /// Gets the exception object for an upgrade message that represents an error.
        /// </summary>
        /// <value>The exception object for an upgrade message that represents an error.</value>
        public Exception Exception
        {
            get { return this.exception; }
        }

        /// <summary>
        /// Gets the textual message contained within this upgrade message.
        /// </summary>
        /// <value>The textual message contained within this upgrade message.</value>
        public string Message
        {
            get { return this.message; }
        }

        /// <summary>
        /// Gets the corresponding trace level for the level provided by this upgrade message.
        /// </summary>
        /// <value>The corresponding trace level for this upgrade message.</value>
        public TraceLevel TraceLevel
        {
            get
            {
                switch (this.messageLevel)
                {
                    case UpgradeMessageLevel.CatastrophicError:
                        return TraceLevel.Error;
                    case UpgradeMessageLevel.Error:
                        return TraceLevel.Error;
                    case UpgradeMessageLevel.Warning:
                        return TraceLevel.Warning;
                    case UpgradeMessageLevel.Information:
                        return TraceLevel.Info;
                }
                // Reached for any level value not listed above, such as an undefined cast number.
                return TraceLevel.Info;
            }
        }

        private static int determineMaxMessageLevelLength()
        {
            int maxLevelLength = 0;
            string[] levels = Enum.GetNames (typeof (UpgradeMessageLevel));

            foreach (string level in levels)
            {
                maxLevelLength = Math.Max (level.Length, maxLevelLength);
            }

            return maxLevelLength;
        }

        /// <summary>
        /// Returns a textual representation of the this upgrade message.
        /// </summary>
        /// <returns>A textual representation of the this upgrade message.</returns>
        /// <remarks>
        /// The textual representation includes the <b>MessageLevel</b>, 
        /// as well as the <b>Message</b> properties.
        /// </remarks>
        public override string ToString ()
        {
            // The "+ 2" allows for ": ", so message text lines up in a column for all levels.
            string level = (messageLevel.ToString () + ": ").PadRight (maxMessageLevelLength + 2);

            string text =
                level + this.message + Environment.NewLine;

            if (exception != null)
            {
                // The full exception text follows on its own line only when an exception was
                // given.
                text =
                    text + ExceptionHelper.GetFullMessage (exception) + Environment.NewLine;
            }

           return text;
        }
    }
}
