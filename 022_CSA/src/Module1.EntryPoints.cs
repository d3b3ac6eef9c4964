/*
 * Exposes the functions the kernel calls, each a guard in front of a CSAToPSI_ or
 * CSATagValueCache_ method. Tag, subscription and cluster calls need the block from
 * CSAToPSI_Allocate. CSAValue calls need the cache from CSATagValueCache_Allocate, so either group
 * can be unavailable while the other works. When its instance is missing, most calls do no work
 * and report 0x100, which is 256, as the return code or through the error pointer when one is
 * given. They return -1 in place of a handle, 0 in place of a number, or an empty string when the
 * buffer has room for one byte.
 */
using System;
using CSA;

unsafe internal partial class Module1
{
	/// <summary>
	/// 1 when running in the default application domain, otherwise 0, returned as a byte the native
	/// side can read.
	/// </summary>
	internal static byte CSAIsDefaultAppDomain()
	{
		return (byte)( System.AppDomain.CurrentDomain.IsDefaultAppDomain() ? 1 : 0 );
	}

	/// <summary>
	/// Clears the running flag at offset 56 just as CSAToPSI_NormalExit does; like it, this needs
	/// theInstance to be set.
	/// </summary>
	internal static void CSASignalNormalExit( )
	{
		*(SByte*)( (int)theInstance + 56 ) = 0;
	}

