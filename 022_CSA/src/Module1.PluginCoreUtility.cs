/*
 * Turns the kernel's names into tags, counts them for licensing, and maps PSI operation status to
 * kernel codes. CSAPluginCoreUtility_Collapse builds the TagReference, and
 * CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd finds or creates the tag. The LicTags
 * overloads record the tag in the licensed-tag record whose address sits at offset 52 of the
 * block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CSA;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.Tasks;

unsafe internal partial class Module1
{
	internal static void CSAPSI_CallbackAsyncStart( Task<TagValue> task )
	{
	}

	internal static void CSAPSI_CallbackAsyncCompleted( Task<TagWriteStatus, IList<PSIAttribute >> task )
	{
	}

	/// <summary>
	/// The cluster name is kept only while more than one cluster is listed and a name pointer is
	/// given. Example: with clusters A and B listed, (A, Pump) keeps A; with only A listed, the
	/// reference gets an empty cluster name and Pump.
	/// </summary>
	internal static TagReference CSAPluginCoreUtility_Collapse( CSA.CSAToPSI* memory, sbyte* sClusterName, sbyte* sTagName )
	{
		String strCluster = "";
		if( ( CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) ).Count > 1 ) && ( sClusterName != null ) )
		{
			strCluster = CSAUtils_UnManagedSByteToString( sClusterName );
		}

		String strTag = CSAUtils_UnManagedSByteToString( sTagName );

		return new TagReference( strCluster, strTag );
	}

	/// <summary>
	/// Any status not listed falls through to 256. Several statuses share a code: WriteRejected and
	/// Timeout both give 274, and QuotaExceeded, BadArray and OperatorUnacknowledged all give 9.
	/// </summary>
	internal static short CSAUtils_PSIStatusToCSA(OperationStatus status)
	{
		switch (status)
		{
		case OperationStatus.Success:
			return 0;

		case OperationStatus.WriteRejected:
			return 274;

		case (OperationStatus)5:
			return 272;

		case OperationStatus.ObjectOffLine:
			return 434;

		case OperationStatus.InvalidProperty:
			return 257;

		case OperationStatus.InvalidParameter:
			return 32;

		case OperationStatus.TagNameTooLong:
			return 405;

		case OperationStatus.InvalidTableName:
			return 403;

		case OperationStatus.ObjectDoesNotExist:
			return 23;

		case OperationStatus.ExceedLimit:
			return 22;

		case OperationStatus.OutOfRange:
			return 281;

		case OperationStatus.UserDoesNotExist:
			return 532;

		case OperationStatus.DuplicateName:
			return 402;

		case OperationStatus.IOAddressTooLong:
			return 12;

		case OperationStatus.LocationNameTooLong:
			return 21;

		case OperationStatus.RangeExceedLimit:
			return 424;

		case OperationStatus.DescTooLong:
			return 24;

		case OperationStatus.ExpressionTooLong:
			return 54;

		case OperationStatus.QuotaExceeded:
		case OperationStatus.BadArray:
		case OperationStatus.OperatorUnacknowledged:
			return 9;

		case OperationStatus.CommentTooLong:
			return 25;

		case OperationStatus.UnknownError:
			return 259;

		case (OperationStatus)28:
			return 3;

		case OperationStatus.Timeout:
			return 274;
		}
		return 256;
	}

	/// <summary>
	/// A reference without a cluster name is first offered to the local resolver, and a local match
	/// is counted only when mustCount is set. Everything else becomes a RemoteTagProxy. Each
	/// TagReference gets one proxy, kept in the mapping at offset 24, so later calls for the same
	/// reference share it and its subscriptions.
	/// </summary>
	internal static Torleren.Platform.PSI.Client.ITag CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd( CSA.CSAToPSI* memory, TagReference tagRef, [MarshalAs( UnmanagedType.U1 )] bool mustCount )
	{
		RemoteTagProxy remTag = null;
		Torleren.Platform.PSI.Client.ITag retTag = null;

		if( !tagRef.HasClusterName )
		{
			LocalTag tmpLTag = CSAToPSI_pTagResolver( (TagResolverRoot*)( (int)memory + 12 ) ).ResolveTag( tagRef );

			if( mustCount && ( (object)tmpLTag != null ) )
			{
				CSAPluginCoreUtility_LicTags( (CSA.LicensedTags*)*(Int32*)( (int)memory + 52 ), tmpLTag );
			}
			retTag = tmpLTag;
		}
		if( (object)retTag == null )
		{
			remTag = null;
			if( !CSAToPSI_pTagMapping( (TagMappingRoot*)( (int)memory + 24 ) ).TryGetValue( tagRef, out remTag ) )
			{
				remTag = new RemoteTagProxy( CSAToPSI_pTaskQueue( (TaskQueueRoot*)( (int)memory + 16 ) ), tagRef, CSAToPSI_pSClient( (ClientRoot*)( (int)memory + 8 ) ) );
				CSAToPSI_pTagMapping( (TagMappingRoot*)( (int)memory + 24 ) ).Add( tagRef, remTag );
			}
			// Remote tags are counted only when mustCount is set, and at most once per reference.
			CSAPluginCoreUtility_LicTags( (CSA.LicensedTags*)*(Int32*)( (int)memory + 52 ), remTag, mustCount );
			retTag = remTag;
		}
		return retTag;
	}

	/// <summary>
	/// The local-tag twin of the remote LicTags overload. It follows the same once-per-reference
	/// rule and array sizing, but its caller decides whether to count.
	/// </summary>
	internal static void CSAPluginCoreUtility_LicTags(CSA.LicensedTags* memory, LocalTag localTag)
	{
		int count = 0;
		LicensedTagTableRoot* tmpMAddr = (LicensedTagTableRoot*)( (int)memory + 8 );
		if( !CSALicensedTags_tags( tmpMAddr ).TryGetValue( localTag.Reference, out count ) )
		{
			count = 1;
			TypeDescriptor tag = localTag.DataType;
			if( (tag != null) && tag.IsArray )
			{
				count = tag.ArraySize;
			}
			CSALicensedTags_tags( tmpMAddr ).Add( localTag.Reference, count );
			*(Int32*)( (int)memory + 12 ) = *(Int32*)( (int)memory + 12 ) + count;
		}
	}

	/// <summary>
	/// The total of all counts added so far, read from offset 12 of the licensed-tag record.
	/// </summary>
	internal static Int32 CSALicensedTags_tagCount( CSA.LicensedTags* memory )
	{
		return *(Int32*)( (int)memory + 12 );
	}

	[DebuggerStepThrough]
	internal static LicensedTagTableRoot* CSALicensedTags_tags_Allocate( LicensedTagTableRoot* inst )
	{
		IntPtr ip = (IntPtr)GCHandle.Alloc( null );
		*(Int32*)inst = (Int32)ip;
		return inst;
	}

	[DebuggerStepThrough]
	internal static void CSALicensedTags_tags_Free( LicensedTagTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Free();
		*(Int32*)inst = 0;
	}

	[DebuggerStepThrough]
	internal static LicensedTagTableRoot* CSALicensedTags_tags_Set( LicensedTagTableRoot* inst, Dictionary<TagReference, int> valToSet )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		gh.Target = valToSet;
		return inst;
	}

	internal static Dictionary<TagReference, int> CSALicensedTags_tags( LicensedTagTableRoot* inst )
	{
		IntPtr ip = new IntPtr( *(Int32*)inst );
		GCHandle gh = (GCHandle)ip;
		return (Dictionary<TagReference, int>)gh.Target;
	}
}
