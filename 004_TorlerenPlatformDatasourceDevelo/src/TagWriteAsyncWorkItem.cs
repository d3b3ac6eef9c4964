/*
 * Work item for an asynchronous tag write that keeps the value, indices, attributes and sender
 * next to the target tag, each returned by a read-only property.
 */
using System.Collections.Generic;
using System.Reflection;

using Torleren.Platform.PSI;
using Torleren.Platform.Threading;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    public class TagWriteAsyncWorkItem : TagAsyncWorkItem
    {
        private IPSIValue _value;
        private int[] _indices;
        private IList<PSIAttribute> _attributes;
        private object _sender;


        /// <summary>
        /// Passes null as the base argument array and holds every write parameter here; nothing is
        /// checked or copied, so readers get the same array and list the caller passed.
        /// </summary>
        public TagWriteAsyncWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, System.Delegate method, IPSIValue value, int[] indices, IList<PSIAttribute> attributes, Tag tag, object sender) : base(executingMethod, callback, asyncState, method, null, tag)
        {
            _value = value;
            _indices = indices;
            _attributes = attributes;
            _sender = sender;
        }


        public IPSIValue Value
        {
            get { return _value; }
        }

        public int[] Indices
        {
            get { return _indices; }
        }

        public IList<PSIAttribute> Attributes
        {
            get { return _attributes; }
        }

        public object Sender
        {
            get { return _sender; }
        }
    }
}
