using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using Torleren.Platform.PSI;
using Torleren.Platform.Threading;
using System.Runtime.InteropServices;
using Torleren.Platform.Logging;
using Timeout = System.Threading.Timeout;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
	/// <summary>
	/// A template implementation of the new <see cref="ITag"/> interface.
	/// </summary>
	/// <remarks>
	/// This class contains functionality that is common to all virtual tag types, such as the
	/// management of subscriptions and inter-thread call coordination. For production use, create
	/// a class that is derived from the <see cref="Tag"/> base class, and add a
	/// <see cref="PSIMethodAttribute"/> custom attribute to your class declaration. The
	/// (mandatory) method name parameter to the attribute specifies how instances of your class
	/// will be created, by attaching your tag to a <see cref="ITagFactory"/> object. The
	/// <see cref="PSIMethodAttribute"/> can be used on any class derived from <see cref="Tag"/>.
	/// </remarks>
	public abstract class Tag: ITag
	{
		/// <summary>
		/// Delegate that should be called on the mule thread (or its equivalent).
		/// </summary>
		public Threading.MethodInvoker Invoker
		{
			set
			{
				this.invoker = value;
			}
		}

		/// <summary>
		/// Delegate that should be called to store values on the mule thread (or its equivalent).
		/// </summary>
		public ITagValueStorer TagValueStorer
		{
			set
			{
				this.valueStorer = value;
			}
		}

		/// <summary>Contains most recent value of the tag.</summary>
		public TagValue LastKnownValue
		{
			get
			{
				TagValue tv = new TagValue();

				// A copy is returned under the reader lock, so the caller never sees a
				// half-updated value.
				this.valueLockObj.AcquireReaderLock(Timeout.Infinite);
				try
				{
					tv.Quality = this.value.Quality;
					tv.Timestamp = this.value.Timestamp;
					tv.Value = this.value.Value;
				}
				finally
				{
					this.valueLockObj.ReleaseReaderLock();
				}

				return tv;
			}
		}

		/// <summary>Returns the number of unique subscriptions.</summary>
		public int TotalUniqueSubscriptions
		{
			get
			{
				int totalUniqueSubs;

				this.subscriptionsLockObj.AcquireReaderLock(Timeout.Infinite);
				try
				{
					totalUniqueSubs = this.subscriptions.Count;
				}
				finally
				{
					this.subscriptionsLockObj.ReleaseReaderLock();
				}

				return totalUniqueSubs;
			}
		}

		/// <summary>Updates the datasource's last-known view of the tag definition.</summary>
		/// <param name="definition">
		/// The datasource's new view of the tag definition.
		/// </param>
		/// <remarks>
		/// Virtual tags should perform any UI processing such as processing tag property changes here.
		/// </remarks>
		public void UpdateTagDefinition(TagDefinition definition)
		{
			if (deleted || definition == null)
			{
				return;
			}

			TagDefinition previousDefinition = null;

			if (this.definition != null)
			{
				previousDefinition = this.definition;
			}

			// The new definition must be stored before assignPropertyDefaults runs, because
			// DataType reads this.definition.
			this.definition = definition;
			// Adds the deadband and scaling properties when they are absent. updateScaling and
			// updateDeadband read them unconditionally.
			this.assignPropertyDefaults(this.definition);

			// The first definition has nothing to compare against, so everything derived from it
			// is computed. Scaling must precede the deadband, which uses the raw range.
			if (previousDefinition == null)
			{
				this.updatePrecision();
				this.updateScaling();
				this.updateDeadband();
				return;
			}

			bool anyChanged = false;
			bool alarmPropChanged = false;
			bool scalingPropChanged = false;
			// A property that was removed, added or changed in value raises one change event per
			// property identifier, in the order of the old list and then the new list.
			List<PropertyId> previousProps = previousDefinition.Properties;
			List<PropertyId> currentProps = this.definition.Properties;
			
			foreach (PropertyId propId in previousProps)
			{
				if (!currentProps.Contains(propId))
				{
					// A property existed previously, but the new definition
					// didn't have it, so it must have changed.
					anyChanged = true;

					firePropertyChangedEvent(this, new PropertyChangedEventArgs(propId));
				}
			}

			foreach (PropertyId propId in currentProps)
			{
				if (!previousProps.Contains(propId))
				{
					// A property exists now but it didn't exist previously,
					// so it must have changed.
					anyChanged = true;

					firePropertyChangedEvent(this, new PropertyChangedEventArgs(propId));
				}
				else if (!this.definition.ReadProperty(propId).Value.Equals(previousDefinition.ReadProperty(propId).Value))
				{
					// A property exists now that existed previously,
					// but its value has changed.
					anyChanged = true;

					firePropertyChangedEvent(this, new PropertyChangedEventArgs(propId));
				}

				// Once anyChanged is set it stays set, so the recalculation tests below are
				// applied to every later property identifier in the loop.
				if (anyChanged)
				{
					switch (propId)
					{
						case PropertyId.PSI_PROP_SCALING_ENG_HIGH:
						case PropertyId.PSI_PROP_SCALING_ENG_LOW:
						case PropertyId.PSI_PROP_SCALING_RAW_HIGH:
						case PropertyId.PSI_PROP_SCALING_RAW_LOW:
							scalingPropChanged = true;
							break;
					}
				}

				// If there has been a change in one of the properties that
				// might require recalculation then deal with that here.
				if (anyChanged)
				{
					switch (propId)
					{
						case PropertyId.PSI_PROP_VALUE_DEADBAND:
						case PropertyId.PSI_PROP_SCALING_RAW_HIGH:
						case PropertyId.PSI_PROP_SCALING_RAW_LOW:
							alarmPropChanged = true;
							break;
					}
				}
			}

			// if any property has changed then update precision
			if (anyChanged)
			{
				this.updatePrecision();

				// Scaling is recalculated before the deadband, because the deadband is a
				// percentage of the raw range that scaling loads.
				if (scalingPropChanged)
				{
					this.updateScaling();
				}

				// Only if one of the properties required by the alarm trips has changed
				// updating them would cause a lot of unnecessary processing.
				if (alarmPropChanged)
				{
					this.updateDeadband();
				}
			}
		}

		/// <summary>
		/// Returns the last-known value of the requested property of this tag.
		/// </summary>
		/// <param name="pid">
		/// The well-known identifier of the property to query.
		/// </param>
		/// <returns>
		/// The value of the requested property of this tag, or <b>null</b> if the specified
		/// property is not supported by this tag.
		/// </returns>
		public TagProperty ReadProperty(PropertyId pid)
		{
			return definition.ReadProperty(pid);
		}

		/// <summary>Fully qualified reference used by this tag.</summary>
		public TagReference Reference
		{
			get
			{
				return definition.Reference;
			}
		}

		/// <summary>Returns the tag type information.</summary>
		public TypeDescriptor DataType
		{
			get
			{
				return definition.Type;
			}
		}

		/// <summary>
		/// Gets a list of well-known identifiers of the properties available
		/// for this tag (and therefore that can be passed to
		/// <see cref="ReadProperty"/>).
		/// </summary>
		public IList<PropertyId> Properties
		{
			get
			{
				return definition.Properties;
			}
		}

		/// <summary>
		/// Subscribes this caller to events that produce updates to this tag's value.
		/// </summary>
		/// <remarks>
		/// If there are multiple subscribers, this implementation only creates a single
		/// subscription internally (on the caller's behalf), in a reference-counted fashion.
		/// When the last of the several subscribers to this tag's value calls
		/// <see cref="ISubscription.Dispose"/> on their <see cref="ISubscription"/> object, the
		/// subscription is torn down.
		/// </remarks>
		/// <param name="attributes">
		/// A list of attributes that will modify the behaviour of this event subscription.
		/// </param>
		/// <param name="active">
		/// Initial state of alarm generation through the subscription.
		/// </param>
		/// <returns>
		/// An <see cref="ISubscription"/> object that can be used by the subscriber to control
		/// the behaviour of the subscription and eventually to remove it.
		/// </returns>
		public ISubscription Subscribe(IList<PSIAttribute> attributes, bool active)
		{
			if (deleted)
			{
				return null;
			}

			Subscription matchingSub = null;

			// initSubscriptionParams may add a scaling-mode attribute, so a writable list is
			// needed.
			if (attributes == null)
				attributes = new List<PSIAttribute>();

			double newDeadband;
			IPSIValue subScaledValue;
			Quality subValueQuality;
			SubscriptionQuality subQuality;

			this.initSubscriptionParams(out newDeadband, out subScaledValue, out subValueQuality, out subQuality, attributes);

			// The candidate is built before the lock is taken, and it is dropped if an equal live
			// subscription already exists. Subscribers that pass equal attributes share one
			// underlying subscription.
			Subscription ourSub = new Subscription(attributes, this, newDeadband, subScaledValue, subValueQuality, subQuality);

			this.subscriptionsLockObj.AcquireWriterLock(Timeout.Infinite);
			try
			{
				foreach (Subscription existingSub in subscriptions)
				{
					// A deleted subscription is never reused, even if its attributes are equal.
					if (ourSub.Equals(existingSub) && existingSub.State != SubscriptionState.Deleted)
					{
						matchingSub = existingSub;
						break;
					}
				}

				if (matchingSub == null)
				{
					matchingSub = ourSub;
					subscriptions.Add(matchingSub);

					// The derived tag's SubscriptionCreation runs only for a newly created
					// subscription and only when a work invoker exists. It is called while the
					// writer lock is held.
					if (this.invoker != null)
					{
						this.SubscriptionCreation(matchingSub);
					}

					if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
						Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "full new subscription created (tag)", Reference);
				}
				else
				{
					if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
						Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "only new subscription proxy created (tag)", Reference);
				}

				// Every caller gets its own proxy, even when the subscription is shared. The proxy
				// is activated only when requested and not null.
				ISubscription newSubscriber = matchingSub.AddSubscriptionProxy();
				if (active && (newSubscriber != null))
				{
					newSubscriber.Activate();
				}
				return newSubscriber;
			}
			finally
			{
				this.subscriptionsLockObj.ReleaseWriterLock();
			}
		}

		/// <summary>
		/// Informs the datasource that there are no longer any subscribers (or readers) interested in this tag.
		/// </summary>
		public void Unresolve()
		{
			// NOOP
		}

		/// <summary>
		/// Reads the tag value from the virtual tag datasource.
		/// </summary>
		/// <remarks>
		/// Implementing this method is most easily achieved using the C# language 'anonymous
		/// delegate' support, which permits the use of the following programming pattern:
		/// <code>
		///    public virtual ICancellableAsyncResult BeginRead(IList&lt;PSIAttribute&gt; attributes, CancellableAsyncCallback callback)
		///    {
		///       CancellableAsyncCallback wrapper = delegate(ICancellableAsyncResult readResult)
		///       {
		///          // Perform any protocol-specific processing here.
		///          //
		///          // If you want your callback to operate on a transport or driver thread, then    
		///          // simply call the other overload of BeginRead, passing in your own async
		///          // callback and return the ICancellableAsyncResult returned by that call,
		///          // otherwise perform all of your callback code here.
		///       };
		///       
		///       return BeginRead(attributes, wrapper);
		///    }
		/// </code>
		/// </remarks>
		/// <param name="attributes">
		/// Attributes to use for the read operation.
		/// </param>
		/// <param name="callback">
		/// A delegate to call when the read operation has completed.
		/// </param>
		/// <returns>
		/// An asynchronous operation outcome tracking object.
		/// </returns>
		public ICancellableAsyncResult BeginRead(IList<PSIAttribute> attributes, CancellableAsyncCallback callback)
		{
			if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
				Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "trying to read (tag)", Reference);

			if (attributes == null)
				attributes = new List<PSIAttribute>();

			// readCompleted is combined first, so the cached value is updated before the caller's
			// callback runs.
			callback = (CancellableAsyncCallback)Delegate.Combine(new CancellableAsyncCallback(readCompleted), callback);

			// Create the work item; calling MethodBase.GetCurrentMethod() would return this
			// method which is usually not what you want as a work item name.
			TagReadAsyncWorkItem operation = CreateReadWorkItem(null, callback, null, null, attributes);

			// Without a work invoker, or once the tag is deleted, a read completes at once with
			// the cached value.
			if (this.invoker == null || deleted)
            {
				operation.FinaliseCall(this.LastKnownValue);
			}
            else
            {
				// If queued work fails to execute, the handler marks the tag's own value as having
				// no communication.
				operation.OnFailedToExecute += new EventHandler<FailedToExecuteEventArgs>(failedToExecuteReadCallback);
				// If queueing fails, the read still completes, with the cached value marked as
				// having no communication and with the existing limit status kept.
				if(!this.invoker.QueueWorkItem(operation))
				{
					Logger.Write("Failed to queue read request for " + Reference, TraceEventType.Error, Category.Interface);
					TagValue tv = this.LastKnownValue;
					tv.Quality = new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadNoCommunication, this.value.Quality.LimitStatus, 0);
					operation.FinaliseCall(tv);
				}
			}

			return operation;
		}

		/// <summary>
		/// Returns the outcome of an asychronous read operation.
		/// </summary>
		/// <param name="context">
		/// An asynchronous operation outcome tracking object returned by a previous call to
		/// <see cref="BeginRead(IList&lt;PSIAttribute&gt;,CancellableAsyncCallback)"/> on this tag.
		/// </param>
		/// <returns>
		/// The value of the tag as a result of the read platform call.
		/// </returns>
		public TagValue EndRead(ICancellableAsyncResult context)
		{
			TagReadAsyncWorkItem operation = context as TagReadAsyncWorkItem;

			if (operation != null)
			{
				// AsyncWaitHandle returns null only when WorkItem is being called synchronously
				// which in this case (when WorkItem is TagReadAsyncWorkItem type) should never happen.
				System.Threading.WaitHandle waitHandle = operation.AsyncWaitHandle;
				// Blocks until the operation has completed.
				if (waitHandle != null)
				{
					waitHandle.WaitOne();
				}

				if ((operation.AsyncState != null) && (operation.AsyncState is TagValue))
				{
					TagValue tempValue = (TagValue)(operation.AsyncState);

					// The work item holds raw values, which are converted here into the mode
					// requested in the read attributes. Because reads always check the range,
					// value blocking cannot suppress the limit status.
					if (!DataType.IsScalable)
					{
						return tempValue;
					}
					else
					{
						TagValue scaledValue = new TagValue();
						scaledValue.Timestamp = tempValue.Timestamp;

						IPSIValue scaled = null;
						QualityLimit lim = this.convertValue(out scaled, tempValue.Value, operation.Attributes, true, true);
						scaledValue.Value = scaled;

						Quality q = tempValue.Quality;
						// The device quality is kept, and only the limit part is replaced by the
						// scaling result.
						q.LimitStatus = lim;

						scaledValue.Quality = q;

						return scaledValue;
					}
				}
			}

			Logger.Write("Failed to process read operation response for " + Reference, TraceEventType.Error, Category.Interface);

			// An unusable result produces a zero value or zero array of the tag's type, with bad
			// quality and timestamp 0. This value also replaces the tag's cached value.
			value = new TagValue();
			value.Quality = new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadNoCommunication, this.value.Quality.LimitStatus, 0);
			value.Timestamp = 0;
			
			if (!DataType.IsArray)
			{
				value.Value = IPSIValue.CreatePSIValue(DataType.ValueType);
			}
			else
			{
				value.Value = IPSIValue.CreatePSIValueArray(DataType.ValueType, DataType.ArraySize);
			}
			
			return value;
		}

		/// <summary>
		/// Writes the tag value to the virtual tag datasource.
		/// </summary>
		/// <remarks>
		/// Implementing this method is most easily achieved using the C# language 'anonymous
		/// delegate' support, which permits the use of the following programming pattern:
		/// <code>
		///    public virtual ICancellableAsyncResult BeginWrite(IPSIValue value, int[] indices, IList&lt;PSIAttribute&gt; attributes, CancellableAsyncCallback callback, object sender)
		///    {
		///       CancellableAsyncCallback wrapper = delegate(ICancellableAsyncResult writeResult)
		///       {
		///          // Perform any protocol-specific processing here.
		///          //
		///          // If you want your callback to operate on a transport or driver thread, then    
		///          // simply call the other overload of BeginWrite, passing in your own async
		///          // callback and return the ICancellableAsyncResult returned by that call,
		///          // otherwise perform all of your callback code here.
		///       };
		///       
		///       return BeginWrite(value, indices, attributes, wrapper, sender);
		///    }
		/// </code>
		/// </remarks>
		/// <param name="value">
		/// The value that this tag takes as a result of the write operation. This value <b>must</b>
		/// be convertible to the appropriate data type, or else the write will fail. At the very least,
		/// the type of the value of a scalar tag, or the element type of the array of an array
		/// type tag, <b>must</b> be used by the caller to call this method.
		/// </param>
		/// <param name="indices">
		/// Optional indices into an array tag if the value is being written to just one of the
		/// elements of the array. If specified, this array must have exactly one entry. If
		/// writing to a scalar type tag, then this parameter should be null or have an empty array,
		/// as well as optionally having a single 0 element.
		/// </param>
		/// <param name="attributes">
		/// Attributes to use for the write operation.
		/// </param>
		/// <param name="callback">
		/// A delegate to call when the write operation has completed.
		/// </param>
		/// <param name="sender">
		/// Object that initiated the write.
		/// </param>
		/// <returns>
		/// An interface that tracks the outcome of the asynchronous operation.
		/// </returns>
		public ICancellableAsyncResult BeginWrite(IPSIValue value, int[] indices, IList<PSIAttribute> attributes, CancellableAsyncCallback callback, object sender)
		{
			if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
				Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "trying to write (ds, tag, value, type)", this.owner.Name, Reference, value, value==null ? TypeCode.Empty : value.TypeInformation);

			// The status starts as a conversion failure. A null value that reaches the end without
			// being replaced is reported with this status.
			TagWriteStatus writeStatus = new TagWriteStatus((OperationStatus)OperationOutcome.PSL_E_CONVERSION_FAIL, null, false);
			QualityLimit lim = QualityLimit.LimitOk;

			// An array tag writes exactly one element, and its index must lie in 0..ArraySize-1.
			// Otherwise the write is rejected as ignored.
			if (DataType.IsArray && ((indices == null) || (indices.Length != 1) ||
				(indices[0] < 0) || (indices[0] >= this.DataType.ArraySize)))
			{
				writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_IGNORE;
				value = null;
			}
			else
			{
				// For a scalar tag, the only indices accepted are an empty array or {0}, which
				// become null. Any other index array fails as a conversion error.
				if ((!DataType.IsArray) && (indices != null))
				{
					if ((indices.Length == 0) || ((indices.Length == 1) && (indices[0] == 0)))
					{
						indices = null;
					}
					else
					{
						writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_CONVERSION_FAIL;
						value = null;
					}
				}
			}

			if ((value != null) && (attributes == null))
				attributes = new List<PSIAttribute>();

			if (value != null)
			{
				if (DataType.IsScalable)
				{
					try
					{
						IPSIValue tempValue = null;
						// The written value is in the caller's scaling mode and is turned back
						// into raw units. A value beyond the raw range fails, unless the caller's
						// value-blocking attribute is false.
						lim = this.convertValue(out tempValue, value, attributes, false, false);

						if (lim == QualityLimit.UpperLimit || lim == QualityLimit.LowerLimit)
						{
							Logger.Write("Failed to unscale write value for " + Reference, TraceEventType.Error, Category.Interface);
							writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_LIMIT_FAIL;
							value = null;
						}
						else
						{
							value = tempValue;
						}
					}
					catch (Exception)
					{
						Logger.Write("Exception on unscale write value for " + Reference, TraceEventType.Error, Category.Interface);
						writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_BAD_ARG;
						value = null;
					}
				}
			}

			// If we've got a value then check its type and convert if necessary
			if ((value != null) && (DataType.ValueType != value.TypeInformation))
			{
				try
				{
					if (!DataType.IsArray)
					{
						value = IPSIValue.CreatePSIValue(DataType.ValueType, value);
					}
					else
					{
						value = IPSIValue.CreatePSIValueArray(DataType.ValueType, value);
					}
				}
				catch (Exception)
				{
					Logger.Write("Failed to queue write request for " + Reference + " - the type was invalid and could not be converted", TraceEventType.Error, Category.Interface);
					writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_BAD_ARG;
					value = null;
				}
			}

			callback = (CancellableAsyncCallback)Delegate.Combine(new CancellableAsyncCallback(writeCompleted), callback);

			// Create the work item; calling MethodBase.GetCurrentMethod() would return this
			// method which is usually not what you want as a work item name.
			TagWriteAsyncWorkItem operation = CreateWriteWorkItem(null, callback, null, null, value, indices, attributes, sender);

			// Null here means an earlier check rejected the write. It completes immediately with
			// the status recorded by that check.
			if (value == null)
			{
				operation.FinaliseCall(writeStatus);
			}
			else if (this.invoker == null || deleted)
			{
				// Without an invoker, a write reports success at once, and writeCompleted stores
				// it locally. A deleted tag reports only that the write was submitted.
				if (deleted)
				{
					writeStatus.DeviceStatus = null;
					writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_W_SUBMITTED;
				}
				else if (lim == QualityLimit.UpperLimit || lim == QualityLimit.LowerLimit)
				{
					writeStatus.DeviceStatus = null;
					writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_LIMIT_FAIL;
				}
				else
				{
					writeStatus.DeviceStatus = null;
					writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_S_OK;
				}

				operation.FinaliseCall(writeStatus);
			}
			else
			{
				operation.OnFailedToExecute += new EventHandler<FailedToExecuteEventArgs>(failedToExecuteWriteCallback);
				// A full queue is reported as a buffer-full failure rather than left pending.
				if(!this.invoker.QueueWorkItem(operation))
				{
					Logger.Write("Failed to queue write request for " + Reference, TraceEventType.Error, Category.Interface);
					writeStatus.DeviceStatus = null;
					writeStatus.GeneralStatus = (OperationStatus)OperationOutcome.PSL_E_DATA_BUFFER_FULL;
					operation.FinaliseCall(writeStatus);
				}
			}

			return operation;
		}

		/// <summary>
		/// Returns the outcome of an asychronous write operation.
		/// </summary>
		/// <param name="context">
		/// An asynchronous operation outcome tracking object returned by a previous call to
		/// <see cref="BeginWrite"/> on this tag.
		/// </param>
		/// <returns>
		/// The outcome of the write operation as returned by the writing device.
		/// </returns>
		public TagWriteStatus EndWrite(ICancellableAsyncResult context)
		{
			TagWriteAsyncWorkItem operation = context as TagWriteAsyncWorkItem;

			if (operation != null)
			{
				// AsyncWaitHandle returns null only when WorkItem is being called synchronously
				// which in this case (when WorkItem is TagWriteAsyncWorkItem type) should never happen.
				System.Threading.WaitHandle waitHandle = operation.AsyncWaitHandle;
				if (waitHandle != null)
				{
					waitHandle.WaitOne();
				}

				if ((operation.AsyncState != null) && (operation.AsyncState is TagWriteStatus))
				{
					return (TagWriteStatus)(operation.AsyncState);
				}
			}

			Logger.Write("Failed to process write operation response for " + Reference, TraceEventType.Error, Category.Interface);

			TagWriteStatus writeStatus = new TagWriteStatus((OperationStatus)OperationOutcome.PSL_E_UNKNOWN_ERROR, null, false);
			
			return writeStatus;
		}

		#region Async Read Properties
		/// <summary>
		/// Reads the extended properties of this tag asynchronously.
		/// </summary>
		/// <param name="propertyIds">
		/// A list of well-known extended property identifiers to query from the virtual tag datasource.
		/// Must be non-null, but can be an empty list, in which case the callback will be called
		/// immediately and for synchronous operations this method won't return until the callback
		/// _has_ been called, so this could result in a deadlock if called in this way on
		/// the same thread that processes tag requests, so tread carefully.
		/// </param>
		/// <param name="callback">
		/// A delegate that will be called when the operation has completed,
		/// after the results have been stored locally and can be obtained
		/// using <see cref="EndReadProperties"/>. Can be null, in which case
		/// no callback is made, which is useful if a synchronous operation
		/// will be invoked; although the cancellable asynchronous hint
		/// should probably be used.
		/// </param>
		/// <returns>
		/// An object that tracks the outcome of, and can be used to
		/// cancel, the asynchronous operation. This interface can be used in a
		/// variety of patterns including polling, sticking a wait handle in an
		/// array to be monitored using a multiple object wait, or waiting for a
		/// callback on operation completion, as well as the more traditional
		/// approach of passing the object into <see cref="EndReadProperties"/>
		/// which will block until the operation outcome is known. Implementers
		/// of asynchronous operations as well as the public interface to the
		/// read properties functionality via this interface are guaranteed to
		/// obey the same naming and reference counting semantics that the
		/// standard C# method-based pattern does; Future Releases may return some
		/// other class that implements this interface from this method.
		/// </returns>
		public ICancellableAsyncResult BeginReadProperties(IList<PropertyId> propertyIds, CancellableAsyncCallback callback)
		{
			// Avoid a null reference exception below if the caller passes no list.
			if (propertyIds == null)
			{
				propertyIds = new List<PropertyId>();
			}
			List<TagProperty> props = this.definition.ReadProperties(propertyIds);

			// Create the work item; calling MethodBase.GetCurrentMethod() would return this
			// method which is usually not what you want as a work item name.
			TagReadPropsAsyncWorkItem operation = CreateReadPropertiesWorkItem(null, callback, props, null, propertyIds);

			// Properties are served from the definition, so the operation completes synchronously,
			// and its callback, if any, runs before this returns.
			operation.FinaliseCall();

			return operation;
		}

		/// <summary>
		/// Returns the outcome of an asychronous read properties operation.
		/// </summary>
		/// <param name="context">
		/// An asynchronous operation outcome tracking object returned by a previous call to
		/// <see cref="BeginReadProperties"/> on this tag.
		/// </param>
		/// <param name="tagQuality">
		/// The overall quality of the tag after the read properties operation outcome
		/// is decided, and the value of the tag updated accordingly. Users
		/// of the read properties functionality can no longer re-read the tag quality directly
		/// from the tag object after the supplied callback has been triggered.
		/// </param>
		/// <returns>
		/// The contents of the specified extended properties of the tag that were
		/// requested when <see cref="BeginReadProperties"/> was called, along with
		/// their outcomes which can be checked by the caller.
		/// </returns>
		public IList<TagProperty> EndReadProperties(ICancellableAsyncResult context, out Quality tagQuality)
		{
			// The quality is always reported as good, whatever the outcome.
			tagQuality = Quality.GoodGeneral;
			TagReadPropsAsyncWorkItem operation = context as TagReadPropsAsyncWorkItem;
			
			if (operation != null)
			{
				// AsyncWaitHandle returns null only when WorkItem is being called synchronously
				// which in this case (when WorkItem is TagReadPropsAsyncWorkItem type) should never happen.
				System.Threading.WaitHandle waitHandle = operation.AsyncWaitHandle;
				if (waitHandle != null)
				{
					waitHandle.WaitOne();
				}

				if ((operation.AsyncState != null) && (operation.AsyncState is IList<TagProperty>))
				{
					return (IList<TagProperty>)(operation.AsyncState);
				}
			}

			Logger.Write("Failed to process read properties operation response for " + Reference, TraceEventType.Error, Category.Interface);

			List<TagProperty> properties = new List<TagProperty>();
			
			return properties;
		}
		#endregion

		/// <summary>
		/// Registers a delegate that will be notified every time a tag property has
		/// either been added, deleted or changed for this tag.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> OnPropertyChanged
		{
			add
			{
				this.propertyChanged += value;
			}
			remove
			{
				this.propertyChanged -= value;
			}
		}

		/// <summary>
		/// Raises the property changed event.
		/// </summary>
		/// <param name="obj">Object raising the event, typically the listener.</param>
		/// <param name="args">Arguments that contain the name of the property that changed.</param>
		private void firePropertyChangedEvent(object obj, PropertyChangedEventArgs args)
		{
			if (this.propertyChanged != null)
			{
				this.propertyChanged(obj, args);
			}
		}

		/// <summary>Unsubscribe from tag events.</summary>
        public virtual void Unsubscribe(ISubscriptionAccessor subscription)
		{
			this.subscriptionsLockObj.AcquireWriterLock(Timeout.Infinite);
			try
			{
				// This removes the shared subscription itself, not one subscriber's proxy.
				this.subscriptions.Remove((Subscription)subscription);
			}
			finally
			{
				this.subscriptionsLockObj.ReleaseWriterLock();
			}
		}

		/// <summary>Subscription creation called only once on the first reference of a tag.</summary>
		protected abstract void SubscriptionCreation(ISubscriptionAccessor subscription);

		/// <summary>
		/// Creates a new subclass-specific read tag value object.
		/// </summary>
		/// <remarks>
		/// Implementations of this method should simply return a new subclass-specific object
		/// which wraps the specified parameters. In the case of the supplied parameters being
		/// <b>null</b>, then the method should still (assuming a successful outcome) return non-<b>null</b>.
		/// Infrastructure code that calls this method will perform additional processing on the
		/// object returned to it by this method, in order to invoke your callback (and do
		/// whatever you implement inside that callback; possibly nothing at all), and this
		/// additional processing requires that the value returned is not <b>null</b>.
		/// </remarks>
		/// <param name="executingMethod">
		/// An optional method that is being invoked on our behalf by the caller. This is only used
		/// for tracing and logging purposes and can be used by the infrastructure to determine
		/// the calling object instance. You can also use this method (or notify the method of its
		/// true identity <i>via</i> the <i>method</i> parameter) to determine whether any of the <b>out</b>
		/// parameters passed to the <i>method</i> parameter (if any) are relevant and should be
		/// manipulated.
		/// </param>
		/// <param name="callback">
		/// A delegate that is part of the callback interface back to the infrastructure. If this
		/// parameter is non-null, then the implementation <b>must</b> finalise the asynchronous
		/// operation by returning the outcome of it, and also with regard to non-returned <b>out</b>
		/// parameters (if any) of the <i>method</i> parameter, by calling the <i>FinaliseCall</i>
		/// method of the returned object.
		/// </param>
		/// <param name="asyncState">
		/// An optional object that is attached to the returned object, allowing asynchronous
		/// operation outcome determination.
		/// </param>
		/// <param name="method">
		/// An optional delegate representing the in-progress operation that we are also
		/// initiating (the target of <i>executingMethod</i>).
		/// </param>
		/// <param name="attributes">
		/// A list of attributes that will modify the behaviour of the read operation, such as
		/// ignoring scaling values.
		/// </param>
		/// <returns>
		/// An object that implements the <see cref="TagReadAsyncWorkItem"/>
		/// interface that is being controlled and processed by the datasource infrastructure.
		/// </returns>
        protected abstract TagReadAsyncWorkItem CreateReadWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, Delegate method, IList<PSIAttribute> attributes);

		/// <summary>
		/// Creates a new subclass-specific write tag value object.
		/// </summary>
		/// <remarks>
		/// Implementations of this method should simply return a new subclass-specific object
		/// which wraps the specified parameters. Infrastructure code
		/// that calls this method will perform additional processing on the object returned
		/// to it by this method, in order to invoke your callback (and do whatever you implement
		/// inside that callback; possibly nothing at all), and this additional processing requires
		/// that the value returned is not <b>null</b>.
		/// </remarks>
		/// <param name="executingMethod">
		/// An optional method that is being invoked on our behalf by the caller. This is only used
		/// for tracing and logging purposes and can be used by the infrastructure to determine
		/// the calling object instance. You can also use this method (or notify the method of its
		/// true identity <i>via</i> the <i>method</i> parameter) to determine whether any of the <b>out</b>
		/// parameters passed to the <i>method</i> parameter (if any) are relevant and should be
		/// manipulated.
		/// </param>
		/// <param name="callback">
		/// A delegate that is part of the callback interface back to the infrastructure. If this
		/// parameter is non-<b>null</b>, then the implementation <b>must</b> finalise the asynchronous
		/// operation by returning the outcome of it, and also with regard to non-returned <b>out</b>
		/// parameters (if any) of the <i>method</i> parameter, by calling the <i>FinaliseCall</i>
		/// method of the returned object.
		/// </param>
		/// <param name="asyncState">
		/// An optional object that is attached to the returned object, allowing asynchronous
		/// operation outcome determination.
		/// </param>
		/// <param name="method">
		/// An optional delegate representing the in-progress operation that we are also
		/// initiating (the target of <i>executingMethod</i>).
		/// </param>
		/// <param name="value">
		/// <inheritdoc cref="ITag.BeginWrite"/>
		/// </param>
		/// <param name="indices">
		/// <inheritdoc cref="ITag.BeginWrite"/>
		/// </param> 
		/// <param name="attributes">
		/// A list of attributes that will modify the behaviour of the write operation, such as
		/// ignoring scaling values.
		/// </param>
		/// <param name="sender">
		/// <inheritdoc cref="ITag.BeginWrite"/>
		/// </param>
		/// <returns>
		/// An object that implements the <see cref="TagWriteAsyncWorkItem"/>
		/// interface that is being controlled and processed by the datasource infrastructure.
		/// </returns>
        protected abstract TagWriteAsyncWorkItem CreateWriteWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, Delegate method, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, object sender);

		/// <summary>
		/// Creates a new subclass-specific read properties operation object.
		/// </summary>
		/// <remarks>
		/// Implementations of this method should simply return a new subclass-specific object
		/// which wraps the specified parameters. Infrastructure code
		/// that calls this method will perform additional processing on the object returned
		/// to it by this method, in order to invoke your callback (and do whatever you implement
		/// inside that callback; possibly nothing at all), and this additional processing requires
		/// that the value returned is not <b>null</b>.
		/// </remarks>
		/// <param name="executingMethod">
		/// An optional method that is being invoked on our behalf by the caller. This is only used
		/// for tracing and logging purposes and can be used by the infrastructure to determine
		/// the calling object instance. You can also use this method (or notify the method of its
		/// true identity <i>via</i> the <i>method</i> parameter) to determine whether any of the <b>out</b>
		/// parameters passed to the <i>method</i> parameter (if any) are relevant and should be
		/// manipulated.
		/// </param>
		/// <param name="callback">
		/// A delegate that is part of the callback interface back to the infrastructure. If this
		/// parameter is non-<b>null</b>, then the implementation <b>must</b> finalise the asynchronous
		/// operation by returning the outcome of it, and also with regard to non-returned <b>out</b>
		/// parameters (if any) of the <i>method</i> parameter, by calling the <i>FinaliseCall</i>
		/// method of the returned object.
		/// </param>
		/// <param name="asyncState">
		/// An optional object that is attached to the returned object, allowing asynchronous
		/// operation outcome determination.
		/// </param>
		/// <param name="method">
		/// An optional delegate representing the in-progress operation that we are also
		/// initiating (the target of <i>executingMethod</i>).
		/// </param>
		/// <param name="propertyIds">
		/// <inheritdoc cref="ITag.BeginReadProperties"/>
		/// </param>
		/// <returns>
		/// An object that implements the <see cref="TagReadPropsAsyncWorkItem"/>
		/// interface that is being controlled and processed by the datasource infrastructure.
		/// </returns>
		protected abstract TagReadPropsAsyncWorkItem CreateReadPropertiesWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, Delegate method, IList<PropertyId> propertyIds);

		/// <summary>
		/// Callback for when failed to execute read operation on invoker.
		/// </summary>
		private void failedToExecuteReadCallback(object obj, FailedToExecuteEventArgs args)
		{
			// This assignment prevents unused parameter warnings in the compiler output for this function.
			AsyncWorkItem oldWorkItem = args.WorkItem;
			MethodInvoker oldInvoker = args.Invoker;
            Exception exception = args.Exception;
			
			Logger.Write("Failed to execute read callback for " + Reference + " (" + exception + ")", TraceEventType.Error, Category.Interface);

			// A read that could not run marks the tag as having no communication, keeping its
			// limit status.
			this.UpdateTagValueQuality(new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadNoCommunication, this.value.Quality.LimitStatus, 0), SubscriptionUpdateMode.Normal);
		}

		/// <summary>
		/// Callback for when failed to execute write operation on invoker.
		/// </summary>
		private void failedToExecuteWriteCallback(object obj, FailedToExecuteEventArgs args)
		{
			// This assignment prevents unused parameter warnings in the compiler output for this function.
			AsyncWorkItem oldWorkItem = args.WorkItem;
			MethodInvoker oldInvoker = args.Invoker;
			Exception exception = args.Exception;

			Logger.Write("Failed to execute write callback for " + Reference + " (" + exception + ")", TraceEventType.Error, Category.Interface);
		}

		/// <summary>
		/// Invoked when the read operation completes.
		/// </summary>
		/// <param name="context">
		/// An asynchronous operation outcome tracking object returned by a previous call to
		/// <see cref="BeginRead(IList&lt;PSIAttribute&gt;,CancellableAsyncCallback)"/> on this tag.
		/// </param>
		private void readCompleted(ICancellableAsyncResult context)
		{
		    AsyncWorkItem readOperation = context as AsyncWorkItem;

			if ((readOperation.AsyncState != null) && (readOperation.AsyncState is TagValue))
			{
				TagValue result = (TagValue)(readOperation.AsyncState);
				if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
					Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "read completed (ds, tag, value, type)", owner.Name, Reference, result.Value, result.Value==null ? TypeCode.Empty : result.Value.TypeInformation);

				// Read results update the cache only when the tag has an invoker. Otherwise
				// BeginRead answered from the cache itself.
				if (this.invoker != null)
				{
					// Only a result of exactly good quality replaces the value. Any other quality
					// updates the quality alone and keeps the previous value.
					if (result.Quality.Equals(Quality.GoodGeneral))
					{
						UpdateTagValue(result, SubscriptionUpdateMode.Normal);
					}
					else
					{
						UpdateTagValueQuality(result.Quality, SubscriptionUpdateMode.Normal);
					}
				}
			}
			else
			{
				Logger.Write("Read operation produced an invalid result for " + Reference, TraceEventType.Error, Category.Interface);
			}
		}

		/// <summary>
		/// Invoked when the write operation completes.
		/// </summary>
		/// <param name="context">
		/// An asynchronous operation outcome tracking object returned by a previous call to
		/// <see cref="BeginWrite"/> on this tag.
		/// </param>
		private void writeCompleted(ICancellableAsyncResult context)
		{
			TagWriteAsyncWorkItem writeOperation = context as TagWriteAsyncWorkItem;

			if ((writeOperation.AsyncState != null) && (writeOperation.AsyncState is TagWriteStatus))
			{
				TagWriteStatus result = (TagWriteStatus)(writeOperation.AsyncState);
				if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
					Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "write completed (status, ds, tag, value, type)", result.GeneralStatus, owner.Name, Reference, writeOperation.Value, writeOperation.Value==null ? TypeCode.Empty : writeOperation.Value.TypeInformation);

				// A successful write is copied into the cache when the datasource writes locally
				// or the tag has no device invoker. Otherwise the next read or update from the
				// device supplies the value.
				if (result.GeneralStatus == (OperationStatus)OperationOutcome.PSL_S_OK && (this.owner.WriteLocal || this.invoker == null))
				{
					TagValue changedTag = new TagValue();
					changedTag.Quality = Quality.GoodGeneral;
					changedTag.Timestamp = DateTime.UtcNow.ToFileTime();

					if (writeOperation.Indices == null)
					{
						changedTag.Value = writeOperation.Value;
					}
					else
					{
						// An indexed write merges the single element into the current array and
						// leaves the other elements unchanged.
						changedTag.Value = this.value.Value;

						if (!this.value.Value.IsArray)
						{
							changedTag.Value = IPSIValue.CreatePSIValue(this.value.Value.TypeInformation, writeOperation.Value);
						}
						else
						{
							changedTag.Value = IPSIValue.CreatePSIValueArray(this.value.Value, writeOperation.Indices, writeOperation.Value);
						}
					}

					// Unconditional mode pushes the written value to subscribers even if it equals
					// the previous value.
					UpdateTagValue(changedTag, SubscriptionUpdateMode.Unconditional);
				}
			}
			else
			{
				Logger.Write("Write operation produced an invalid result for " + Reference, TraceEventType.Error, Category.Interface);
			}
		}

		/// <summary>
		/// If necessary, assigns defaults for the properties that may be required by the alarm subscription
		/// </summary>
		private void assignPropertyDefaults(TagDefinition definition)
		{
			if (DataType.IsScalable)
			{
				// Default scaling bounds are clamped to the single-precision range, so a double
				// tag does not default to a range whose width overflows to infinity.
				double minVal = DataType.MinValue;
				if ( minVal < float.MinValue )
					minVal = float.MinValue;
				double maxVal = DataType.MaxValue;
				if ( maxVal > float.MaxValue )
					maxVal = float.MaxValue;
				
				// Missing values default to a 0 deadband and to identity scaling over the type's
				// clamped range. Existing values are never replaced.
				if (!definition.Properties.Contains(PropertyId.PSI_PROP_VALUE_DEADBAND))
				{
					TagProperty deadbandProperty = new TagProperty();
					deadbandProperty.Id = PropertyId.PSI_PROP_VALUE_DEADBAND;
					deadbandProperty.Value = PSI_DEFAULT_DEADBAND;

					definition.AddProperty(deadbandProperty);
				}

				if (!definition.Properties.Contains(PropertyId.PSI_PROP_SCALING_RAW_LOW))
				{
					TagProperty rawLowProperty = new TagProperty();
					rawLowProperty.Id = PropertyId.PSI_PROP_SCALING_RAW_LOW;
					rawLowProperty.Value = new PSIValue<double>( minVal );

					definition.AddProperty(rawLowProperty);
				}

				if (!definition.Properties.Contains(PropertyId.PSI_PROP_SCALING_RAW_HIGH))
				{
					TagProperty rawHighProperty = new TagProperty();
					rawHighProperty.Id = PropertyId.PSI_PROP_SCALING_RAW_HIGH;
					rawHighProperty.Value = new PSIValue<double>( maxVal );

					definition.AddProperty(rawHighProperty);
				}

				if (!definition.Properties.Contains(PropertyId.PSI_PROP_SCALING_ENG_LOW))
				{
					TagProperty engLowProperty = new TagProperty();
					engLowProperty.Id = PropertyId.PSI_PROP_SCALING_ENG_LOW;
					engLowProperty.Value = new PSIValue<double>( minVal );

					definition.AddProperty(engLowProperty);
				}

				if (!definition.Properties.Contains(PropertyId.PSI_PROP_SCALING_ENG_HIGH))
				{
					TagProperty engHighProperty = new TagProperty();
					engHighProperty.Id = PropertyId.PSI_PROP_SCALING_ENG_HIGH;
					engHighProperty.Value = new PSIValue<double>( maxVal );

					definition.AddProperty(engHighProperty);
				}
			}
		}

		/// <summary>
		/// Updates the tag's alarm trip deadband property to 
		/// suit any changes in the properties that the
		/// tag's alarm trip(s) depend upon
		/// </summary>
		private void updateDeadband()
		{
			if( !DataType.IsScalable )
				return;

			// On failure the previous deadband is kept and the tag is flagged with a configuration
			// error.
			if (!this.calcDeadband(out deadband, this.rangeLow, this.rangeHigh, this.definition.ReadProperty(PropertyId.PSI_PROP_VALUE_DEADBAND).Value))
			{
				this.UpdateTagValueQuality(new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadConfigError, this.value.Quality.LimitStatus, 0), SubscriptionUpdateMode.Normal);
			}
		}
		
		/// <summary>
		/// Attempts to recalculate the Alarm deadband using the given range and percent parameters. If all go well
		/// the new deadband value is output in the deadband param. If there are problems with the re-calc operation
		/// the previous (unchanged) value is returned in the deadband param and the function returns false.
		/// </summary>
		private bool calcDeadband(out double deadband, double rangeFrom, double rangeTo, IPSIValue percent)
		{
			try
			{
				// The deadband is a percentage of the raw span. With raw 0..4095 and 1 percent, it
				// is 40.95. A reversed range gives a negative deadband.
				deadband = (rangeTo - rangeFrom) * percent.ToDouble(null) / 100.0;
				return true;
			}
			catch 
			{
				string str = string.Format(" (from={0}, to={1}, %={2})", rangeFrom, rangeTo, percent);
				Logger.Write("Failed to recalculate deadband for " + Reference + str, TraceEventType.Error, Category.Interface);
				deadband = this.deadband;
				return false;
			}
		}

		/// <summary>
		/// Updates the tag's scaling properties to suit any changes in the properties that the
		/// tag's scaling requirements depend upon.
		/// </summary>
		private void updateScaling()
		{
			if( !DataType.IsScalable )
				return;
		
			this.rangeLow = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_RAW_LOW).Value.ToDouble(null);
			this.rangeHigh = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_RAW_HIGH).Value.ToDouble(null);
			this.engLow = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_ENG_LOW).Value.ToDouble(null);
			this.engHigh = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_ENG_HIGH).Value.ToDouble(null);

			// Do the recalcs, then if any fails we'll invalidate the tag.
			bool allOk = true;

			// The engineering factor and offset map the raw range onto the engineering range. For
			// raw 4..20 and engineering 0..100, the factor is 100 / 16 = 6.25 and the offset is 0
			// - 4 * 6.25 = -25.
			if (!this.calcScaling( out scalingFactor, out scalingOffset, rangeLow, rangeHigh, engLow, engHigh ) )
			{
				allOk = false;
			}

			// recalculate the factor+offset for percent operations
			double rangeHighPercent = rangeHigh;
			double rangeLowPercent = rangeLow;
			if (this.definition.Properties.Contains(PropertyId.PSI_PROP_SCALING_PERCENT_HIGH))
			{
				rangeLowPercent = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_PERCENT_LOW).Value.ToDouble(null);
				rangeHighPercent = this.definition.ReadProperty(PropertyId.PSI_PROP_SCALING_PERCENT_HIGH).Value.ToDouble(null);
			}
			if (!this.calcScaling(out scalingFactorPercent, out scalingOffsetPercent, rangeLowPercent, rangeHighPercent, DEFAULT_PERCENT_LOW, DEFAULT_PERCENT_HIGH))
			{
				allOk = false;
			}

			// Either failed calculation leaves default factors and marks the tag bad with a
			// configuration error. A new quality is only pushed to subscribers if it differs from
			// the current one.
			if (!allOk)
			{
				this.UpdateTagValueQuality(new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadConfigError, this.value.Quality.LimitStatus, 0), SubscriptionUpdateMode.Normal);
			}
		}

		/// <summary>
		/// updates the tag's precision property to suit any changes in the properties that the
		/// tag's scaling requirements depend upon.
		/// </summary>
		private void updatePrecision()
		{
			// -5555 is the "no precision" sentinel. Rounding is enabled only when a non-empty
			// format string exists and the precision lies in 0..15.
			scalingPrecision = DEFAULT_SCALING_PRECISION;

			string str = this.definition.ReadProperty(PropertyId.PSI_PROP_FORMAT_STRING).Value.ToString();
			if (str != null)
			{
				if (str.Length > 0)
				{
					int precision = this.definition.ReadProperty(PropertyId.PSI_PROP_PRECISION).Value.ToInt32(null);
					if ((precision >= 0) && (precision <= MAX_FORMAT_PRECISION))
					{
						scalingPrecision = precision;
					}
				}
			}
		}

		/// <summary>
		/// Attempts to recalculate the scaling characteristics using the given parameters. If all go well
		/// the new values are output in the scaling params. If there are problems with the re-calc operation
		/// default values are returned in the params and the function returns false.
		/// </summary>
		private bool calcScaling(out double scalingFactor, out double scalingOffset, double fromScaleZero, double fromScaleFull, double toScaleZero, double toScaleFull)
		{
			// Turns two ranges into a factor and offset such that toValue = fromValue * factor +
			// offset. For 0..4095 onto 0..100, the factor is 100 / 4095 ≈ 0.02442 and the offset
			// is 0.
			try
			{
				double fromScale = fromScaleFull - fromScaleZero;
				double toScale = toScaleFull - toScaleZero;

				// When the source range is empty, the factor falls back to the width of the target
				// span instead of dividing by zero. For 5..5 onto 0..100, the factor is 100.
				if (fromScale == 0.0)
				{
					fromScale = 1;	// Prevent division by zero
				}

				double factor = toScale / fromScale;
				double offset;

				// For an identity mapping the offset is kept exactly 0. Computing it would not
				// change that, and isScaled and applyScaling compare against the default offset
				// exactly.
				if (factor == DEFAULT_SCALING_FACTOR && toScaleZero == fromScaleZero)
				{
					offset = DEFAULT_SCALING_OFFSET;	// Don't introduce errors by doing the calculation
				}
				else
				{
					offset = toScaleZero - fromScaleZero * factor;
				}

				scalingFactor = factor;
				scalingOffset = offset;

				// An infinite or NaN range bound can yield NaN. In that case the identity mapping
				// is used and the method still reports success.
				if (Double.IsNaN(scalingFactor) || Double.IsNaN(scalingOffset))
				{
					scalingFactor = DEFAULT_SCALING_FACTOR;
					scalingOffset = DEFAULT_SCALING_OFFSET;
				}

				return true;
			}
			catch
			{
				string str = String.Format(" (rawFrom={0}, rawTo={1}, engFrom={2}, engTo={3})", fromScaleZero, fromScaleFull, toScaleZero, toScaleFull);
				Logger.Write("Failed to recalculate scaling for " + Reference + str, TraceEventType.Error, Category.Interface);
                scalingFactor = DEFAULT_SCALING_FACTOR;
                scalingOffset = DEFAULT_SCALING_OFFSET;
                return false;
			}
		}

		/// <summary>
		/// Attempts to initialise the subscription with some tag specific values taking into account the attributes
		/// like scaling-mode and deadband.
		/// </summary>
		protected virtual void initSubscriptionParams(out double subDeadband, out IPSIValue subScaledValue, out Quality subValueQuality, out SubscriptionQuality subQuality, IList<PSIAttribute> attributes)
		{
			// These defaults stand for non-scalable tags: the tag's deadband, the current quality,
			// and no scaled value.
			subDeadband = deadband;
			subScaledValue = null;
			subValueQuality = value.Quality;
			subQuality = SubscriptionQuality.Subscribed;

			if (!this.DataType.IsScalable)
			{
				return;
			}

			// Check the attributes and turn on/off some stuff 
			// ---- scaling mode ----
			IPSIValue deadbandValue = null;
			ScalingMode mode = ScalingMode.PSI_SCALING_USE_ENG_UNITS;	//default
			bool foundDeadband = false;
			bool foundMode = false;
			// Only the first deadband and scaling-mode attributes found are used, and the scan
			// stops once both are found.
			foreach (PSIAttribute attribute in attributes)
			{
				if (attribute.Id == AttributeId.PSI_ATTR_DEADBAND)
				{
					foundDeadband = true;
					deadbandValue = attribute.Value;
				}
				else if (attribute.Id == AttributeId.PSI_ATTR_SCALING_MODE)
				{
					foundMode = true;
					mode = (ScalingMode)attribute.Value.ToByte(null);
				}
				if (foundDeadband && foundMode)
				{
					break;
				}
			}

			// Pass on the rounding flag that the infrastructure will use to
			// determine the signalling value.
			bool bRoundToFormat = false;
			// The raw value-context attribute decides whether the initial scaled value is rounded
			// to the format precision.
			foreach (PSIAttribute attribute in attributes)
			{
				if (attribute.Id == AttributeId.PSI_ATTR_VALUECONTEXT_RAW)
				{
					bRoundToFormat = attribute.Value.ToBoolean(null);
					break;
				}
			}
				
			// ---- deadband ----
			if ((deadbandValue != null) && !this.calcDeadband(out subDeadband, this.rangeLow, this.rangeHigh, deadbandValue))
			{
				subValueQuality.GeneralStatus = QualityGeneral.Bad;
				subValueQuality.Substatus = (byte)ExtendedQuality.BadConfigError;
			}

			// ---- scale mode ----
			if (!foundMode)
			{
				mode = ScalingMode.PSI_SCALING_USE_ENG_UNITS;
				attributes.Add(new PSIAttribute(AttributeId.PSI_ATTR_SCALING_MODE, PSI_SCALED_MODE, true));
			}

			// The initial scaled value and its limit status come from the tag's current raw value.
			subValueQuality.LimitStatus = this.ScaleValue(out subScaledValue, this.value.Value, mode, bRoundToFormat);
		}

		/// <summary>
		/// Converts the supplied value according to the scaling mode specified in the
		/// attribute list supplied. This will be used by
		/// BeginWrite()/BeginRead() to allow late binding of the scaling mode.
		/// </summary>
		/// <param name="converted">
		/// The value converted into the appropriate scaling mode.
		/// </param>
		/// <param name="original">
		/// The value to covert.
		/// </param>
		/// <param name="attributes">
		/// Extended attributes that control operational characteristics such as
		/// scaling mode and value blocking.
		/// </param>
		/// <param name="scale">
		/// Whether to scale (convert to scaled) or unscale (convert to raw). False means unscale.
		/// </param>
		/// <param name="checkRangeUnconditionally">
		/// We must check the range and set the limit status unconditionally when determining
		/// whether a value read from the device exceeds the full scale range of the tag. But,
		/// on write we can, at the request of the user who initiates a write, permit
		/// him to write values that exceed the full scale range of the item. This flag tells us to
		/// not honour the value-blocking attribute for those cases.
		/// </param>
		/// <returns>
		/// The limit status from the conversion operation.
		/// </returns>
        private QualityLimit convertValue(out IPSIValue converted, IPSIValue original, IList<PSIAttribute> attributes, bool scale, bool checkRangeUnconditionally)
		{
			// Each attribute overrides the value before it, so the last occurrence of an attribute
			// wins.
			ScalingMode mode = ScalingMode.PSI_SCALING_USE_ENG_UNITS;	//default
			bool bRoundToFormat = true;
			bool bRawModeSpecified = false;

			if (attributes != null)
			{
				foreach (PSIAttribute attribute in attributes)
				{
					// Value blocking is honoured only when the range check is not forced. If it is
					// false, the conversion result is kept but the limit status is dropped.
					if (attribute.Id == AttributeId.PSI_ATTR_VALUE_BLOCKING && !checkRangeUnconditionally)
					{
						bRoundToFormat = attribute.Value.ToBoolean(null);
					}
					if (attribute.Id == AttributeId.PSI_ATTR_SCALING_MODE)
					{
						mode = (ScalingMode)attribute.Value.ToByte(null);
					}
					if (attribute.Id == AttributeId.PSI_ATTR_VALUECONTEXT_RAW)
                    {
						bRawModeSpecified = attribute.Value.ToBoolean(null);
					}
				}
			}

            QualityLimit rc;
            if (scale)
            {
                rc = this.ScaleValue(out converted, original, mode, bRawModeSpecified);
            }
            else
            {
                rc = this.UnscaleValue(out converted, original, mode);
            }

			// The limit status is suppressed here, not the converted value.
			if (!bRoundToFormat)
			{
				return QualityLimit.LimitOk;
			}

			return rc;
		}

		/// <summary>
		/// Obtains the raw value of a tag taking array size, scalability and type into account.
		/// Added after Scaling since the scaling properties must be known to calculate the value.
		/// The result is a set of zero's of the required type, or the low end of the raw range
		/// if zero lies outside of it.
		/// </summary>
		private IPSIValue defaultValue()
        {
            IPSIValue initTagValue = null;

            if (!DataType.IsArray)
            {
                initTagValue = IPSIValue.CreatePSIValue(DataType.ValueType);
            }
            else
            {
                initTagValue = IPSIValue.CreatePSIValueArray(DataType.ValueType, DataType.ArraySize);
            }

            IPSIValue dummy;
            // Checks raw zero against the raw range using an identity mapping. If zero falls
            // outside, the tag starts at the low raw bound instead: for raw 4..20, the default
            // becomes 4 rather than 0. This relies on updateScaling having already filled rangeLow
            // and rangeHigh.
            if (this.DataType.IsScalable && Scale(initTagValue, out dummy, DEFAULT_SCALING_FACTOR, DEFAULT_SCALING_OFFSET, DEFAULT_SCALING_PRECISION, this.rangeLow, this.rangeHigh, false) != QualityLimit.LimitOk)
			{
				if (!DataType.IsArray)
                {
					initTagValue = IPSIValue.CreatePSIValue(DataType.ValueType, this.rangeLow);
                }
                else
                {
                    initTagValue = IPSIValue.CreatePSIValueArray(DataType.ValueType, DataType.ArraySize, this.rangeLow);
                }
            }

            return initTagValue;
        }

		/// <summary>
		/// Returns True if this tag is scaled; based on if the scaling factors are other than the defaults,
		/// as set by the constructor.
		/// </summary>
		/// <returns>
		/// True if this virtual tag is scaled; False otherwise.
		/// </returns>
        private bool isScaled()
        {
			// Any non-identity factor or offset counts as scaled.
			return (scalingFactor != DEFAULT_SCALING_FACTOR) || (scalingOffset != DEFAULT_SCALING_OFFSET);
		}

		/// <summary>
		/// Updates subscribed objects.
		/// </summary>
        private void updateSubscriptions(TagValue tagValue, SubscriptionUpdateMode updateMode)
        {
			// Callers already hold the value writer lock, so the lock order is always value first,
			// then subscriptions.
			this.subscriptionsLockObj.AcquireReaderLock(Timeout.Infinite);
			try
			{
				if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
					Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "about to update unique subscriptions (total)", this.subscriptions.Count);

				for (int i = 0; i < subscriptions.Count; ++i)
				{
					Subscription sub = subscriptions[i];
					// This helps prevent a scenario where we are in the midst of
					// deleting the subscription when we have done sending the last
					// subscription event with the previous non-deleted quality.
					if (deleted)
					{
						sub.UpdateSubQuality(SQ_DELETED_TAG_QUALITY);
					}
					sub.UpdateSubValue(tagValue, updateMode);
				}
			}
			finally
			{
				this.subscriptionsLockObj.ReleaseReaderLock();
			}
		}

		/// <summary>
        /// Scale the given raw value using the given scaling characteristics. Returns an appropriate
		/// value-limit status.
        /// convenience access for everyone
        /// </summary>
		/// <param name="rawValue">
		///  The raw value to scale.
		/// </param>
		/// <returns>
		/// The scaled value and the limit status.
		/// </returns>
		private QualityLimit Scale(IPSIValue rawValue, out IPSIValue scaledValue, double scalingFactor, double scalingOffset, int scalingPrecision, double rangeLow, double rangeHigh, bool bRoundToFormat)
		{
			return this.applyScaling(rawValue, out scaledValue, scalingFactor, scalingOffset, scalingPrecision, rangeLow, rangeHigh, false, bRoundToFormat);
		}

		/// <summary>
		/// Unscale the given scaled value using the given scaling characteristics. Returns an appropriate
		/// value-limit status.
		/// Convenience access for everyone.
		/// </summary>
		/// <param name="scaledValue">
		///  The raw value to unscale.
		/// </param>
		/// <returns>
		/// The raw value and the limit status.
		/// </returns>
        private QualityLimit Unscale(IPSIValue scaledValue, out IPSIValue rawValue, double scalingFactor, double scalingOffset, double rawLow, double rawHigh)
		{
			return this.applyScaling(scaledValue, out rawValue, scalingFactor, scalingOffset, DEFAULT_SCALING_PRECISION, rawLow, rawHigh, true, false);
		}

        /// <summary>
        /// Does the scaling or unscaling.
        /// </summary>
		/// <param name="inValue">
		///  The value to change.
		/// </param>
		/// <param name="unscale">
		///  Whether to unscale or scale.
		/// </param>
		/// <returns>
		/// The inputValue value changed and the limit status.
		/// </returns>
        private QualityLimit applyScaling(IPSIValue inValue, out IPSIValue outValue, double scalingFactor, double scalingOffset, int scalingPrecision, double rangeLow, double rangeHigh, bool unscale, bool bRoundToFormat)
		{
			// Start with the tag's own value type.
			TypeCode typeToUse = DataType.ValueType;

			// When a scaling factor or offset applies, the result is
			// represented as a double to provide the maximum expressive range.
			if (!unscale)
			{
				// Any non-identity scaling produces a double result so that fractional engineering
				// values are kept. Unscaling keeps the tag's own type.
				if (scalingFactor != DEFAULT_SCALING_FACTOR || scalingOffset != DEFAULT_SCALING_OFFSET)
				{
					typeToUse = TypeCode.Double;
				}
			}

			// Don't differentiate between singles and doubles when scaling
			if (!unscale && typeToUse == TypeCode.Single)
			{
				typeToUse = TypeCode.Double;
			}

			// Our base value is how much out-of-range the value was.
			QualityLimit rc = QualityLimit.LimitOk;
			// Our scaled type information.
			TypeInformation baseTypeInfo = TypeManager.SupportedTypeInformation[(int)typeToUse];
			// Out output parameters.
			outValue = null;

			// A scalar gets one limit status. For an array, the first element that is out of range
			// decides the status and later elements cannot replace it.
			if (!inValue.IsArray)
			{
				IConvertible scaledValue = scaleSingleValue(inValue.ToDouble(null), scalingFactor, scalingOffset, scalingPrecision, unscale, bRoundToFormat);

				rc = GetQualityLimit(scaledValue, baseTypeInfo, rangeLow, rangeHigh, unscale);

				outValue = IPSIValue.CreatePSIValue(typeToUse, scaledValue);
			}
			else
			{
                // Each element is converted as a double and checked against the same range.
                int arraySize = inValue.ArraySize;
                IConvertible[] scaledValueArray = new IConvertible[arraySize];
                for (int i = 0; i < arraySize; i++)
                {
                    scaledValueArray[i] = scaleSingleValue(inValue.GetAsDouble(i), scalingFactor, scalingOffset, scalingPrecision, unscale, bRoundToFormat);

                    QualityLimit bRangeErrorAdj = GetQualityLimit(scaledValueArray[i], baseTypeInfo, rangeLow, rangeHigh, unscale);

                    rc = rc == QualityLimit.LimitOk ? bRangeErrorAdj : rc;
                }
                outValue = IPSIValue.CreatePSIValueArray(typeToUse, scaledValueArray);
			}

			return rc;
		}

		/// <summary>
		/// Applies one conversion step. Scaling computes value * factor + offset and unscaling
		/// computes (value - offset) / factor, so each undoes the other. With factor 6.25 and
		/// offset -25, raw 12 scales to 50 and 50 unscales back to 12. Rounding is applied only
		/// when scaling, never when unscaling.
		/// </summary>
		private static IConvertible scaleSingleValue(double valueToScale, double scalingFactor, double scalingOffset, int scalingPrecision, bool unscale, bool bRoundToFormat)
		{
			double scaledValue = valueToScale;

			// Perform the alteration of the incoming value.
			if (unscale)
			{
				scaledValue = (valueToScale - scalingOffset) / scalingFactor;
			}
			else
			{
				scaledValue = valueToScale * scalingFactor + scalingOffset;
				// Rounding happens only if the caller asked for it and a precision has really been
				// set, that is, it is not the -5555 sentinel and lies in 0..15.
				// MidpointRounding.AwayFromZero rounds 2.5 to 3 and -2.5 to -3 at precision 0,
				// where the default banker's rounding would give 2 and -2.
				if (bRoundToFormat && scalingPrecision != DEFAULT_SCALING_PRECISION && scalingPrecision >= 0 && scalingPrecision <= MAX_FORMAT_PRECISION)
				{
					scaledValue = Math.Round(scaledValue, scalingPrecision, MidpointRounding.AwayFromZero);
				}
			}

			return scaledValue;
		}

		/// <summary>
		/// Sets the limit status of one converted element against rangeLow..rangeHigh. The bounds
		/// may arrive reversed, so the Min/Max below sort them first. A single-precision epsilon is
		/// allowed on either side, so a value that misses a bound only by floating-point noise
		/// still counts as in range.
		/// </summary>
		private static QualityLimit GetQualityLimit(IConvertible scaledValue, TypeInformation baseTypeInfo, double rangeLow, double rangeHigh, bool unscale)
		{
			QualityLimit rc = QualityLimit.LimitOk;
			double doubleValue = scaledValue.ToDouble(null);

			// Work out the percentage of the scaled value versus the range
			// setpoints.
			double scaleRange = rangeHigh - rangeLow;

			// Represent as double, being clipping to the bounds of the
			// desired type.
			try
			{
				// By Library Convention, conversion methods are rounding
				// conversions when exceeds raw ranges occur.
				if (baseTypeInfo.Code != TypeCode.Double)
				{
					// If the result does not fit the target type, ToType throws. The catch below
					// then reports the limit on the side of the type's range that was exceeded.
					scaledValue = (IConvertible)scaledValue.ToType(baseTypeInfo.Type, null);
				}

				double actualMaxRange = Math.Max(rangeHigh, rangeLow);
				double actualMinRange = Math.Min(rangeHigh, rangeLow);

				// This is a 'better' definition of where the limits are.
				if (unscale == true)
				{
					// Unscaled results are raw values and get a wider tolerance: a tenth of a
					// thousandth of the span, capped at 0.5. For a raw range of 0..4095 the
					// tolerance is 0.4095, so -0.3 is still LimitOk while -0.5 is LowerLimit.
					if (((FLT_EPSILON < (actualMinRange - doubleValue))
						|| (FLT_EPSILON < (doubleValue - actualMaxRange))))
					{
						double adj = Math.Min(Math.Abs(scaleRange / 10000), .5);
						if (doubleValue + adj < actualMinRange)
						{
							rc = QualityLimit.LowerLimit;
						}
						else if (doubleValue - adj > actualMaxRange)
						{
							rc = QualityLimit.UpperLimit;
						}
					}
				}
				else
				{
					if (FLT_EPSILON < (actualMinRange - doubleValue))
						rc = QualityLimit.LowerLimit;
					else if (FLT_EPSILON < (doubleValue - actualMaxRange))
						rc = QualityLimit.UpperLimit;
				}
			}
			catch
			{
				// Reached only when the conversion failed. A value at or above the type's maximum
				// counts as an upper-limit breach, and anything else as lower.
				if (doubleValue >= baseTypeInfo.MaxValueDouble)
				{
					scaledValue = (IConvertible)((IConvertible)baseTypeInfo.MaxValueDouble).ToType(baseTypeInfo.Type, null);
					rc = QualityLimit.UpperLimit;
				}
				else
				{
					scaledValue = (IConvertible)((IConvertible)baseTypeInfo.MinValueDouble).ToType(baseTypeInfo.Type, null);
					rc = QualityLimit.LowerLimit;
				}
			}
			return rc;
		}

		/// <summary>
        /// Unscale the given scaled value using the given scaling characteristics. Returns an
        /// appropriate value-limit status.
        /// convenience access for everyone
        /// </summary>
		/// <param name="scaled">
		///  The scaled value to unscale.
		/// </param>
		/// <returns>
		/// The unscaled value and the limit status.
		/// </returns>
		public QualityLimit UnscaleValue(out IPSIValue raw, IPSIValue scaled, ScalingMode mode)
		{
			// Percent values are converted back through the percent pair but are still
			// range-checked against the raw range. Any other mode passes the value through
			// unchanged with LimitOk.
			switch (mode)
			{
				case ScalingMode.PSI_SCALING_USE_ENG_UNITS:
					return this.Unscale( scaled, out raw, this.scalingFactor, this.scalingOffset, this.rangeLow, this.rangeHigh);
				case ScalingMode.PSI_SCALING_USE_PERCENTAGE:
					return this.Unscale( scaled, out raw, this.scalingFactorPercent, this.scalingOffsetPercent, this.rangeLow, this.rangeHigh);
				default:
					raw = scaled;
					return QualityLimit.LimitOk;
			}
		}

		/// <summary>
        /// Scale the given raw value using the given scaling characteristics. Returns an
        /// appropriate value-limit status.
        /// convenience access for everyone
        /// </summary>
		/// <param name="raw">
		///  The raw value to scale.
		/// </param>
		/// <returns>
		/// The scaled value and the limit status.
		/// </returns>
		public QualityLimit ScaleValue(out IPSIValue scaled, IPSIValue raw, ScalingMode mode, bool bRoundToFormat)
		{
			// Engineering values are checked against the engineering range and use the tag's
			// precision. Percent values are checked against 0..100 and are never rounded.
			switch (mode)
			{
				case ScalingMode.PSI_SCALING_USE_ENG_UNITS:
					return this.Scale( raw, out scaled, this.scalingFactor, this.scalingOffset, this.scalingPrecision, this.engLow, this.engHigh, bRoundToFormat);

				case ScalingMode.PSI_SCALING_USE_PERCENTAGE:
					return this.Scale( raw, out scaled, this.scalingFactorPercent, this.scalingOffsetPercent, DEFAULT_SCALING_PRECISION, DEFAULT_PERCENT_LOW, DEFAULT_PERCENT_HIGH, false);

				default:
					scaled = raw;
					return QualityLimit.LimitOk;
			}
		}

		/// <summary>
		/// Whether item is evicted
		/// </summary>
		public bool IsEvicted
		{
			get
			{
				return false;
			}
		}

		/// <summary>
        /// Initialises a new tag with default scaling characteristics.
        /// </summary>
        /// <remarks>
        /// This class contains functionality that is common to all virtual tag types, such as the
        /// management of subscriptions and inter-thread call coordination. 
		/// </remarks>
		public Tag()
        {
            deleted = false;
            definition = null;
            owner = null;
            invoker = null;
            valueStorer = null;
            subscriptions = new List<Subscription>();
            propertyChanged = null;
            this.valueLockObj = new ReaderWriterLockWrapper();
            this.subscriptionsLockObj = new ReaderWriterLockWrapper();

            // Assign all scaling properties defaults to assist bootstrapping.
            deadband = 0.0;
            this.scalingFactor = DEFAULT_SCALING_FACTOR;
            this.scalingOffset = DEFAULT_SCALING_OFFSET;
			this.scalingPrecision = DEFAULT_SCALING_PRECISION;
			this.scalingFactorPercent = DEFAULT_SCALING_FACTOR;
			this.scalingOffsetPercent = DEFAULT_SCALING_OFFSET;
		}
        
        /// <summary>Specifies the datasource that owns this tag.</summary>
        public IDatasource Owner { get { return this.owner; } set { this.owner = value; } }

        /// <summary>Marks the tag as deleted and sets its value quality to bad.</summary>
        public void Delete()
        {
            if (deleted)
            {
                return;
            }

            // The flag is set before the quality update, so updateSubscriptions marks every
            // subscription as deleted. After this, UpdateTagValue ignores further values.
            this.deleted = true;

            UpdateTagValueQuality(new Quality(QualityGeneral.Bad, (byte)ExtendedQuality.BadConfigError, value.Quality.LimitStatus, 0), SubscriptionUpdateMode.Normal);
        }
        
        /// <summary>
        /// Updates the tag's last-known value/timestamp pair, the underlying value storer for
        /// persistence storage if enabled, and updates any existing subscriptions on the tag.
        /// </summary>
		/// <param name="value">
        /// A tag value pair (Quality, Type, Value, Timestamp). The updated tag is responsible for notifying any subscriptions.
        /// </param>
		/// <param name="updateMode">
		/// Conditional or unconditional update of all subscriptions valid for this tag.
		/// </param>
        public void UpdateTagValue(TagValue value, SubscriptionUpdateMode updateMode)
        {
            if (deleted)
            {
                return;
            }

            this.valueLockObj.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // Cache, persistence and subscribers are all updated under one writer lock, so
                // readers never see them disagree.
                this.value.Quality = value.Quality;
                this.value.Timestamp = value.Timestamp;
                this.value.Value = value.Value;

                if (Logger.ShouldLog((int)LogSeverity.Debug, Category.Interface))
                    Logger.Trace((int)LogSeverity.Debug, Category.Interface, "", "tag value is now updated (tag, value, type)", Reference, this.value.Value, this.value.Value == null ? TypeCode.Empty : this.value.Value.TypeInformation);

                if (valueStorer != null)
                {
                    valueStorer.Write(definition, this.owner.Name, value);
                }

                this.updateSubscriptions(value, updateMode);
            }
            finally
            {
                this.valueLockObj.ReleaseWriterLock();
            }
        }

        /// <summary>
		/// Updates the tag's last-known value pair, notifies any existing subscriptions
		/// on the tag as appropriate, and optionally updates the persistence storage.
        /// </summary>
		/// <param name="quality">
        /// Tag quality to update, which subsequently results in tag value to change if quality is different from last tag quality.
        /// </param>
		/// <param name="updateMode">
		/// Conditional or unconditional update of all subscriptions valid for this tag.
		/// </param>
        public void UpdateTagValueQuality(Quality quality, SubscriptionUpdateMode updateMode)
        {
            // This runs even for a deleted tag, which is how Delete pushes its final bad quality.
            this.valueLockObj.AcquireWriterLock(Timeout.Infinite);
            try
            {
                // If we are already in this state then there is no
                // need to notify all of our subscribers.
                if (quality.Equals(value.Quality))
                {
                    return;
                }

                value.Quality = quality;
				TagValue newValue = new TagValue();
				newValue.Quality = value.Quality;
				// A quality change gets a new timestamp but keeps the cached value.
				newValue.Timestamp = DateTime.UtcNow.ToFileTime();
				newValue.Value = value.Value;

                if (valueStorer != null)
                {
					valueStorer.Write(definition, this.owner.Name, newValue);
                }

				this.updateSubscriptions(newValue, updateMode);
            }
            finally
            {
                this.valueLockObj.ReleaseWriterLock();
            }
        }

		/// <summary>
		/// If persistence storage is used, obtain the last known tag value for tag initialisation. Otherwise, 
		/// initialise the tag to a default value.
		/// </summary>
		public void InitialiseValue()
        {
			if (deleted)
			{
				return;
			}

            if (valueStorer == null)
			{
				// A tag without an invoker is considered good at once. A device-backed tag waits
				// for its first read.
				value.Quality = invoker == null ? Quality.GoodGeneral : Quality.BadWaitingForInitalData;
				value.Timestamp = DateTime.UtcNow.ToFileTime();
				value.Value = defaultValue();
			}
			else
			{
				value = valueStorer.Read(definition, this.owner.Name);
				// A stored value that is missing or of another type is replaced by the default
				// value, and that default is written back to storage.
				if (value.Value == null || value.Value.TypeInformation != DataType.ValueType)
				{
					value.Quality = invoker == null ? Quality.GoodGeneral : Quality.BadWaitingForInitalData;
					value.Timestamp = DateTime.UtcNow.ToFileTime();
					value.Value = defaultValue();
					valueStorer.Write(definition, this.owner.Name, value);
				}
			}
		}

        private static double DEFAULT_PERCENT_LOW = 0.0f;
        private static double DEFAULT_PERCENT_HIGH = 100.0f;
        private static IPSIValue PSI_DEFAULT_DEADBAND = new PSIValue<double>(0.0f);
        private static IPSIValue PSI_RAW_MODE = new PSIValue<byte>((byte)ScalingMode.PSI_SCALING_USE_RAW);
		public static IPSIValue PSI_SCALED_MODE = new PSIValue<byte>((byte)ScalingMode.PSI_SCALING_USE_ENG_UNITS);

        private static readonly SubscriptionQuality SQ_DELETED_TAG_QUALITY = new SubscriptionQuality( SubscriptionQualityGeneral.Bad, (byte)ExtendedQuality.BadConfigError );

        #region Member Variables
        // --
        private static double DEFAULT_SCALING_FACTOR = 1.0;
        private static double DEFAULT_SCALING_OFFSET = 0.0;
        private static int DEFAULT_SCALING_PRECISION = -5555;
        private const int MAX_FORMAT_PRECISION = 15;

        /// <summary>
        /// This is the machine epsilon of a single-precision float, 2^-23.
        /// </summary>
        private static double FLT_EPSILON = 1.1920928955078125e-07;

        /// <summary>
        /// Delegate that serializes all of the subscription method calls
        /// that come out of the virtual tags as a specialization of the
        /// supplied QueuedMethodInvoker subclass.
        /// </summary>
        private static QueuedMethodInvoker subsUpdateInvoker = new QueuedMethodInvoker();

		/// <summary>Contains the last recorded raw value and timestamp of the tag.</summary>
        protected TagValue value = new TagValue();
        /// <summary>Delegate that should be called on the mule thread (or its equivalent).</summary>
        protected MethodInvoker invoker = null;

        // --
        private bool deleted;

        /// <summary>Definition of this tag.</summary>
        private TagDefinition definition;
        private IDatasource owner;
        private ITagValueStorer valueStorer;
        private IList<Subscription> subscriptions;
        /// <summary>Lock to serialise access to all tag value manipulation.</summary>
        protected IReaderWriterLock valueLockObj;
        // ReaderWriterLock - Writers block all readers...
        private IReaderWriterLock subscriptionsLockObj;
        // --
        private double rangeLow;
        private double rangeHigh;
        private double engLow;
        private double engHigh;
        private double deadband;
        private double scalingFactor;
        private double scalingOffset;
        private int scalingPrecision;
        private double scalingFactorPercent;
        private double scalingOffsetPercent;

        /// <summary>Handlers that are invoked whenever a tag property changes.</summary>
        private EventHandler<PropertyChangedEventArgs> propertyChanged = null;
        #endregion
    }
}
