/*
 * Designer for RetrySequenceActivity that locks its children on the design surface. It refuses
 * every insert, move and remove request, so the one RetryActivityContainerActivity placed by
 * RetrySequenceToolboxItem stays as the single child.
 */
using System.Collections.ObjectModel;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;

namespace Torleren.Vellelia.Plant2Business.Activities.FaultHandlingActivities
{
    /// <summary>
    /// Defines the designer for the <see cref="RetrySequenceActivity"/> activity.
    /// Child activities cannot be inserted, moved or removed.
    /// </summary>
    [ActivityDesignerTheme(typeof(RetrySequenceDesignerTheme))]
    public class RetrySequenceDesigner : SequentialActivityDesigner
    {
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);
        }

        /// <summary>
        /// Returning false for every location and every set of activities stops the user from
        /// dropping any activity into the sequence.
        /// </summary>
        public override bool CanInsertActivities(HitTestInfo insertLocation, ReadOnlyCollection<Activity> activitiesToInsert)
        {
            return false;
        }

        public override bool CanMoveActivities(HitTestInfo moveLocation, ReadOnlyCollection<Activity> activitiesToMove)
        {
            return false;
        }

        public override bool CanRemoveActivities(ReadOnlyCollection<Activity> activitiesToRemove)
        {
            return false;
        }
    }
}