	/// <summary>
	/// Returns a handle for CSAUnresolve; the tag is resolved and counted for licensing.
	/// </summary>
	internal static int CSAResolve( sbyte* sCluster, sbyte* sTag, short* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return -1;
		}
		return CSAToPSI_Resolve( ClientAPIInst, sCluster, sTag, error );
	}

	internal static short CSAUnresolve( int hTag )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_Unresolve( ClientAPIInst, hTag );
	}

	/// <summary>
	/// Byte flags are passed on unchanged; CSAToPSI_Subscribe treats any non-zero byte as true.
	/// </summary>
	internal static int CSASubscribe( sbyte* sClusterName, sbyte* sTagName, sbyte* sElementName, 
		UInt32 pollTime, Double dDeadband, ScaleMode mode, Int16* error, byte mustCount, 
		byte writeLocal, byte bRoundToFormat, byte bLightweight )
	{
		if( ClientAPIInst == null )
		{
			if ( error != null )
			{
				*error = 0x100;
			}
			return -1;
		}
		return CSAToPSI_Subscribe( ClientAPIInst, sClusterName, sTagName, sElementName, 
		pollTime, dDeadband, mode, error, mustCount, 
		 writeLocal, bRoundToFormat, bLightweight );
	}

	/// <summary>
	/// The constant's text is read once here, and the handle must be released through
	/// CSAUnsubscribeConstant rather than CSAUnsubscribe.
	/// </summary>
	internal static int CSASubscribeConstant( sbyte* sValue, short* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return -1;
		}
		return CSAToPSI_SubscribeConstant( ClientAPIInst, sValue, error );
	}

	internal static short CSAUnsubscribe( int hSubs )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_Unsubscribe( ClientAPIInst, hSubs );
	}

	internal static short CSAUnsubscribeConstant( int hSubs )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_UnsubscribeConstant( ClientAPIInst, hSubs );
	}

	/// <summary>
	/// With no client this reports no change instead of an error code.
	/// </summary>
	internal static byte CSASubscriptionHasValueChanged( int hSubs )
	{
		if( ClientAPIInst == null )
		{
			return 0;
		}
		return CSAToPSI_SubscriptionHasValueChanged( ClientAPIInst, hSubs );
	}

	internal static short CSASubscriptionGetValueProperties( Int32 hSubs, CSAValueType* pValueType, 
		UInt64* pQuality, Int64* pTimestamp, Int64* pValueTimestamp, Int64* pQualityTimestamp )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetValueProperties( ClientAPIInst, hSubs, pValueType, 
		 pQuality,  pTimestamp,  pValueTimestamp,  pQualityTimestamp );
	}

	internal static short CSASubscriptionGetValueQuality(Int32 hSubs, CtQuality* pQuality)
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetValueQuality( ClientAPIInst, hSubs, pQuality );
	}

	/// <summary>
	/// Checks for the client even though the quality text only needs the bits in pQuality.
	/// </summary>
	internal static short CSASubscriptionGetValueQualityAsString( CtQuality* pQuality, sbyte* pszBuffer, Int32 nSize )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetValueQualityAsString( ClientAPIInst, pQuality, pszBuffer, nSize );
	}

	internal static short CSASubscriptionGetValueQualityAsError(Int32 hSubs)
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetValueQualityAsError( ClientAPIInst, hSubs );
	}

	/// <summary>
	/// The three timestamp calls write 0x100 through the error pointer and return 0 when there is
	/// no client.
	/// </summary>
	internal static Int64 CSASubscriptionGetTimestamp( Int32 hSubs, Int16* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetTimestamp( ClientAPIInst, hSubs, error );
	}

	internal static Int64 CSASubscriptionGetQualityTimestamp( Int32 hSubs, Int16* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetQualityTimestamp( ClientAPIInst, hSubs, error );
	}

	internal static Int64 CSASubscriptionGetValueTimestamp( Int32 hSubs, Int16* error )
	{
		if( ClientAPIInst == null )
		{
			if ( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetValueTimestamp( ClientAPIInst, hSubs, error );
	}

	internal static Int16 CSASubscriptionGetValueAsString( Int32 hSubs, Int32 index, sbyte* pBuffer, 
		Int32 nBufSize, byte bRegionalFormat )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetValueAsString( ClientAPIInst, hSubs, index, pBuffer, 
			nBufSize, bRegionalFormat );
	}

	internal static int CSASubscriptionGetValueAsInt( int hSubs, int index, short* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetValueAsInt( ClientAPIInst, hSubs, index, error );
	}

	internal static UInt32 CSASubscriptionGetValueAsULong( Int32 hSubs, Int32 index, Int16* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetValueAsULong( ClientAPIInst, hSubs, index, error );
	}

	internal static Double CSASubscriptionGetValueAsDouble( Int32 hSubs, Int32 index, Int16* error )
	{
		if( ClientAPIInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSAToPSI_SubscriptionGetValueAsDouble( ClientAPIInst, hSubs, index, error );
	}

	/// <summary>
	/// With no client the buffer is still cleared to an empty string, but only when it has room for
	/// the terminator.
	/// </summary>
	internal static short CSASubscriptionGetTag( Int32 hSubs, SByte* pBuffer, Int32 nBufSize, SubGetTagMode mode )
	{
		if( ClientAPIInst == null )
		{
			if( ( pBuffer != null ) && ( nBufSize > 0 ) )
			{
				pBuffer[ 0 ] = (SByte)'\0';
			}
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetTag( ClientAPIInst, hSubs, pBuffer, nBufSize, mode );
	}

	internal static short CSASubscriptionGetElement( Int32 hSubs, SByte* pBuffer, Int32 nBufSize )
	{
		if( ClientAPIInst == null )
		{
			if( ( pBuffer != null ) && ( nBufSize > 0 ) )
			{
				pBuffer[ 0 ] = (SByte)'\0';
			}
			return 0x100;
		}
		return CSAToPSI_SubscriptionGetElement( ClientAPIInst, hSubs, pBuffer, nBufSize );
	}

	/// <summary>
	/// The value handle must come from CSAValueCreate, and the call also needs the cache to exist.
	/// </summary>
	internal static short CSATagGetCachedProperty( sbyte* sClusterName, sbyte* sTagName, sbyte* sPropName, int hVal )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_TagGetCachedProperty( ClientAPIInst, sClusterName, sTagName, sPropName, hVal );
	}

	/// <summary>
	/// Value handles come from the cache, not the client, so they can be made before
	/// CSAToPSI_Allocate has run.
	/// </summary>
	internal static Int32 CSAValueCreate(Int16* error)
	{
		if( tagValueCacheInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return -1;
		}
		return CSATagValueCache_ValueCreate( tagValueCacheInst, error );
	}

	/// <summary>
	/// An unknown handle gives 274 from the cache, while a missing cache gives 0x100.
	/// </summary>
	internal static Int16 CSAValueFree( Int32 hVal )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueFree( tagValueCacheInst, hVal );
	}

	internal static Int16 CSAValueGetAsString( Int32 hVal, Int32 index, 
		SByte* pBuffer, Int32 nBufSize, byte bRegionalFormat )
	{
		if( tagValueCacheInst == null )
		{
			if( ( pBuffer != null ) && ( nBufSize > 0 ) )
			{
				pBuffer[ 0 ] = (SByte)'\0';
			}
			return 0x100;
		}
		return CSATagValueCache_ValueGetAsString( tagValueCacheInst, hVal, index, pBuffer, nBufSize, bRegionalFormat );
	}

	/// <summary>
	/// Text goes through CSATagValueCache_ValueSetAsString, which also rejects a null buffer. The
	/// numeric setters below call the typed ValueSetAs overloads directly.
	/// </summary>
	internal static Int16 CSAValueSetAsString(Int32 hVal, Int32 index, SByte* val)
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueSetAsString( tagValueCacheInst, hVal, index, val );
	}

	internal static Int32 CSAValueGetAsInt( Int32 hVal, Int32 index, Int16* error )
	{
		if( tagValueCacheInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSATagValueCache_ValueGetAsInt( tagValueCacheInst, hVal, index, error );
	}

	/// <summary>
	/// Goes straight to the Int32 ValueSetAs overload.
	/// </summary>
	internal static Int16 CSAValueSetAsInt( Int32 hVal, Int32 index, Int32 val )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueSetAs( tagValueCacheInst, hVal, index, val );
	}

	internal static UInt32 CSAValueGetAsULong( Int32 hVal, Int32 index, Int16* error )
	{
		if( tagValueCacheInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSATagValueCache_ValueGetAsULong( tagValueCacheInst, hVal, index, error );
	}

	internal static Int16 CSAValueSetAsULong( Int32 hVal, Int32 index, UInt32 val )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueSetAs( tagValueCacheInst, hVal, index, val );
	}

	internal static Double CSAValueGetAsDouble( Int32 hVal, Int32 index, Int16* error )
	{
		if( tagValueCacheInst == null )
		{
			if( error != null )
			{
				*error = 0x100;
			}
			return 0;
		}
		return CSATagValueCache_ValueGetAsDouble( tagValueCacheInst, hVal, index, error );
	}

	internal static Int16 CSAValueSetAsDouble( Int32 hVal, Int32 index, Double val )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueSetAs( tagValueCacheInst, hVal, index, val );
	}

	/// <summary>
	/// Writes a 64-bit value. CSAUtils_TagValueGetType reports UInt64 values as invalid.
	/// </summary>
	internal static Int16 CSAValueSetAsULongLong( Int32 hVal, Int32 index, UInt64 val )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueSetAs( tagValueCacheInst, hVal, index, val );
	}

	/// <summary>
	/// Unlike CSAValueGetAsString, this also returns the value type, and it clears the buffer when
	/// the handle is unknown.
	/// </summary>
	internal static Int16 CSAValueGetAsByteString( Int32 hVal, Int32 index, 
		CSAValueType* pValueType, SByte* pBuffer, Int32 nBufSize, byte bRegionalFormat )
	{
		if( tagValueCacheInst == null )
		{
			if( ( pBuffer != null ) && ( nBufSize > 0 ) )
			{
				pBuffer[ 0 ] = (SByte)'\0';
			}
			return 0x100;
		}
		return CSATagValueCache_ValueGetAsByteString( tagValueCacheInst, hVal, index, pValueType, pBuffer, nBufSize, bRegionalFormat );
	}

	/// <summary>
	/// The index is passed on, but the cache readers for quality and timestamps use the whole value
	/// and ignore it.
	/// </summary>
	internal static Int16 CSAValueGetQuality( Int32 hVal, Int32 index, UInt64* pVal )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueGetQuality( tagValueCacheInst, hVal, index, pVal );
	}

	internal static Int16 CSAValueGetTimestamp( Int32 hVal, Int32 index, UInt64* pVal )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueGetTimestamp( tagValueCacheInst, hVal, index, pVal );
	}

	internal static Int16 CSAValueGetQualityTimestamp( Int32 hVal, Int32 index, UInt64* pVal )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueGetQualityTimestamp( tagValueCacheInst, hVal, index, pVal );
	}

	internal static Int16 CSAValueGetValueTimestamp( Int32 hVal, Int32 index, UInt64* pVal )
	{
		if( tagValueCacheInst == null )
		{
			return 0x100;
		}
		return CSATagValueCache_ValueGetValueTimestamp( tagValueCacheInst, hVal, index, pVal );
	}

	/// <summary>
	/// Cluster names added here decide, through their count, whether later tag names keep their
	/// cluster part.
	/// </summary>
	internal static short CSAClusterAdd( sbyte* sClusterName )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_ClusterAdd( ClientAPIInst, sClusterName );
	}

	internal static short CSAClusterEnable( sbyte* sClusterName )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_ClusterEnable( ClientAPIInst, sClusterName );
	}

	internal static short CSAClusterDisable( sbyte* sClusterName )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_ClusterDisable( ClientAPIInst, sClusterName );
	}

	/// <summary>
	/// With no client a cluster reads as disabled (0), not as an error.
	/// </summary>
	internal static short CSAClusterStatus( sbyte* sClusterName )
	{
		if( ClientAPIInst == null )
		{
			return 0;
		}
		return CSAToPSI_ClusterStatus( ClientAPIInst, sClusterName );
	}

	/// <summary>
	/// sessionInst is a GCHandle pointer to a SessionProxy, which Module1.CSAToPSI.cs unwraps.
	/// </summary>
	internal static short CSAClusterAddSession( sbyte* sClusterName, void* sessionInst )
	{
		if( ClientAPIInst == null )
		{
			return 0x100;
		}
		return CSAToPSI_ClusterAddSession( ClientAPIInst, sClusterName, sessionInst );
	}
}
