// The native half of CSA (C++ in the product, not in the tree), written from its callers: the
// PSI client block that the kernel holds (CSAToPSI), its constructor and the entry points that
// Module1.EntryPoints.cs hands on to. Offsets of the block: 0 subscription table, 4 resolved-tag table,
// 8 client, 12 local tag resolver, 16 CSA task queue, 20 subscription buffer map, 24 remote tag
// mapping, 28 server status handlers, 32 async task cross reference, 36 async completed handler,
// 44 cluster list, 52 licensed tags, 56 running flag.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using CSA;
using Torleren.Platform.Collections.Generic;
using Torleren.Platform.PSI;
using Torleren.Platform.PSI.Client;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;
using IClient = Torleren.Platform.PSI.Client.IClient;

unsafe internal partial class Module1
{
	/// <summary>
	/// Set only by CSAToPSI_Allocate, which refuses a second allocation. Most entry points check it
	/// for null before passing it on; CSASignalNormalExit and CSAToPSI_NormalExit write its running
	/// flag at offset 56 directly.
	/// </summary>
	internal static CSA.CSAToPSI* theInstance;
	/// <summary>
	/// Set by CSATagValueCache_Allocate, which hands back the existing cache on later calls. The
	/// CSAValue entry points and CSAToPSI_TagGetCachedProperty check it for null.
	/// </summary>
	internal static CSATagValueCache* theValueCache;

	/// <summary>The kernel's client is the one CSAToPSI_Allocate made.</summary>
	internal static CSA.CSAToPSI* ClientAPIInst { get { return theInstance; } }

	/// <summary>The kernel's value cache is the one CSATagValueCache_Allocate made.</summary>
	internal static CSATagValueCache* tagValueCacheInst { get { return theValueCache; } }

	/// <summary>
	/// Fills the 8-byte block made by CSATagValueCache_Allocate. The slot at offset 4 gets a
	/// GCHandle pointing at an empty TableInt of TagValue, whose integer handles are what
	/// CSAValueCreate hands out. The first four bytes are not written here.
	/// </summary>
	internal static CSATagValueCache* CSATagValueCache_ctor( CSATagValueCache* memory )
	{
		TagValueTableRoot* table = CSATagValueCache_valTable_Allocate( (TagValueTableRoot*)( (int)memory + 4 ) );
		CSATagValueCache_valTable_Set( table, new TableInt<TagValue>() );
		return memory;
	}

