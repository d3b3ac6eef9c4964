using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Workflow.ComponentModel;

namespace Torleren.Vellelia.Workflow.Common.Helpers
{
    public static class ActivityHelper
    {
        public static Activity GetRootActivity(Activity activity)
        {
            while (activity != null && activity.Parent != null) activity = activity.Parent;
            return activity;
        }

        /// <summary>The enabled activities of type T in the activity's tree (from its root when fromRoot), the activity itself included.</summary>
        public static ReadOnlyCollection<Activity> GetAllEnabledActivities<T>(Activity activity, bool fromRoot)
        {
            return GetAllActivites<T>(activity, fromRoot, true);
        }

        /// <summary>The activities of type T in the activity's tree (from its root when fromRoot), the activity itself included; when enabledOnly, disabled branches are skipped.</summary>
        public static ReadOnlyCollection<Activity> GetAllActivites<T>(Activity activity, bool fromRoot, bool enabledOnly)
        {
            List<Activity> found = new List<Activity>();
            collect<T>(fromRoot ? GetRootActivity(activity) : activity, enabledOnly, found);
            return found.AsReadOnly();
        }

        private static void collect<T>(Activity activity, bool enabledOnly, List<Activity> found)
        {
            if (enabledOnly && !activity.Enabled) return;
            if (activity is T) found.Add(activity);
            CompositeActivity composite = activity as CompositeActivity;
            if (composite != null)
                foreach (Activity child in composite.Activities) collect<T>(child, enabledOnly, found);
        }
    }
}
