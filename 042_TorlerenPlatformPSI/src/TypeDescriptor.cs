using System;
using System.ComponentModel;
using System.IO;
using System.Text;
using Torleren.Platform.Transport;

namespace Torleren.Platform.PSI
{
	/// <summary>
	/// Types supported by PSI, including arrays.
	/// </summary>
	[Serializable()]
	public sealed class TypeDescriptor : IEquatable<TypeDescriptor>, ISelfSerializable
	{
		#region Constants
		/// <summary>
		/// The minimum length of .NET arrays supported by PSI   
		/// </summary>
		private static readonly int minArrayLength = 1;
		/// <summary>
		/// The maximum length of .net arrays supported by PSI
		/// </summary>
		private static readonly int maxArrayLength = 32768;
		/// <summary>
		/// Bracket type definition for .net array characters
		/// </summary>
		private static readonly string arrayBegin = "[";
		/// <summary>
		/// Bracket type definition for .net array characters
		/// </summary>
		private static readonly string arrayEnd = "]";
		#endregion

		#region Variables
		private TypeCode _valueType;
		/// <summary>
		/// Zero for scalars, whether constructed, parsed or deserialized.
		/// </summary>
		private int _arraySize;
		private bool _isArray;
		private TypeInformation _typeInformation;
		#endregion

		#region Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="TypeDescriptor"/> class.
		/// </summary>
		public TypeDescriptor()
		{
		}

		/// <summary>
		/// Creates a new <see cref="TypeDescriptor"/> instance using the type and size
		/// </summary>
		/// <param name="type">Type</param>
		/// <param name="arraySize">Array size</param>
		public TypeDescriptor(TypeCode type, int arraySize)
		{
			if (!TypeManager.IsSupportedType(type))
			{
				throw new ArgumentException("Invalid type");
			}
			if (arraySize <= 0)
			{
				throw new ArgumentException("Invalid array size");
			}
			_valueType = type;
			// The table is indexed by the numeric TypeCode value.
			_typeInformation = TypeManager.SupportedTypeInformation[(int)_valueType];
			_arraySize = arraySize > 1 ? arraySize : 0;
			// A size of 1 is kept as a scalar; only sizes above 1 mark an array.
			if (arraySize > 1)
			{
				_isArray = true;
			}
		}

		/// <summary>
		/// Creates a new <see cref="TypeDescriptor"/> instance using the supplied type
		/// </summary>
		/// <param name="type"></param>
		private TypeDescriptor(TypeCode type)
		{
			_valueType = type;
			_typeInformation = TypeManager.SupportedTypeInformation[(int)_valueType];
		}
		#endregion

		#region Properties
		/// <summary>
		/// Type code
		/// </summary>
		public TypeCode ValueType
		{
			get
			{
				return _valueType;
			}
		}

		/// <summary>
		/// Checks if the dataitem (or member variable) represents an array
		/// </summary>
		public bool IsArray
		{
			get
			{
				return _isArray;
			}
		}

		/// <summary>
		/// Value if the type can be scaled
		/// </summary>
		public bool IsScalable
		{
			get
			{
				return _typeInformation.Scalable;
			}
		}

		/// <summary>
		/// Array size
		/// </summary>
		public int ArraySize
		{
			get
			{
				return _arraySize;
			}
		}

		/// <summary>
		/// Minimum value if the type is a numeric
		/// </summary>
		public double MinValue
		{
			get
			{
				return _typeInformation.MinValueDouble;
			}
		}

		/// <summary>
		/// Maximum value if the type is a numeric
		/// </summary>
		public double MaxValue
		{
			get
			{
				return _typeInformation.MaxValueDouble;
			}
		}

		/// <summary>
		/// Type Information
		/// </summary>
		public TypeInformation TypeInformation
		{
			get
			{
				return _typeInformation;
			}
		}

		/// <summary>
		/// The width in bits of one value (of one element, for arrays): a DateTime counts its 64
		/// binary bits, a string, whose width is unbounded, 0.
		/// </summary>
		public int BitWidth
		{
			get
			{
				return _valueType == TypeCode.DateTime ? 64 : _typeInformation.Width * 8;
			}
		}
		#endregion