	/// <summary>
	/// Fills the 57-byte block from CSAToPSI_Allocate. The native block holds each managed object
	/// as the value of a GCHandle in a 4-byte slot: its _Allocate helper first gives the slot an
	/// empty handle, then _Set points it at the object. Last, the running flag at offset 56 is set
	/// to 1; CSAToPSI_NormalExit and CSASignalNormalExit set it back to 0.
	/// </summary>
	internal static CSA.CSAToPSI* CSAToPSI_ctor( CSA.CSAToPSI* memory, ITaskQueue csaTaskQueue, ITaskManager psiClientTaskManager,
		DelayedEnqueueManager delayedEnqueueManager, List<LocalTagDefinition> localTagDefs )
	{
		CSATagSubscriptions_tagSubscriptions_Set( CSATagSubscriptions_tagSubscriptions_Allocate( (SubscriptionTableRoot*)( (int)memory + 0 ) ), new TableInt<SubscriptionProxy>() );
		CSALocalTags_localTags_Set( CSALocalTags_localTags_Allocate( (LocalTagTableRoot*)( (int)memory + 4 ) ), new TableInt<Torleren.Platform.PSI.Client.ITag>() );
		// The client gets its own queue, named PSIClient, from the client task manager.
		// csaTaskQueue is stored separately at offset 16 and later handed to every proxy and
		// remote subscription.
		IClient client = new ClientBase( psiClientTaskManager.CreateQueue( "PSIClient" ), delayedEnqueueManager );
		CSAToPSI_pSClient_Set( CSAToPSI_pSClient_Allocate( (ClientRoot*)( (int)memory + 8 ) ), client );
		LocalTagResolver resolver = new LocalTagResolver();
		// Local tags come only from localTagDefs. A name the resolver cannot match later falls
		// through to a remote proxy in CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd.
		resolver.AddTags( localTagDefs );
		CSAToPSI_pTagResolver_Set( CSAToPSI_pTagResolver_Allocate( (TagResolverRoot*)( (int)memory + 12 ) ), resolver );
		CSAToPSI_pTaskQueue_Set( CSAToPSI_pTaskQueue_Allocate( (TaskQueueRoot*)( (int)memory + 16 ) ), csaTaskQueue );
		CSAToPSI_subsBufferMap_Set( CSAToPSI_subsBufferMap_Allocate( (SubsBufferMapRoot*)( (int)memory + 20 ) ), new Dictionary<SubsEventBuffer, SubsEventBuffer>() );
		CSAToPSI_pTagMapping_Set( CSAToPSI_pTagMapping_Allocate( (TagMappingRoot*)( (int)memory + 24 ) ), new Dictionary<TagReference, RemoteTagProxy>() );
		CSAClusters_clusterList_Set( CSAClusters_clusterList_Allocate( (ClusterListRoot*)( (int)memory + 44 ) ), new Dictionary<string, ClusterProxy>() );
		// The licensed-tag record is a separate 16-byte native block. It has a GCHandle slot at
		// offset 8 for the per-reference counts and an Int32 running total at offset 12, which
		// starts at 0. Only its address is kept in the main block, at offset 52.
		CSA.LicensedTags* licensedTags = (CSA.LicensedTags*)@new( 16u );
		CSALicensedTags_tags_Set( CSALicensedTags_tags_Allocate( (LicensedTagTableRoot*)( (int)licensedTags + 8 ) ), new Dictionary<TagReference, int>() );
		*(Int32*)( (int)licensedTags + 12 ) = 0;
		*(Int32*)( (int)memory + 52 ) = (int)licensedTags;
		*(SByte*)( (int)memory + 56 ) = 1;
		return memory;
	}

	/// <summary>Remote tags count once each, an array by its size, and only when mustCount is set.</summary>
	internal static void CSAPluginCoreUtility_LicTags( CSA.LicensedTags* memory, RemoteTagProxy remTag, [MarshalAs( UnmanagedType.U1 )] bool mustCount )
	{
		int count;
		LicensedTagTableRoot* tags = (LicensedTagTableRoot*)( (int)memory + 8 );
		// A reference already in the table adds nothing, so the same tag resolved or subscribed
		// twice is counted once. With mustCount false, neither the table nor the total changes.
		// Example: a 10-element array tag and then a scalar take the total at offset 12 from 0 to
		// 10 to 11; the array again leaves it at 11.
		if( mustCount && !CSALicensedTags_tags( tags ).TryGetValue( remTag.Reference, out count ) )
		{
			// A tag with no DataType counts as one, like a scalar.
			count = ( remTag.DataType != null && remTag.DataType.IsArray ) ? remTag.DataType.ArraySize : 1;
			CSALicensedTags_tags( tags ).Add( remTag.Reference, count );
			*(Int32*)( (int)memory + 12 ) = *(Int32*)( (int)memory + 12 ) + count;
		}
	}

	/// <summary>
	/// Returns a handle in the table at offset 4, which the kernel later passes to
	/// CSAToPSI_Unresolve. The fetch never returns null, because an unmatched name becomes a remote
	/// proxy, and it counts the tag for licensing. Each call allocates a new handle, even for a tag
	/// already resolved, so each handle has to be released on its own.
	/// </summary>
	internal static int CSAToPSI_Resolve( CSA.CSAToPSI* memory, sbyte* sCluster, sbyte* sTag, short* error )
	{
		Torleren.Platform.PSI.Client.ITag tag = CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd( memory, CSAPluginCoreUtility_Collapse( memory, sCluster, sTag ), true );
		tag.Resolve();
		TableInt<Torleren.Platform.PSI.Client.ITag> tags = CSALocalTags_localTags( (LocalTagTableRoot*)( (int)memory + 4 ) );
		int hTag = tags.Allocate();
		tags[ hTag ] = tag;
		CSAUtils_SetError( error, 0 );
		return hTag;
	}

