/*
 * Work item for an asynchronous tag read that carries the requested attributes next to the target
 * tag.
 */
using System.Collections.Generic;
using System.Reflection;

using Torleren.Platform.PSI;
using Torleren.Platform.Threading;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    public class TagReadAsyncWorkItem : TagAsyncWorkItem
    {
        private IList<PSIAttribute> attributes;


        /// <summary>
        /// Passes null as the base argument array, because the attributes are held here and read
        /// through Attributes.
        /// </summary>
        public TagReadAsyncWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, System.Delegate method, IList<PSIAttribute> attributes, Tag tag) : base(executingMethod, callback, asyncState, method, null, tag)
        {
            this.attributes = attributes;
        }


        public IList<PSIAttribute> Attributes
        {
            get { return attributes; }
        }        
    }
}
