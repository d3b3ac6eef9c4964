// Design time only: the workflow designer host does not run on Mono; CreateComponentsCore is what the
// toolbox calls when an activity is dropped.
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Workflow.Common.Activities
{
    /// <summary>Creates the activity and sets its defaults through InitialiseActivity.</summary>
    [Serializable]
    public class VelleliaActivityToolboxItem : ActivityToolboxItem
    {
        public VelleliaActivityToolboxItem(Type type)
            : base(type)
        {
        }

        protected VelleliaActivityToolboxItem(SerializationInfo info, StreamingContext context)
        {
            Deserialize(info, context);
        }

        protected override IComponent[] CreateComponentsCore(IDesignerHost host)
        {
            IComponent[] components = base.CreateComponentsCore(host);
            foreach (IComponent component in components)
            {
                var method = component.GetType().GetMethod("InitialiseActivity", Type.EmptyTypes);
                if (method != null) method.Invoke(component, null);
            }
            return components;
        }
    }
}