		#region Methods
		/// <summary>
		/// Parses a string containing a type descriptor
		/// </summary>
		/// <param name="descriptor">Type Descriptor string</param>
		/// <param name="result">Reference to result, if true</param>
		/// <returns>If operation is successful</returns>
		public static bool TryParse(string descriptor, out TypeDescriptor result)
		{
			try
			{
				return parseHelper(descriptor, out result);
			}
			catch (Exception)
			{
				result = null;
				return false;
			}
		}

		/// <summary>
		/// Parses a string containing a type descriptor.
		/// </summary>
		/// <param name="descriptor">Descriptor to parse</param>
		/// <returns>A type descriptor</returns>
		public static TypeDescriptor Parse(string descriptor)
		{
			// The returned flag is ignored here; bad input surfaces as an exception from
			// parseHelper.
			TypeDescriptor result = null;
			parseHelper(descriptor, out result);
			return result;
		}

		/// <summary>
		/// Check if contents are identical
		/// </summary>
		/// <param name="other">Other instance</param>
		/// <returns>True if equivalent</returns>
		public bool Equals(TypeDescriptor other)
		{
			if (object.ReferenceEquals(other, null))
			{
				return false;
			}
			// The array flag is compared as well as the size, so a scalar and a one-element array
			// can differ.
			return _valueType == other._valueType && _isArray == other._isArray && _arraySize == other._arraySize;
		}

		/// <summary>
		/// Check if contents are identical
		/// </summary>
		/// <param name="other">Other instance</param>
		/// <returns>True if equivalent</returns>
		public override bool Equals(object other)
		{
			TypeDescriptor td = other as TypeDescriptor;
			// Any object that is not a TypeDescriptor compares unequal.
			return td != null && Equals(td);
		}

		/// <summary>
		/// Calculate a hashcode
		/// </summary>
		/// <returns>Hash code</returns>
		public override int GetHashCode()
		{
			// Uses the same three fields as Equals, so equal descriptors hash equally.
			return _valueType.GetHashCode() ^ _isArray.GetHashCode() ^ _arraySize.GetHashCode();
		}

		/// <summary>
		/// Converts the property into a string representation
		/// </summary>
		/// <returns>String representing the contents of TypeDescriptor</returns>
		public override string ToString()
		{
			// Scalars print only the type name, so the output of ToString parses back to an equal
			// descriptor.
			if (!_isArray)
			{
				return ValueType.ToString();
			}
			StringBuilder builder = new StringBuilder();
			builder.Append(_valueType.ToString());
			builder.Append(arrayBegin);
			builder.Append(_arraySize.ToString());
			builder.Append(arrayEnd);
			return builder.ToString();
		}

		/// <summary>
		/// Equality operator
		/// </summary>
		/// <param name="target1"></param>
		/// <param name="target2"></param>
		/// <returns></returns>
		public static bool operator ==(TypeDescriptor target1, TypeDescriptor target2)
		{
			if (!object.ReferenceEquals(target1, null))
			{
				return target1.Equals(target2);
			}
			// Two nulls are equal; a null left side is never equal to an instance.
			return object.ReferenceEquals(target2, null);
		}

