#region

using System;
using System.Data.Common;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Helpers;

#endregion

namespace Torleren.Vellelia.Plant2Business.Activities.Mapping
{
  /// <summary>
  /// A designer for the <see cref="MappingActivity" /> activity
  /// </summary>
  public class MappingActivityDesigner : Torleren.Vellelia.Workflow.Common.Activities.VelleliaActivityDesigner
  {
    /// <summary>
    /// Initializes the specified activity.
    /// </summary>
    /// <param name="activity">The activity.</param>
    protected override void Initialize(Activity activity)
    {
      base.Initialize(activity);
      if (activity is MappingActivity)
      {
        MappingActivity mapActivity = activity as MappingActivity;
        Guid mappingGuid = mapActivity.MappingGuid;          
        // An empty Guid marks an activity that has never been assigned one, such as a newly
        // dropped activity, so it gets a fresh one.
        if (mappingGuid == Guid.Empty)
        {
          mapActivity.MappingGuid = Guid.NewGuid();
        }
        else
        {            
            // Find a mapping activity that has the same guid
            var activities = Torleren.Vellelia.Workflow.Common.Helpers.ActivityHelper.GetAllActivites<MappingActivity>(activity, true, false);
            foreach (MappingActivity ac in activities) {
                // The reference check skips the activity itself, which is also returned by the
                // search.
                if (ac != activity && ac.MappingGuid == mappingGuid) {
                    // set a new guid
                    mapActivity.MappingGuid = Guid.NewGuid();
                    break;
                        // we only need one
                }
            }            
        }
      }
    }
  }
}
