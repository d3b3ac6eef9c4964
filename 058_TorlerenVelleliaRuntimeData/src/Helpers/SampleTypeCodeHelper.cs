/*
 * Maps between the two type-code enums by member name, so a value converts only when both enums
 * have a member spelled the same way.
 */
using System;

namespace Torleren.Vellelia.Runtime.Data.Helpers
{
	/// <summary>
	/// Converts between sample type codes and .NET type codes.
	/// </summary>
	public static class SampleTypeCodeHelper
	{
		public static SampleTypeCode ConvertFromTypeCode(TypeCode typeCode)
		{
			SampleTypeCode sampleTypeCode;
			// Names with no match give None; for example, TypeCode.Object.
			return Enum.TryParse(typeCode.ToString(), out sampleTypeCode) ? sampleTypeCode : SampleTypeCode.None;
		}

		public static TypeCode ConvertToTypeCode(SampleTypeCode sampleTypeCode)
		{
			TypeCode typeCode;
			return Enum.TryParse(sampleTypeCode.ToString(), out typeCode) ? typeCode : TypeCode.Empty;
		}
	}
}