	/// <summary>
	/// Gives 274 for a handle not in the table. Otherwise the tag is told to unresolve before its
	/// handle is freed.
	/// </summary>
	internal static short CSAToPSI_Unresolve( CSA.CSAToPSI* memory, int hTag )
	{
		Torleren.Platform.PSI.Client.ITag tag;
		TableInt<Torleren.Platform.PSI.Client.ITag> tags = CSALocalTags_localTags( (LocalTagTableRoot*)( (int)memory + 4 ) );
		if( !tags.TryGetValue( hTag, out tag ) )
		{
			return 274;
		}
		tag.Unresolve();
		tags.Free( hTag );
		return 0;
	}

	/// <summary>
	/// Builds a subscription from the kernel's settings and returns its handle in the table at
	/// offset 0. Each setting becomes a PSIAttribute. Byte flags become booleans by comparison with
	/// 0, so any non-zero byte means true. The tag is counted for licensing only when mustCount is
	/// non-zero.
	/// </summary>
	internal static int CSAToPSI_Subscribe( CSA.CSAToPSI* memory, sbyte* sClusterName, sbyte* sTagName, sbyte* sElementName,
		UInt32 pollTime, Double dDeadband, ScaleMode mode, Int16* error, byte mustCount,
		byte writeLocal, byte bRoundToFormat, byte bLightweight )
	{
		TagReference tagRef = CSAPluginCoreUtility_Collapse( memory, sClusterName, sTagName );
		// A null element pointer stands for the whole tag and is stored as an empty element name.
		string element = sElementName == null ? "" : CSAUtils_UnManagedSByteToString( sElementName );
		List<PSIAttribute> attributes = new List<PSIAttribute>();
		attributes.Add( new PSIAttribute( AttributeId.PollRate, new PSIValue<UInt32>( pollTime ), false ) );
		attributes.Add( new PSIAttribute( AttributeId.Deadband, new PSIValue<Double>( dDeadband ), false ) );
		attributes.Add( new PSIAttribute( AttributeId.ScalingMode, new PSIValue<Byte>( (byte)mode ), false ) );
		attributes.Add( new PSIAttribute( AttributeId.LocalWrite, new PSIValue<Boolean>( writeLocal != 0 ), false ) );
		attributes.Add( new PSIAttribute( AttributeId.RoundToFormat, new PSIValue<Boolean>( bRoundToFormat != 0 ), false ) );
		attributes.Add( new PSIAttribute( AttributeId.LightSubscriptionMode, new PSIValue<Boolean>( bLightweight != 0 ), false ) );

		Torleren.Platform.PSI.Client.ITag tag = CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd( memory, tagRef, mustCount != 0 );
		ITaskQueue queue = CSAToPSI_pTaskQueue( (TaskQueueRoot*)( (int)memory + 16 ) );
		LocalTag localTag = tag as LocalTag;
		// The fetch returns either a LocalTag from the resolver or a RemoteTagProxy, so the cast
		// in the second branch holds for every tag it can return. Remote subscriptions also get
		// the CSA task queue from offset 16.
		SubscriptionProxy subscription = ( localTag != null )
			? (SubscriptionProxy)new LocalTagSubscription( localTag, tagRef, element, attributes )
			: new RemoteSubscriptionProxy( queue, (RemoteTagProxy)tag, tagRef, element, attributes );
		// The subscription is attached to its tag before it gets a handle. CSAToPSI_Unsubscribe
		// detaches it through subscription.Tag before freeing the handle.
		tag.AddSubscription( subscription );
		return CSAToPSI_AddSubscription( memory, subscription, error );
	}

	/// <summary>
	/// A constant is a subscription with no tag. Its text is wrapped as a string value of good
	/// general quality, stamped with the current local time, and only CSAToPSI_UnsubscribeConstant
	/// releases it.
	/// </summary>
	internal static int CSAToPSI_SubscribeConstant( CSA.CSAToPSI* memory, sbyte* sValue, short* error )
	{
		TagValue value = new TagValue( new PSIValue<string>( CSAUtils_UnManagedSByteToString( sValue ) ), Quality.GoodGeneral, (Timestamp)DateTime.Now );
		return CSAToPSI_AddSubscription( memory, new SubscriptionProxy( CSAToPSI_pTaskQueue( (TaskQueueRoot*)( (int)memory + 16 ) ), value ), error );
	}

