/*
 * Gives each adapter activity a GUID of its own when its designer is initialized. An empty GUID is
 * replaced with a new one. A GUID that matches another adapter returned by ActivityHelper is also
 * replaced. After this runs, the adapter's GUID is non-empty and differs from every other adapter
 * in that collection.
 */
using System.Collections.ObjectModel;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Helpers;
using System;

namespace Torleren.Vellelia.Plant2Business.Activities.Adapters
{
    public class AdapterDesigner : VelleliaActivityDesigner
    {
        protected override void Initialize(Activity activity)
        {
            base.Initialize(activity);

            // If the adapter activity doesn't have a GUID, we need
            // to generate it. The GUID will be used to load field metadata.
            AdapterActivity adapter = activity as AdapterActivity;
            if (adapter != null)
            {
                Guid adapterId = adapter.AdapterGuid;
                // Guid.Empty means the adapter has no GUID yet, so no duplicate check is needed: a
                // fresh NewGuid value is taken as distinct.
                if (adapterId == Guid.Empty)
                {
                    adapter.AdapterGuid = Guid.NewGuid();
                }
                else
                {
                    ReadOnlyCollection<Activity> allActivities = ActivityHelper.GetAllActivites<AdapterActivity>(activity, true, false);

                    foreach (AdapterActivity otherActivity in allActivities)
                    {
                        // The reference comparison skips the adapter being initialized, which may
                        // itself be in the collection. Only the adapter being initialized is
                        // reassigned; the other activity keeps its GUID.
                        if (otherActivity != activity
                            && otherActivity.AdapterGuid == adapterId)
                        {
                            adapter.AdapterGuid = Guid.NewGuid();
                            // One match is enough, because the new GUID has not been compared with
                            // anything and the old value no longer matters.
                            break;
                        }
                    }
                }
            }
        }
    }
}
