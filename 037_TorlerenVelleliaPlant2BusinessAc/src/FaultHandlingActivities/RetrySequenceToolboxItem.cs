/*
 * Toolbox item whose drop creates a RetrySequenceActivity that already holds one
 * RetryActivityContainerActivity, the single child that RetrySequenceValidator requires.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Runtime.Serialization;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Toolbox item that creates a <see cref="RetrySequenceActivity"/> holding a
    /// <see cref="RetryActivityContainerActivity"/>.
    /// </summary>
    [Serializable]
    public class RetrySequenceToolboxItem : ActivityToolboxItem
    {
        public RetrySequenceToolboxItem(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// Deserialization constructor for the [Serializable] item; it restores state through
        /// ActivityToolboxItem.Deserialize.
        /// </summary>
        private RetrySequenceToolboxItem(SerializationInfo info, StreamingContext context)
        {
            Deserialize(info, context);
        }

        /// <summary>
        /// Only the sequence is returned; the container reaches the designer as the sequence's
        /// child.
        /// </summary>
        protected override IComponent[] CreateComponentsCore(IDesignerHost host)
        {
            CompositeActivity sequence = new RetrySequenceActivity();
            sequence.Activities.Add(new RetryActivityContainerActivity());
            return new IComponent[] { sequence };
        }
    }
}