	/// <summary>
	/// Both subscribe paths end here. HasValueChanged starts as true, so the kernel's first
	/// CSAToPSI_SubscriptionHasValueChanged poll reports the initial value.
	/// </summary>
	internal static int CSAToPSI_AddSubscription( CSA.CSAToPSI* memory, SubscriptionProxy subscription, short* error )
	{
		TableInt<SubscriptionProxy> subscriptions = CSATagSubscriptions_tagSubscriptions( (SubscriptionTableRoot*)( (int)memory + 0 ) );
		int hSubs = subscriptions.Allocate();
		subscriptions[ hSubs ] = subscription;
		subscription.HasValueChanged = true;
		CSAUtils_SetError( error, 0 );
		return hSubs;
	}

	/// <summary>
	/// Accepts only tag-backed subscriptions. A constant, whose Tag is null, gets 274 and keeps its
	/// handle. On success the subscription leaves its tag before the handle is freed.
	/// </summary>
	internal static short CSAToPSI_Unsubscribe( CSA.CSAToPSI* memory, int hSubs )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null || subscription.Tag == null )
		{
			return 274;
		}
		subscription.Tag.RemoveSubscription( subscription );
		CSATagSubscriptions_tagSubscriptions( (SubscriptionTableRoot*)( (int)memory + 0 ) ).Free( hSubs );
		return 0;
	}

	/// <summary>
	/// The mirror of CSAToPSI_Unsubscribe: only subscriptions without a tag are freed here, and a
	/// tag-backed one gets 274 and keeps its handle.
	/// </summary>
	internal static short CSAToPSI_UnsubscribeConstant( CSA.CSAToPSI* memory, int hSubs )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null || subscription.Tag != null )
		{
			return 274;
		}
		CSATagSubscriptions_tagSubscriptions( (SubscriptionTableRoot*)( (int)memory + 0 ) ).Free( hSubs );
		return 0;
	}

	/// <summary>
	/// The shared lookup for every subscription reader. An unknown handle gives null, which each
	/// caller turns into 274.
	/// </summary>
	internal static SubscriptionProxy CSAToPSI_Subscription( CSA.CSAToPSI* memory, int hSubs )
	{
		SubscriptionProxy subscription;
		CSATagSubscriptions_tagSubscriptions( (SubscriptionTableRoot*)( (int)memory + 0 ) ).TryGetValue( hSubs, out subscription );
		return subscription;
	}

	/// <summary>Reports whether the value changed since the last call, and clears the mark.</summary>
	internal static byte CSAToPSI_SubscriptionHasValueChanged( CSA.CSAToPSI* memory, int hSubs )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null || !subscription.HasValueChanged )
		{
			return 0;
		}
		// Because the mark is cleared here, two polls with no update between them return 1 and
		// then 0.
		subscription.HasValueChanged = false;
		return 1;
	}

	/// <summary>
	/// Each out pointer is optional and a null one is skipped, so the kernel can ask for any
	/// subset. Timestamps are written through the Timestamp conversion to Int64.
	/// </summary>
	internal static short CSAToPSI_SubscriptionGetValueProperties( CSA.CSAToPSI* memory, Int32 hSubs, CSAValueType* pValueType,
		UInt64* pQuality, Int64* pTimestamp, Int64* pValueTimestamp, Int64* pQualityTimestamp )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null )
		{
			return 274;
		}
		TagValue value = subscription.Value;
		if( pValueType != null ) *pValueType = CSAUtils_TagValueGetType( value );
		if( pQuality != null ) *pQuality = value.Quality.QualityValue;
		if( pTimestamp != null ) *pTimestamp = (Int64)value.Timestamp;
		if( pValueTimestamp != null ) *pValueTimestamp = (Int64)value.ValueTimestamp;
		if( pQualityTimestamp != null ) *pQualityTimestamp = (Int64)value.QualityTimestamp;
		return 0;
	}

	/// <summary>
	/// Copies the raw quality bits into pQuality, which has to point to storage.
	/// </summary>
	internal static short CSAToPSI_SubscriptionGetValueQuality( CSA.CSAToPSI* memory, Int32 hSubs, CtQuality* pQuality )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null )
		{
			return 274;
		}
		pQuality->bits = subscription.Value.Quality.QualityValue;
		return 0;
	}

	/// <summary>
	/// Needs no subscription: memory is not used. The text comes from a Quality rebuilt from bits
	/// the kernel already holds, and it is copied under the rules of CSAUtils_StringToBuffer.
	/// </summary>
	internal static short CSAToPSI_SubscriptionGetValueQualityAsString( CSA.CSAToPSI* memory, CtQuality* pQuality, sbyte* pszBuffer, Int32 nSize )
	{
		return CSAUtils_StringToBuffer( new Quality( pQuality->bits ).ToString(), pszBuffer, nSize );
	}

	internal static short CSAToPSI_SubscriptionGetValueQualityAsError( CSA.CSAToPSI* memory, Int32 hSubs )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		// An unknown handle gives 274; otherwise the result follows the mapping in
		// CSAUtils_QualityAsError.
		return subscription == null ? (short)274 : CSAUtils_QualityAsError( subscription.Value.Quality );
	}

	/// <summary>
	/// The three timestamp readers share one shape. An unknown handle sets error 274 and returns 0;
	/// otherwise the error is 0 and the chosen timestamp of the current value is returned as Int64.
	/// </summary>
	internal static Int64 CSAToPSI_SubscriptionGetTimestamp( CSA.CSAToPSI* memory, Int32 hSubs, Int16* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		CSAUtils_SetError( error, subscription == null ? (short)274 : (short)0 );
		return subscription == null ? 0 : (Int64)subscription.Value.Timestamp;
	}

	internal static Int64 CSAToPSI_SubscriptionGetQualityTimestamp( CSA.CSAToPSI* memory, Int32 hSubs, Int16* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		CSAUtils_SetError( error, subscription == null ? (short)274 : (short)0 );
		return subscription == null ? 0 : (Int64)subscription.Value.QualityTimestamp;
	}

	internal static Int64 CSAToPSI_SubscriptionGetValueTimestamp( CSA.CSAToPSI* memory, Int32 hSubs, Int16* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		CSAUtils_SetError( error, subscription == null ? (short)274 : (short)0 );
		return subscription == null ? 0 : (Int64)subscription.Value.ValueTimestamp;
	}

	internal static Int16 CSAToPSI_SubscriptionGetValueAsString( CSA.CSAToPSI* memory, Int32 hSubs, Int32 index, sbyte* pBuffer,
		Int32 nBufSize, byte bRegionalFormat )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		// The index check, the choice of culture and the order of error codes are all in
		// CSAUtils_TagValueGetAsString.
		return subscription == null ? (short)274 : CSAUtils_TagValueGetAsString( subscription.Value, index, pBuffer, nBufSize, bRegionalFormat );
	}

	/// <summary>
	/// An unknown handle sets 274 and returns 0. Otherwise conversion, index and quality errors
	/// come from CSAUtils_TagValueGetAsInt.
	/// </summary>
	internal static int CSAToPSI_SubscriptionGetValueAsInt( CSA.CSAToPSI* memory, int hSubs, int index, short* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null )
		{
			CSAUtils_SetError( error, 274 );
			return 0;
		}
		return CSAUtils_TagValueGetAsInt( subscription.Value, index, error );
	}

	/// <summary>
	/// Same shape as CSAToPSI_SubscriptionGetValueAsInt, reading through
	/// CSAUtils_TagValueGetAsULong.
	/// </summary>
	internal static UInt32 CSAToPSI_SubscriptionGetValueAsULong( CSA.CSAToPSI* memory, Int32 hSubs, Int32 index, Int16* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null )
		{
			CSAUtils_SetError( error, 274 );
			return 0;
		}
		return CSAUtils_TagValueGetAsULong( subscription.Value, index, error );
	}

	/// <summary>
	/// Same shape again, reading through CSAUtils_TagValueGetAsDouble.
	/// </summary>
	internal static Double CSAToPSI_SubscriptionGetValueAsDouble( CSA.CSAToPSI* memory, Int32 hSubs, Int32 index, Int16* error )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null )
		{
			CSAUtils_SetError( error, 274 );
			return 0;
		}
		return CSAUtils_TagValueGetAsDouble( subscription.Value, index, error );
	}

	/// <summary>
	/// Writes the tag name of a tag-backed subscription. A constant has no TagElemRef, so it gets
	/// an empty buffer and 274, and the result of that copy is discarded.
	/// </summary>
	internal static short CSAToPSI_SubscriptionGetTag( CSA.CSAToPSI* memory, Int32 hSubs, SByte* pBuffer, Int32 nBufSize, SubGetTagMode mode )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null || subscription.TagElemRef == null )
		{
			CSAUtils_StringToBuffer( "", pBuffer, nBufSize );
			return 274;
		}
		TagReference tagRef = subscription.TagElemRef.TagReference;
		// The cluster prefix is added only in ClusterAndTagName mode and only when the stored
		// reference kept a cluster part. References pass through CSAPluginCoreUtility_Collapse, so
		// while one cluster is listed even this mode gives just the tag name. With cluster C1 kept
		// and tag Pump, it gives C1.Pump.
		string name = ( mode == SubGetTagMode.ClusterAndTagName && tagRef.HasClusterName ) ? tagRef.ClusterName + "." + tagRef.TagName : tagRef.TagName;
		return CSAUtils_StringToBuffer( name, pBuffer, nBufSize );
	}

	internal static short CSAToPSI_SubscriptionGetElement( CSA.CSAToPSI* memory, Int32 hSubs, SByte* pBuffer, Int32 nBufSize )
	{
		SubscriptionProxy subscription = CSAToPSI_Subscription( memory, hSubs );
		if( subscription == null || subscription.TagElemRef == null )
		{
			CSAUtils_StringToBuffer( "", pBuffer, nBufSize );
			return 274;
		}
		// A subscription made without an element gives an empty string and a 0 result when the
		// buffer is large enough.
		return CSAUtils_StringToBuffer( subscription.TagElemRef.TagElementName ?? "", pBuffer, nBufSize );
	}

	/// <summary>Reads a property of a local tag into the value handle hVal.</summary>
	internal static short CSAToPSI_TagGetCachedProperty( CSA.CSAToPSI* memory, sbyte* sClusterName, sbyte* sTagName, sbyte* sPropName, int hVal )
	{
		// Fetched without licensing. A name the resolver does not match is still added to the
		// remote mapping by the fetch, but the as-cast leaves tag null and the call returns 274.
		LocalTag tag = CSAPluginCoreUtility_UncollapsedTagRefFetchAndAdd( memory, CSAPluginCoreUtility_Collapse( memory, sClusterName, sTagName ), false ) as LocalTag;
		string propName = CSAUtils_UnManagedSByteToString( sPropName );
		if( tag == null || tagValueCacheInst == null || !CSATagValueCache_ValueContainsHandle( tagValueCacheInst, hVal ) )
		{
			return 274;
		}
		// Property names are compared with PropertyId names, ignoring case. The first property the
		// tag reads back for a match is stored in hVal with good general quality and the current
		// local time, replacing whatever the handle held.
		foreach( PropertyId id in tag.PropertyIds )
		{
			if( String.Equals( id.ToString(), propName, StringComparison.OrdinalIgnoreCase ) )
			{
				foreach( TagProperty property in tag.TagReadProperty( new PropertyId[] { id } ) )
				{
					CSATagValueCache_ValueSetValue( tagValueCacheInst, hVal, new TagValue( property.Value, Quality.GoodGeneral, (Timestamp)DateTime.Now ) );
					return 0;
				}
			}
		}
		// 257 when no PropertyId matches, or when the matching read yields nothing.
		return 257;
	}

	/// <summary>
	/// Returns 402 for a null or empty name, or for one already listed. The proxy is made on the
	/// CSA queue, and the name and proxy are registered with the client before the list entry is
	/// added. Adding a second cluster changes CSAPluginCoreUtility_Collapse, which keeps cluster
	/// names only while more than one cluster is listed.
	/// </summary>
	internal static short CSAToPSI_ClusterAdd( CSA.CSAToPSI* memory, sbyte* sClusterName )
	{
		string name = CSAUtils_UnManagedSByteToString( sClusterName );
		Dictionary<string, ClusterProxy> clusters = CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) );
		if( String.IsNullOrEmpty( name ) || clusters.ContainsKey( name ) )
		{
			return 402;
		}
		IClient client = CSAToPSI_pSClient( (ClientRoot*)( (int)memory + 8 ) );
		ClusterProxy proxy = new ClusterProxy( client, CSAToPSI_pTaskQueue( (TaskQueueRoot*)( (int)memory + 16 ) ), name );
		client.AddCluster( name );
		client.AddClusterProxy( proxy );
		clusters.Add( name, proxy );
		return 0;
	}

	/// <summary>
	/// Only clusters added through CSAToPSI_ClusterAdd can be enabled. A null or unknown name gives
	/// 23 and the client is not called.
	/// </summary>
	internal static short CSAToPSI_ClusterEnable( CSA.CSAToPSI* memory, sbyte* sClusterName )
	{
		string name = CSAUtils_UnManagedSByteToString( sClusterName );
		if( name == null || !CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) ).ContainsKey( name ) )
		{
			return 23;
		}
		CSAToPSI_pSClient( (ClientRoot*)( (int)memory + 8 ) ).ClusterEnable( name );
		return 0;
	}

	/// <summary>
	/// Same rule as CSAToPSI_ClusterEnable: an unlisted or null name gives 23 without calling the
	/// client.
	/// </summary>
	internal static short CSAToPSI_ClusterDisable( CSA.CSAToPSI* memory, sbyte* sClusterName )
	{
		string name = CSAUtils_UnManagedSByteToString( sClusterName );
		if( name == null || !CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) ).ContainsKey( name ) )
		{
			return 23;
		}
		CSAToPSI_pSClient( (ClientRoot*)( (int)memory + 8 ) ).ClusterDisable( name );
		return 0;
	}

	/// <summary>1 for an enabled cluster, 0 for a disabled or unknown one.</summary>
	internal static short CSAToPSI_ClusterStatus( CSA.CSAToPSI* memory, sbyte* sClusterName )
	{
		ClusterProxy proxy;
		string name = CSAUtils_UnManagedSByteToString( sClusterName );
		if( name == null || !CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) ).TryGetValue( name, out proxy ) )
		{
			return 0;
		}
		// Only ClusterState.Enabled gives 1; every other state gives 0.
		return proxy.State == ClusterState.Enabled ? (short)1 : (short)0;
	}

	/// <summary>
	/// Gives 23 for an unknown or null cluster name; otherwise the session is handed to that
	/// cluster's proxy.
	/// </summary>
	internal static short CSAToPSI_ClusterAddSession( CSA.CSAToPSI* memory, sbyte* sClusterName, ISession session )
	{
		ClusterProxy proxy;
		string name = CSAUtils_UnManagedSByteToString( sClusterName );
		if( name == null || !CSAClusters_clusterList( (ClusterListRoot*)( (int)memory + 44 ) ).TryGetValue( name, out proxy ) )
		{
			return 23;
		}
		proxy.AddSession( session );
		return 0;
	}

	/// <summary>
	/// Lets callers pass a null error pointer, in which case nothing is written.
	/// </summary>
	internal static void CSAUtils_SetError( short* error, short code )
	{
		if( error != null )
		{
			*error = code;
		}
	}

	/// <summary>Good and uncertain values read without error; a bad or invalid one gives the kernel's
	/// code for its cause.</summary>
	internal static short CSAUtils_QualityAsError( Quality quality )
	{
		// Checked in order. General status comes first, so a good or uncertain value gives 0
		// whatever its detail. Then exact bad qualities are matched. Anything left that is not
		// BadInvalidArgument falls through to 272.
		if( quality.GeneralStatus == QualityGeneral.Good || quality.GeneralStatus == QualityGeneral.Uncertain )
		{
			return 0;
		}
		if( quality == Quality.BadInvalidTag )
		{
			return 23;
		}
		if( quality == Quality.BadClusterNotFound || quality == Quality.BadClusterDisabled || quality == Quality.BadCommBad || quality == Quality.SessionNotConnected )
		{
			return 434;
		}
		return quality == Quality.BadInvalidArgument ? (short)274 : (short)272;
	}

	/// <summary>0 when index addresses an element of value (or there is no value), 259 past the end
	/// of an array, 274 for any index but 0 on a scalar.</summary>
	internal static short CSAUtils_CheckIndexCreateIfNeccesary( IPSIValue value, int index )
	{
		// A missing value passes the index check, so the error comes from the quality check in
		// CSAUtils_TagValueAsPSIValue instead. Example: an array of size 3 accepts indexes 0 to 2,
		// while 3 or -1 give 259.
		if( value == null )
		{
			return 0;
		}
		if( value.IsArray )
		{
			return ( index >= 0 && index < value.ArraySize ) ? (short)0 : (short)259;
		}
		return index == 0 ? (short)0 : (short)274;
	}

	/// <summary>
	/// Writes the text of element index into the buffer and returns one code. An index error wins,
	/// then a copy error (257 when cut, 274 for an unusable buffer), then the quality code from
	/// CSAUtils_TagValueAsPSIValue. Example: a bad-quality value that still holds data and fits is
	/// written in full but returns its quality code. A non-zero bRegionalFormat formats with the
	/// current culture; zero uses the invariant culture.
	/// </summary>
	internal static short CSAUtils_TagValueGetAsString( TagValue tagValue, int index, SByte* pBuffer, int nBufSize, byte bRegionalFormat )
	{
		short error = 0;
		IPSIValue value = CSAUtils_TagValueAsPSIValue( tagValue, &error );
		short sRet = CSAUtils_CheckIndexCreateIfNeccesary( value, index );
		string text = ( value == null || sRet != 0 ) ? "" : value.GetAsString( index, bRegionalFormat != 0 ? CultureInfo.CurrentCulture : CultureInfo.InvariantCulture );
		short copied = CSAUtils_StringToBuffer( text, pBuffer, nBufSize );
		return sRet != 0 ? sRet : ( copied != 0 ? copied : error );
	}

	/// <summary>
	/// Like CSATagValueCache_ValueGetAsString, but it also reports the value type. An unknown
	/// handle leaves an empty string in the buffer and returns 274 without logging.
	/// </summary>
	internal static Int16 CSATagValueCache_ValueGetAsByteString( CSATagValueCache* s, Int32 hVal, Int32 index,
		CSAValueType* pValueType, SByte* pBuffer, Int32 nBufSize, byte bRegionalFormat )
	{
		TagValue tagValue;
		if( !CSATagValueCache_ValueGetValue( s, hVal, out tagValue ) )
		{
			CSAUtils_StringToBuffer( "", pBuffer, nBufSize );
			return 274;
		}
		if( pValueType != null )
		{
			*pValueType = CSAUtils_TagValueGetType( tagValue );
		}
		return CSAUtils_TagValueGetAsString( tagValue, index, pBuffer, nBufSize, bRegionalFormat );
	}

	/// <summary>Copies text as ANSI with its terminator; text that does not fit is cut and gives 257.</summary>
	internal static short CSAUtils_StringToBuffer( string text, SByte* pBuffer, int nBufSize )
	{
		// A null buffer or a size of 0 or less writes nothing and gives 274.
		if( pBuffer == null || nBufSize <= 0 )
		{
			return 274;
		}
		// The cut counts bytes of the encoded text, not characters, so a character that takes
		// several bytes can be split at the end.
		byte[] bytes = System.Text.Encoding.Default.GetBytes( text );
		// Example: nBufSize 4 and Pump (4 bytes) copies Pum, writes the terminator at index 3 and
		// returns 257. With nBufSize 5 all four bytes fit and the result is 0.
		int length = Math.Min( bytes.Length, nBufSize - 1 );
		Marshal.Copy( bytes, 0, new IntPtr( pBuffer ), length );
		pBuffer[ length ] = 0;
		return length < bytes.Length ? (short)257 : (short)0;
	}
}
