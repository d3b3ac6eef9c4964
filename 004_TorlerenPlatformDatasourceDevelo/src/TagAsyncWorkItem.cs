/*
 * Adds the target tag to an asynchronous work item; every other argument goes to AsyncWorkItem
 * unchanged, and subclasses add the data a particular operation needs.
 */
using Torleren.Platform.Threading;
using System.Reflection;

namespace Torleren.Platform.DatasourceDevelopmentKit
{
    public class TagAsyncWorkItem : AsyncWorkItem
    {
        private Tag tag;


        public TagAsyncWorkItem(MethodBase executingMethod, CancellableAsyncCallback callback, object asyncState, System.Delegate method, object[] args, Tag tag) : base(executingMethod, callback, asyncState, method, args)
        {
            this.tag = tag;
        }


        public Tag Tag
        {
            get { return tag; }
        }        
    }
}
