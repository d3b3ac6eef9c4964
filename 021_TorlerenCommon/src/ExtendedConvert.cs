using System;
using System.Reflection;
using Torleren.Common.Globalization;

namespace Torleren.Common
{
    //
    // Summary:
    //     Converts a value to a specified type.
    // 
    // Remarks:
    // This class differs from System.Convert because it can handle Strings like
    // true/false, etc.
    //
    public sealed class ExtendedConvert
    {
        private static readonly string falseString = Boolean.FalseString.ToLower();
        private static readonly string trueString = Boolean.TrueString.ToLower();

        private ExtendedConvert() { }

        /// <summary>
        /// Convert the value to the specified type code.
        /// </summary>
        /// <param name="value">The value to convert to another format.</param>
        /// <param name="typeCode">The specified type code.</param>
        /// <returns>An object equal to the specified type code.</returns>
        public static Object ChangeType(Object value, TypeCode typeCode)
        {
            // Object targets are returned unchanged, with no conversion.
            if (typeCode == TypeCode.Object)
            {
                return value;
            }

            String str = value as String;

            if (str != null)
            {
                switch (typeCode)
                {
                    case TypeCode.Boolean:
                    case TypeCode.Int16:
                    case TypeCode.Int32:
                    case TypeCode.Int64:
                        {
                            // For Boolean and integer targets, any string other than "true" or
                            // "false" (in any case) is parsed as a double first. Example: "1"
                            // gives 1.0, which converts to true, and "2.0" for Int32 gives 2.
                            if (0 != String.Compare(str, falseString, true) && 0 != String.Compare(str, trueString, true))
                            {
                                try
                                {
                                    // Parsing uses Culture.Instance.CurrentCulture, the same
                                    // culture as the conversion below.
                                    value = Double.Parse(str, Culture.Instance.CurrentCulture);
                                }
                                catch (FormatException e)
                                {
                                    // The message says Boolean even for integer targets.
                                    throw new FormatException("String was not recognized as a valid Boolean.", e);
                                }
                            }
                        }
                        break;
                }
            }

            // Other string targets such as Double or DateTime go straight to Convert with the
            // application culture.
            return Convert.ChangeType(value, typeCode, Culture.Instance.CurrentCulture);
        }

        /// <summary>
        /// Converts the value to the specified type.
        /// </summary>
        /// <returns>An object equal to the specified type.</returns>
        public static Object ChangeType(Object value, Type conversionType)
        {
            if (conversionType == null)
            {
                throw new ArgumentNullException("conversionType");
            }

            TypeCode typeCode = Type.GetTypeCode(conversionType);

            if (typeCode == TypeCode.Object)
            {
                if (value == null)
                {
                    return null;
                }

                Type type = value.GetType();

                // Exact type or subclass matches are returned as is. Interfaces are not matched by
                // IsSubclassOf.
                if (type == conversionType || type.IsSubclassOf(conversionType))
                {
                    return value;
                }

                // Find conversion method via reflection
                MethodInfo conversionMethod = conversionType.GetMethod("op_Implicit", new Type[] { type });

                if (conversionMethod == null)
                {
                    throw new InvalidCastException(String.Format("Cannot convert type '{0}' to '{1}'.", type.FullName, conversionType.FullName));
                }

                // Invoke conversion method
                return conversionMethod.Invoke(null, new Object[] { value });
            }

            return ChangeType(value, typeCode);
        }
    }
}
