using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Workflow.Diagnostics;

namespace Torleren.Vellelia.Workflow.Common.Activities
{
    /// <summary>
    /// The base of the product's activities: a log, tracking filtered by TraceLevel, the defaults that
    /// the toolbox sets (InitialiseActivity), and validation of the bound values at run time.
    /// </summary>
    public class VelleliaActivity : Activity
    {
        [NonSerialized]
        private ILogger logger;

        public VelleliaActivity()
        {
            TraceLevel = TraceLevel.Info;
        }

        /// <summary>Tracked data less severe than this level is dropped.</summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TraceLevel TraceLevel { get; set; }

        protected ILogger Log
        {
            get { return logger ?? (logger = ActivitySupport.CreateLogger(this)); }
        }

        /// <summary>Sets the defaults of a new activity; the toolbox item calls it when the activity is dropped.</summary>
        public virtual void InitialiseActivity()
        {
        }

        /// <summary>Throws a RuntimeValidationException if the activity's validator finds errors in its values now.</summary>
        protected void RuntimeValidation(ActivityExecutionContext context)
        {
            ActivitySupport.RuntimeValidation(this, context);
        }

        protected void TrackData(TraceLevel level, object userData)
        {
            if (ActivitySupport.IsTracked(TraceLevel, level)) TrackData(userData);
        }

        protected void TrackData(TraceLevel level, string userDataKey, object userData)
        {
            if (ActivitySupport.IsTracked(TraceLevel, level)) TrackData(userDataKey, userData);
        }
    }

    internal static class ActivitySupport
    {
        public static ILogger CreateLogger(Activity activity)
        {
            if (Log.IsEnabled) return new ActivityLogger(activity, activity.WorkflowInstanceId);
            return new TraceLogger(activity);
        }

        public static bool IsTracked(TraceLevel threshold, TraceLevel level)
        {
            return level != TraceLevel.Off && level <= threshold;
        }

        public static void RuntimeValidation(Activity activity, ActivityExecutionContext context)
        {
            var manager = new ValidationManager(context, false);
            var errors = new ValidationErrorCollection();
            foreach (Validator validator in manager.GetValidators(activity.GetType()))
            {
                VelleliaActivityValidator runtimeValidator = validator as VelleliaActivityValidator;
                if (runtimeValidator != null) errors.AddRange(runtimeValidator.ValidateRuntime(context, activity));
            }
            if (errors.HasErrors) throw new Exceptions.RuntimeValidationException(activity.Name, errors);
        }
    }
}
