/*
 * Work item for an asynchronous tag read of properties that carries the requested property ids
 * next to the target tag.
 */
using System.Collections.Generic;
using System.Reflection;

using Torleren.Platform.PSI;
using Torleren.Platform.Threading;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    public class TagReadPropsAsyncWorkItem : TagAsyncWorkItem
    {
        private IList<PropertyId> propertyIds;


        /// <summary>
        /// Passes null as the base argument array, because the property ids are held here and read
        /// through PropertyIds.
        /// </summary>
        public TagReadPropsAsyncWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, System.Delegate method, IList<PropertyId> propertyIds, Tag tag) : base(executingMethod, callback, asyncState, method, null, tag)
        {
            this.propertyIds = propertyIds;
        }


        public IList<PropertyId> PropertyIds
        {
            get { return propertyIds; }
        }        
    }
}
