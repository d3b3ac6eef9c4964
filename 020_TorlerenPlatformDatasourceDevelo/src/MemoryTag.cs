namespace Torleren.Platform.DatasourceDevelopmentKit
{
    using System;
    using System.Collections.Generic;
    using System.Reflection;

    using Torleren.Platform.PSI;
    using Torleren.Platform.Threading;

    /// <summary>
    /// Represents a memory tag.
    /// </summary>
    public class MemoryTag : Tag
    {
        /// <summary>
        /// Create a work item for executing a read operation.
        /// </summary>
        /// <param name="executingMethod">Caller method.</param>
        /// <param name="callback">Callback method.</param>
        /// <param name="asyncState">State object.</param>
        /// <param name="method">Operation delegate (used only in cross-context calls).</param>
        /// <param name="attributes">Any attributes.</param>
        /// <returns>A <see cref="TagReadAsyncWorkItem"/> instance.</returns>
        protected override TagReadAsyncWorkItem CreateReadWorkItem(
            MethodBase executingMethod, 
            CancellableAsyncCallback callback, 
            object asyncState, 
            Delegate method, 
            IList<PSIAttribute> attributes)
        {
            // Each read work item is bound to this tag instance, so the operation runs against
            // this tag's in-memory value.
            return new TagReadAsyncWorkItem(executingMethod, callback, asyncState, method, attributes, this) ;
        }

        /// <summary>
        /// Create a work item for executing a write operation.
        /// </summary>
        /// <param name="executingMethod">Caller method.</param>
        /// <param name="callback">Callback method.</param>
        /// <param name="asyncState">State object.</param>
        /// <param name="method">Operation delegate (used only in cross-context calls).</param>
        /// <param name="value">Value to write.</param>
        /// <param name="indices">Indices in the value collection.</param>
        /// <param name="attributes">Any attributes.</param>
        /// <param name="sender">Calling object.</param>
        /// <returns>A <see cref="TagWriteAsyncWorkItem"/> instance.</returns>
        protected override TagWriteAsyncWorkItem CreateWriteWorkItem(
            MethodBase executingMethod, 
            CancellableAsyncCallback callback, 
            object asyncState, 
            Delegate method, 
            IPSIValue value, 
            int[] indices, 
            IList<PSIAttribute> attributes,
            object sender)
        {
            // The sender is passed through to the work item, which lets the write be attributed to
            // its caller. The indices select elements when the value is a collection.
            return new TagWriteAsyncWorkItem(executingMethod, callback, asyncState, method, value, indices, attributes, this, sender) ;
        }

        /// <summary>
        /// Create a work item for executing a read properties operation.
        /// </summary>
        /// <param name="executingMethod">Caller method.</param>
        /// <param name="callback">Callback method.</param>
        /// <param name="asyncState">State object.</param>
        /// <param name="method">Operation delegate (used only in cross-context calls).</param>
        /// <param name="propertyIds">List of property identifiers.</param>
        /// <returns>A <see cref="TagReadPropsAsyncWorkItem"/> instance.</returns>
        protected override TagReadPropsAsyncWorkItem CreateReadPropertiesWorkItem(
            MethodBase executingMethod, 
            CancellableAsyncCallback callback, 
            object asyncState, 
            Delegate method, 
            IList<PropertyId> propertyIds)
        {
            // Property reads need no protocol round trip here. The work item only carries the
            // requested ids for this tag.
            return new TagReadPropsAsyncWorkItem(executingMethod, callback, asyncState, method, propertyIds, this) ;
        }

		/// <summary>
		/// Performs protocol specific subscription creation tasks.
		/// </summary>
		/// <param name="subscription">An ISubscriptionAccessor instance.</param>
		protected override void SubscriptionCreation(ISubscriptionAccessor subscription)
		{
			// Nothing specific here
		}
	}
}
