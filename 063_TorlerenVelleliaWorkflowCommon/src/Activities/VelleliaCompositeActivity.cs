/*
 * Gives a composite activity and a sequence the same log, tracking threshold, defaults hook and
 * run-time validation as VelleliaActivity. Each class derives from a different workflow base
 * class, so each repeats the members itself and hands the work to ActivitySupport.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Diagnostics;

namespace Torleren.Vellelia.Workflow.Common.Activities
{
    /// <summary>A composite activity with the log, tracking and run-time validation of VelleliaActivity.</summary>
    public class VelleliaCompositeActivity : CompositeActivity
    {
        /// <summary>
        /// NonSerialized keeps the logger out of a persisted workflow; after loading, the field is
        /// null and Log creates a logger again.
        /// </summary>
        [NonSerialized]
        private ILogger logger;

        public VelleliaCompositeActivity()
        {
            // With the Info threshold, Error, Warning and Info data are tracked and Verbose data
            // is dropped.
            TraceLevel = TraceLevel.Info;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TraceLevel TraceLevel { get; set; }

        protected ILogger Log
        {
            // The logger is chosen once, at first use. If the workflow log is enabled then, it is
            // an ActivityLogger, otherwise a TraceLogger. Enabling the log later does not replace
            // a logger already made.
            get { return logger ?? (logger = ActivitySupport.CreateLogger(this)); }
        }

        public virtual void InitialiseActivity()
        {
        }

        /// <summary>
        /// Throws one RuntimeValidationException that lists the errors of every
        /// VelleliaActivityValidator registered for this activity's type.
        /// </summary>
        protected void RuntimeValidation(ActivityExecutionContext context)
        {
            ActivitySupport.RuntimeValidation(this, context);
        }

        /// <summary>
        /// Example: with TraceLevel Info, level Warning (2) is at most Info (3) and is tracked;
        /// level Verbose (4) is not; level Off is never tracked.
        /// </summary>
        protected void TrackData(TraceLevel level, object userData)
        {
            if (ActivitySupport.IsTracked(TraceLevel, level)) TrackData(userData);
        }

        protected void TrackData(TraceLevel level, string userDataKey, object userData)
        {
            if (ActivitySupport.IsTracked(TraceLevel, level)) TrackData(userDataKey, userData);
        }
    }

    /// <summary>A sequence with the log, tracking and run-time validation of VelleliaActivity.</summary>
    public class VelleliaSequenceActivity : SequenceActivity
    {
        [NonSerialized]
        private ILogger logger;

        public VelleliaSequenceActivity()
        {
            TraceLevel = TraceLevel.Info;
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public TraceLevel TraceLevel { get; set; }

        protected ILogger Log
        {
            get { return logger ?? (logger = ActivitySupport.CreateLogger(this)); }
        }

        public virtual void InitialiseActivity()
        {
        }

        protected void RuntimeValidation(ActivityExecutionContext context)
        {
            ActivitySupport.RuntimeValidation(this, context);
        }

        protected void TrackData(TraceLevel level, string userDataKey, object userData)
        {
            if (ActivitySupport.IsTracked(TraceLevel, level)) TrackData(userDataKey, userData);
        }
    }
}