		/// <summary>
		/// Inequality operator
		/// </summary>
		/// <param name="target1"></param>
		/// <param name="target2"></param>
		/// <returns></returns>
		public static bool operator !=(TypeDescriptor target1, TypeDescriptor target2)
		{
			return !(target1 == target2);
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Parses a string containing a type descriptor
		/// </summary>
		/// <param name="descriptor"></param>
		/// <param name="result">The parsed descriptor if the parse method was successful, otherwise null</param>
		/// <returns></returns>
		/// <exception cref="InvalidOperationException">Thrown if the type cannot be converted</exception>
		private static bool parseHelper(string descriptor, out TypeDescriptor result)
		{
			// First assign default values if exception is thrown
			result = null;

			// Check is a descriptor was actually supplied
			if (descriptor.Length <= 0)
			{
				throw new ArgumentException("Descriptor cannot be zero length");
			}

			// Split the descriptor into tokens
			TypeDescriptor td = new TypeDescriptor();
			// Splitting on '[' turns "Int32[10]" into "Int32" and "10]"; "Int32" stays a single
			// token.
			string[] tokens = descriptor.Split(arrayBegin.ToCharArray());
			if (tokens.Length > 0)
			{
				// Get the value type
				td._valueType = (TypeCode)Enum.Parse(typeof(TypeCode), tokens[0], true);

				// Check if the type is supported
				if (!TypeManager.IsSupportedType(td._valueType))
				{
					throw new InvalidOperationException(".NET type not supported by PSI : " + tokens[0]);
				}
				if (tokens.Length == 2)
				{
					// Found an array
					td._isArray = true;
					if (tokens[1].EndsWith(arrayEnd))
					{
						// Drops the trailing ']' before parsing, so "10]" becomes 10. Non-numeric
						// text throws from Int32.Parse.
						td._arraySize = Int32.Parse(tokens[1].Substring(0, tokens[1].Length - 1));
						// The accepted range is 1 to 32768 inclusive, the same bounds Deserialize
						// applies.
						if (td._arraySize < minArrayLength || td._arraySize > maxArrayLength)
						{
							throw new IndexOutOfRangeException("PSI array : " + tokens[1] + " (must be " + minArrayLength + " < x < " + maxArrayLength + ")");
						}
					}
					else
					{
						throw new InvalidOperationException("Not a valid index for an array : " + tokens[1]);
					}
				}
			}
			else
			{
				throw new InvalidOperationException("Invalid type descriptor");
			}
			// Looked up only after the type code has been checked as supported.
			td._typeInformation = TypeManager.SupportedTypeInformation[(int)td._valueType];

			// Return the result
			result = td;
			return true;
		}
		#endregion

		#region ISelfSerializable Members
		/// <summary>
		/// Serializes this object.
		/// </summary>
		/// <param name="bw">The binary writer.</param>
		/// <param name="version">The message version to use.</param>
		/// <returns>The number of bytes written.</returns>
		public int Serialize(BinaryWriter bw, MessageVersion version)
		{
			int length = 0;
			// Field order is flag, type code, then size only for arrays. Deserialize reads in the
			// same order, so the two must change together.
			bw.Write(IsArray);
			// BinaryWriter writes a bool as one byte and an int as four bytes.
			length += 1;
			bw.Write((int)_valueType);
			length += 4;
			if (IsArray)
			{
				bw.Write(_arraySize);
				length += 4;
			}
			return length;
		}

		/// <summary>
		/// Deserializes this object.
		/// </summary>
		/// <param name="br">The binary reader.</param>
		/// <param name="version">The message version to use.</param>
		/// <returns>The number of bytes read.</returns>
		public int Deserialize(BinaryReader br, MessageVersion version)
		{
			int length = 0;
			_isArray = br.ReadBoolean();
			length += 1;
			_valueType = (TypeCode)br.ReadInt32();
			length += 4;
			if (!TypeManager.IsSupportedType(_valueType))
			{
				throw new InvalidDataException(_valueType.ToString() + " datatype is not supported");
			}
			TypeInformation tInfo = TypeManager.SupportedTypeInformation[(int)_valueType];
			// A missing table entry is rejected too, so IsScalable, MinValue and MaxValue never
			// read through a null entry later.
			if (tInfo == null)
			{
				throw new InvalidDataException(_valueType.ToString() + " datatype is not supported");
			}
			if (_isArray)
			{
				_arraySize = br.ReadInt32();
				length += 4;
				if (_arraySize < minArrayLength || _arraySize > maxArrayLength)
				{
					throw new InvalidDataException("PSI array size " + _arraySize + " out of range (" + minArrayLength + " - " + maxArrayLength + ")");
				}
			}
			else
			{
				// Scalars read back with size 0, so a reused instance does not keep the size of an
				// earlier array.
				_arraySize = 0;
			}
			// Type information is stored only after the type and size checks have passed.
			_typeInformation = tInfo;
			return length;
		}

		/// <summary>
		/// Returns the size of this object when written to a stream.
		/// </summary>
		/// <param name="version">The message version to use.</param>
		public int Size(MessageVersion version)
		{
			// One byte for the array flag plus four for the type code; arrays add four for the
			// size. Int32[10] gives 9 bytes, a scalar 5. This must match what Serialize writes.
			return 5 + (IsArray ? 4 : 0);
		}
		#endregion
	}
}
