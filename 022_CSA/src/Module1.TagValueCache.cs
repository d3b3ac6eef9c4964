/*
 * Runs the value cache, a table of TagValue entries addressed by integer handles that the kernel
 * creates, fills, reads and frees through the CSAValue entry points. CSATagValueCache_Allocate
 * makes the one cache; its table sits behind a GCHandle at offset 4 of an 8-byte native block.
 * Readers look up an entry and then share the CSAUtils helpers, which turn quality into an error
 * code, check the index and convert. Writers go through the ValueSetAs overloads, which replace
 * the entry with a new TagValue rather than changing it in place. Unknown handles give 274, mostly
 * with a warning in the log.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CSA;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.Logging;
using Torleren.Platform.PSI;

unsafe internal partial class Module1
{
	/// <summary>
	/// Repeated calls return the same pointer. If the constructor throws, the block is deleted and
	/// theValueCache stays null.
	/// </summary>
	internal static CSATagValueCache* CSATagValueCache_Allocate( )
	{
		if( theValueCache == null )
		{
			CSATagValueCache* memory = (CSATagValueCache*)@new( 8u );
			bool constructed = false;
			CSATagValueCache* instance;
			try
			{
				if( memory != null )
				{
					instance = CSATagValueCache_ctor( memory );
				}
				else
				{
					instance = null;
				}
				constructed = true;
			}
			finally
			{
				if( !constructed )
				{
					delete( (void*)memory );
				}
			}
			theValueCache = instance;
		}
		return theValueCache;
	}

	internal static int CSATagValueCache_ValueCreate( CSATagValueCache* inst, Int16* error )
	{
		// A negative result from the table counts as failure: it is logged as critical, error 256
		// is written and -1 is returned.
		int valIndex = CSATagValueCache_valTable( (TagValueTableRoot*)( (int)inst + 4 ) ).Allocate( );

		if( valIndex < 0 )
		{
			Logger.Write( "CSATagValueCache::ValueCreate() - Software Error unable to allocate entry in Value Table", 0, TraceEventType.Critical, "CSAToPSI" );
			if( error != null )
			{
				*error = 256;
			}
			return -1;
		}
		if( error != null )
		{
			*error = 0;
		}
		return valIndex;
	}

	/// <summary>
	/// Gives 274, with a warning, for a handle the table does not hold.
	/// </summary>
	internal static short CSATagValueCache_ValueFree( CSATagValueCache* inst, int hVal )
	{
		TagValueTableRoot* tableRoot = (TagValueTableRoot*)( (int)inst + 4 );
		if( CSATagValueCache_valTable( tableRoot ).ContainsHandle( hVal ) == true )
		{
			CSATagValueCache_valTable( tableRoot ).Free( hVal );

			return 0;
		}
		Logger.Write( "CSATagValueCache::ValueFree() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
		return 274;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool CSATagValueCache_ValueGetValue( CSATagValueCache* pTagValueCache, int hVal, out TagValue value )
	{
		return CSATagValueCache_valTable( (TagValueTableRoot*)( (int)pTagValueCache + 4 ) ).TryGetValue( hVal, out value );
	}

	/// <summary>
	/// Writes through the table indexer with no handle check. Callers check first:
	/// CSAToPSI_TagGetCachedProperty through CSATagValueCache_ValueContainsHandle, the ValueSetAs
	/// overloads through TryGetValue, and CSATagValueCache_ValueDuplicate on a handle it has just
	/// made.
	/// </summary>
	internal static void CSATagValueCache_ValueSetValue( CSATagValueCache* pTagValueCache, int hVal, TagValue value )
	{
		CSATagValueCache_valTable( (TagValueTableRoot*)( (int)pTagValueCache + 4 ) )[ hVal ] = value;
	}

	[return: MarshalAs( UnmanagedType.U1 )]
	internal static bool CSATagValueCache_ValueContainsHandle( CSATagValueCache* pTagValueCache, int val )
	{
		return CSATagValueCache_valTable( (TagValueTableRoot*)( (int)pTagValueCache + 4 ) ).ContainsHandle( val );
	}

	/// <summary>
	/// An unknown handle logs a warning and returns 274 with the buffer untouched, unlike
	/// CSATagValueCache_ValueGetAsByteString, which clears it.
	/// </summary>
	internal static short CSATagValueCache_ValueGetAsString( CSATagValueCache* s, Int32 hVal, int index, 
		SByte* pBuffer, int nBufSize, byte bRegionalFormat )
	{
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueGetAsString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}
		return CSAUtils_TagValueGetAsString( tagValue, index, pBuffer, nBufSize, bRegionalFormat );
	}

	/// <summary>
	/// A null buffer or unknown handle gives 274 with a warning. Otherwise the text goes to the
	/// string ValueSetAs overload, which converts it to the entry's current type.
	/// </summary>
	internal static short CSATagValueCache_ValueSetAsString( CSATagValueCache* s, int hVal, int index, SByte* pBuffer )
	{
		if( pBuffer != null && CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).ContainsHandle( hVal ) )
		{
			string managedString = CSAUtils_UnManagedSByteToString( pBuffer );
			return CSATagValueCache_ValueSetAs( s, hVal, index, managedString );
		}
		Logger.Write( "CSATagValueCache::ValueSetAsString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
		return 274;
	}

	/// <summary>
	/// An unknown handle logs a warning, sets error 274 and returns 0. Otherwise
	/// CSAUtils_TagValueGetAsInt sets the error.
	/// </summary>
	internal static int CSATagValueCache_ValueGetAsInt( CSATagValueCache* s, int hVal, int index, Int16* error )
	{
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueGetAsInt() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			if( error != null )
			{
				*error = 274;
			}
			return 0;
		}
		return CSAUtils_TagValueGetAsInt( tagValue, index, error );
	}

	/// <summary>
	/// This and the typed setters below are thin wrappers that pick the matching ValueSetAs
	/// overload.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAsInt( CSATagValueCache* s, int hVal, int index, Int32 val )
	{
		return CSATagValueCache_ValueSetAs( s, hVal, index, val );
	}

	/// <summary>
	/// Same handling as CSATagValueCache_ValueGetAsInt, converting through
	/// CSAUtils_TagValueGetAsULong.
	/// </summary>
	internal static UInt32 CSATagValueCache_ValueGetAsULong( CSATagValueCache* s, int hVal, int index, Int16* error )
	{
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueGetAsULong() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			if( error != null )
			{
				*error = 274;
			}
			return 0;
		}

		return CSAUtils_TagValueGetAsULong( tagValue, index, error );
	}

	internal static short CSATagValueCache_ValueSetAsULong( CSATagValueCache* s, int hVal, int index, UInt32 val )
	{
		return CSATagValueCache_ValueSetAs( s, hVal, index, val );
	}

	/// <summary>
	/// Same handling again, converting through CSAUtils_TagValueGetAsDouble.
	/// </summary>
	internal static Double CSATagValueCache_ValueGetAsDouble( CSATagValueCache* s, int hVal, int index, Int16* error )
	{
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueGetAsDouble() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			if( error != null )
			{
				*error = 274;
			}
			return 0;
		}

		return CSAUtils_TagValueGetAsDouble( tagValue, index, error );
	}

	internal static short CSATagValueCache_ValueSetAsDouble( CSATagValueCache* s, int hVal, int index, Double val )
	{
		return CSATagValueCache_ValueSetAs( s, hVal, index, val );
	}

	internal static Int16 CSATagValueCache_ValueSetAsBool( CSATagValueCache* s, int hVal, int index, [MarshalAs( UnmanagedType.U1 )] Boolean val )
	{
		return CSATagValueCache_ValueSetAs( s, hVal, index, val );
	}

	internal static Int16 CSATagValueCache_ValueSetAsULongLong( CSATagValueCache* s, int hVal, int index, UInt64 val )
	{
		return CSATagValueCache_ValueSetAs( s, hVal, index, val );
	}

	/// <summary>
	/// Copies the value, the quality and all three timestamps into a new handle and returns it. An
	/// unknown or negative handle gives 274 and -1; when no new entry can be made the result is 256
	/// and -1. The copy is a separate TagValue, so a later write to either handle replaces only
	/// that handle's entry.
	/// </summary>
	internal static int CSATagValueCache_ValueDuplicate( CSATagValueCache* s, int hVal, Int16* error )
	{
		TagValue tagValue = new TagValue();
		bool found = CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue );

		if( hVal >= 0 && found )
		{
			int newHandle = CSATagValueCache_ValueCreate( s, error );
			if( newHandle < 0 )
			{
				if( error != null )
				{
					*error = 256;
				}
				return -1;
			}
			TagValue copy = new TagValue( tagValue.Value, tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
			CSATagValueCache_ValueSetValue( s, newHandle, copy );
			if( error != null )
			{
				*error = 0;
			}
			return newHandle;
		}
		if( error != null )
		{
			*error = 274;
		}
		return -1;
	}

	/// <summary>
	/// The index is not used. The quality bits are written through an Int64 view of pVal, which has
	/// to point to storage.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueGetQuality( CSATagValueCache* s, int hVal, int index, UInt64* pVal )
	{
		Quality quality;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::QualityGetAsByteString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}
		quality = tagValue.Quality;

		*(Int64*)pVal = (Int64)quality.QualityValue;
		return 0;
	}

	/// <summary>
	/// The three timestamp readers share one pattern: the index is unused, the chosen Timestamp is
	/// converted to Int64 and written to pVal, and an unknown handle gives 274.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueGetTimestamp( CSATagValueCache* s, int hVal, int index, UInt64* pVal )
	{
		Timestamp time;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::QualityGetAsByteString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		time = tagValue.Timestamp;
		*(Int64*)pVal = (Int64)time;
		return 0;
	}

	internal static Int16 CSATagValueCache_ValueGetQualityTimestamp( CSATagValueCache* s, int hVal, int index, UInt64* pVal )
	{
		Timestamp time;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 0x4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::QualityGetAsByteString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		time = tagValue.QualityTimestamp;
		*(Int64*)pVal = (Int64)time;
		return 0;
	}

	internal static Int16 CSATagValueCache_ValueGetValueTimestamp( CSATagValueCache* s, int hVal, int index, UInt64* pVal )
	{
		Timestamp time;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::QualityGetAsByteString() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		time = tagValue.ValueTimestamp;
		*(Int64*)pVal = (Int64)time;
		return 0;
	}

	/// <summary>
	/// A null pointer gives null, since Marshal.PtrToStringAnsi returns null for a zero pointer.
	/// Otherwise bytes are read up to the first zero.
	/// </summary>
	internal static string CSAUtils_UnManagedSByteToString( SByte* unMan )
	{
		return Marshal.PtrToStringAnsi( new IntPtr( unMan ) );
	}

	/// <summary>
	/// Returns the value for the readers and sets error from its quality. A missing value with good
	/// or uncertain quality is logged and reported as 256. A missing value with bad quality reports
	/// that quality's code. A present value reports its quality code but is still returned, so
	/// readers convert it anyway. Example: the value 42 with BadCommBad quality gives 42 from
	/// CSAUtils_TagValueGetAsInt with error 434.
	/// </summary>
	internal static IPSIValue CSAUtils_TagValueAsPSIValue( TagValue tagValue, short* error )
	{
		Int16 qual = CSAUtils_QualityAsError( tagValue.Quality );
		IPSIValue value = tagValue.Value;
		if( value == null )
		{
			if( 0 == qual )
			{
				Logger.Write( "CSAUtils::TagValueAsPSIValue() - Illegal operation no internal value but quality good", 0, TraceEventType.Warning, "CSAToPSI" );
				if( error != null )
				{
					*error = 256;
				}
			}
			else
			{
				if( error != null )
				{
					*error = qual;
				}
			}
			return null;
		}
		if( error != null )
		{
			*error = qual;
		}
		return value;
	}

	/// <summary>
	/// Only some TypeCodes have a kernel type. Boolean, Char, SByte, Byte, Int16, UInt16 and Int32
	/// are INT; UInt32 is LONG; Single and Double are NUMERIC; String is STRING. Others, such as
	/// Int64, UInt64 or DateTime, stay INVALID. A missing value is INVALID too and is logged at
	/// verbose level.
	/// </summary>
	internal static CSAValueType CSAUtils_TagValueGetType( TagValue tagValue )
	{
		if( tagValue.Value != null )
		{
			CSAValueType valueType = CSAValueType.CSAVALUETYPE_INVALID;
			switch( tagValue.Value.TypeInformation )
			{
			case TypeCode.Boolean:
			case TypeCode.Char:
			case TypeCode.SByte:
			case TypeCode.Byte:
			case TypeCode.Int16:
			case TypeCode.UInt16:
			case TypeCode.Int32:
				valueType = CSAValueType.CSAVALUETYPE_INT;
				break;

			case TypeCode.UInt32:
				valueType = CSAValueType.CSAVALUETYPE_LONG;
				break;

			case TypeCode.Single:
			case TypeCode.Double:
				valueType = CSAValueType.CSAVALUETYPE_NUMERIC;
				break;

			case TypeCode.String:
				valueType = CSAValueType.CSAVALUETYPE_STRING;
				break;
			}
			return valueType;
		}
		Logger.Write( "CSAUtils::TagValueGetType() - Invalid Argument or invalid type", 0, TraceEventType.Verbose, "CSAToPSI" );
		return CSAValueType.CSAVALUETYPE_INVALID;
	}

	/// <summary>
	/// The quality code is written first, and an index error then overwrites it, leaving the result
	/// 0. With no value and no index error the result is 0 and the error is the one from
	/// CSAUtils_TagValueAsPSIValue. Example: an array of 4 read at index 4 gives 0 and error 259.
	/// </summary>
	internal static Int32 CSAUtils_TagValueGetAsInt( TagValue tagValue, Int32 index,  Int16* error )
	{
		IPSIValue value = CSAUtils_TagValueAsPSIValue( tagValue, error );
		Int16 sRet;
		Int32 nVal = 0;

		sRet = CSAUtils_CheckIndexCreateIfNeccesary( value, index );
		if( 0 == sRet )
		{
			if( value != null )
			{
				nVal = value.GetAsInt32( index );
			}
		}
		else if( error != null )
		{
			*error = sRet;
		}

		return nVal;
	}

	/// <summary>
	/// Same order of errors as CSAUtils_TagValueGetAsInt, converting with GetAsUInt32.
	/// </summary>
	internal static UInt32 CSAUtils_TagValueGetAsULong( TagValue tagValue, Int32 index,  Int16* error )
	{
		IPSIValue value = CSAUtils_TagValueAsPSIValue( tagValue, error );
		Int16 sRet;
		UInt32 nVal = 0;

		sRet = CSAUtils_CheckIndexCreateIfNeccesary( value, index );
		if( 0 == sRet )
		{
			if( value != null )
			{
				nVal = value.GetAsUInt32( index );
			}
		}
		else if( error != null )
		{
			*error = sRet;
		}

		return nVal;
	}

	/// <summary>
	/// Same order of errors again, converting with GetAsDouble.
	/// </summary>
	internal static Double CSAUtils_TagValueGetAsDouble( TagValue tagValue, Int32 index, Int16* error )
	{
		IPSIValue value = CSAUtils_TagValueAsPSIValue( tagValue, error );
		Int16 sRet;
		Double ret = 0;

		sRet = CSAUtils_CheckIndexCreateIfNeccesary( value, index );
		if( 0 == sRet )
		{
			if( value != null )
			{
				ret = value.GetAsDouble( index );
			}
		}
		else if( error != null )
		{
			*error = sRet;
		}

		return ret;
	}

	/// <summary>
	/// The valTable slot helpers. _Allocate writes a handle with no target at offset 4 of the
	/// cache, _Set stores the table, the reader casts it back, and _Free releases the handle and
	/// zeroes the slot.
	/// </summary>
	[DebuggerStepThrough]
	internal static TagValueTableRoot* CSATagValueCache_valTable_Allocate( TagValueTableRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSATagValueCache_valTable_Free( TagValueTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static TagValueTableRoot* CSATagValueCache_valTable_Set( TagValueTableRoot* inst, TableInt<TagValue> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static TableInt<TagValue> CSATagValueCache_valTable( TagValueTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (TableInt<TagValue>)gh.Target;
	}

	/// <summary>
	/// Writes one element of a handle's value by building a new TagValue each time. An empty entry
	/// with index 0 becomes a new string value of good quality with timestamp 0, and that fixes the
	/// type for later writes; an empty entry with a higher index gives 256. For a scalar at index
	/// 0, the text is converted to the current type, and quality and all timestamps are kept. For
	/// an array, a new array is built with element index replaced. A scalar with any other index
	/// gives 274 and a warning. Example: after CSAValueSetAsInt(h, 0, 5) creates an Int32,
	/// CSAValueSetAsString(h, 0, 7) stores the Int32 7.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, string val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		current = tagValue.Value;
		// Exceptions thrown while building the value are mapped below: IndexOutOfRangeException to
		// 259, OverflowException to 257 and any other to 256, each logged as critical. The table
		// is written only after the new value is built, so after an exception the entry keeps its
		// old value. The specific catches must stay ahead of the general one.
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<string>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[ ] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}

	/// <summary>
	/// Int32 overload with the same cases as the string overload. An empty entry becomes an Int32
	/// value; an existing value is converted to its own type, and an overflow raised by that
	/// conversion is returned as 257.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, Int32 val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		current = tagValue.Value;
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<Int32>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[ ] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}

	/// <summary>
	/// UInt32 overload with the same cases; an empty entry becomes a UInt32 value.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, UInt32 val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		current = tagValue.Value;
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<UInt32>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}

	/// <summary>
	/// Double overload with the same cases; an empty entry becomes a Double value.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, Double val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		current = tagValue.Value;
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<Double>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}

	/// <summary>
	/// Boolean overload with the same cases; an empty entry becomes a Boolean value.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, Boolean val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}

		current = tagValue.Value;
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<Boolean>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[ ] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}

	/// <summary>
	/// UInt64 overload with the same cases. An empty entry becomes a UInt64 value, which
	/// CSAUtils_TagValueGetType reports as invalid.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueSetAs(CSATagValueCache* s, int hVal, int index, UInt64 val)
	{
		IPSIValue current;
		Int16 code;
		Int32[] indices = null;
		TagValue tagValue = new TagValue();

		if( !CSATagValueCache_valTable( (TagValueTableRoot*)( (int)s + 4 ) ).TryGetValue( hVal, out tagValue ) )
		{
			Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
			return 274;
		}
		current = tagValue.Value;
		try
		{
			if( (current == null) && (index == 0) )
			{
				TagValue newValue = new TagValue( new PSIValue<UInt64>(val), Quality.GoodGeneral, new Timestamp( 0 ) );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( (current == null) && (index > 0) )
			{
				code = 256;
			}
			else if( !current.IsArray && (index == 0) )
			{
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValue( current.TypeInformation, val ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else if( current.IsArray )
			{
				indices = new Int32[] { index };
				TagValue newValue = new TagValue( IPSIValue.CreatePSIValueArray( current, indices, IPSIValue.CreatePSIValue( current.TypeInformation, val ) ), tagValue.Quality, tagValue.Timestamp, tagValue.QualityTimestamp, tagValue.ValueTimestamp );
				CSATagValueCache_ValueSetValue( s, hVal, newValue );
				code = 0;
			}
			else
			{
				Logger.Write( "CSATagValueCache::ValueSetAs<T>() - Invalid Argument", 0, TraceEventType.Warning, "CSAToPSI" );
				code = 274;
			}
		}
		catch( IndexOutOfRangeException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 259;
		}
		catch( OverflowException exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 257;
		}
		catch( Exception exception )
		{
			Logger.Write( exception, 0, TraceEventType.Critical, "CSAToPSI" );
			return 256;
		}
		return code;
	}
}
