using System;
using System.Collections.Generic;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.Runtime;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using Torleren.Common;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
    /// <summary>
    /// Represents an activity that traverses the contents of a folder and executes its children for each content item.
    /// </summary>
    [ToolboxBitmap(typeof(FolderContentsIteratorActivity), "Resources.FolderContentsIterator.png")]
    [ActivityValidator(typeof(FolderContentsIteratorValidator))]
    [ToolboxItem(typeof(VelleliaActivityToolboxItem))]
    [DesignTimeVisible(true)]
    [Designer(typeof(FolderContentsIteratorDesigner), typeof(IDesigner))]
    [DefaultProperty("FolderPath")]
    [DesignerCategory("Code")]
    public sealed class FolderContentsIteratorActivity : VelleliaCompositeActivity
    {
        #region Fields
        /// <summary>
        /// The folder path.
        /// </summary>
        public static DependencyProperty FolderPathProperty = DependencyProperty.Register("FolderPath", typeof(string), typeof(FolderContentsIteratorActivity));

        /// <summary>
        /// The search pattern.
        /// </summary>
        public static DependencyProperty SearchPatternProperty = DependencyProperty.Register("SearchPattern", typeof(string), typeof(FolderContentsIteratorActivity), new PropertyMetadata("*.*"));

        /// <summary>
        /// The search options.
        /// </summary>
        public static DependencyProperty SearchOptionProperty = DependencyProperty.Register("SearchOption", typeof(SearchOption), typeof(FolderContentsIteratorActivity), new PropertyMetadata(SearchOption.TopDirectoryOnly));

        /// <summary>
        /// The maximum number of files allowed during an iteration.
        /// </summary>
        public static DependencyProperty MaxNumberOfFilesProperty = DependencyProperty.Register("MaxNumberOfFiles", typeof(int), typeof(FolderContentsIteratorActivity), new PropertyMetadata(100));

        /// <summary>
        /// The iterating event.
        /// </summary>
        public static readonly DependencyProperty IteratingEvent
            = DependencyProperty.Register("Iterating", typeof(EventHandler), typeof(FolderContentsIteratorActivity));

        /// <summary>
        /// The enumerator is stored as a dependency property so that it lives on the activity
        /// instance and survives between the calls of Execute, ExecuteNext and OnChildClose.
        /// </summary>
        private static readonly DependencyProperty EnumeratorProperty 
            = DependencyProperty.Register("Enumerator", typeof(IEnumerator), typeof(FolderContentsIteratorActivity));
        /// <summary>
        /// The file list is built once per run. While it is not null, Execute skips the directory
        /// scan and reuses this list.
        /// </summary>
        private static readonly DependencyProperty FilePathsProperty
            = DependencyProperty.Register("FilePaths", typeof(List<string>), typeof(FolderContentsIteratorActivity));
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="FolderContentsIteratorActivity"/> class.
        /// </summary>
        public FolderContentsIteratorActivity()
        {
            InitializeComponent();
        }
        #endregion

        #region Methods
        /// <summary>
        /// When overriden, initialises the activity.
        /// </summary>
        public override void InitialiseActivity()
        {
            // The description is set after the base initialisation, so this resource text replaces
            // whatever the base assigned.
            base.InitialiseActivity();

            // Add the default description
            Description = AssemblyResources.GetString("IterationActivities.FolderContentsIteratorActivity.Description");
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the folder path to iterate.
        /// </summary>
        /// <value>The folder path to iterate.</value>
        [Editor(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
        [Browsable(true)]
        [DefaultValue("")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.FolderPath.Description")]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Configuration.Category")]
        public string FolderPath
        {
            get { return (string)GetValue(FolderPathProperty); }
            set { SetValue(FolderPathProperty, value); }
        }

        /// <summary>
        /// Gets or sets the search pattern.
        /// </summary>
        /// <value>The search pattern.</value>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Configuration.Category")]
        [Browsable(true)]
        [DefaultValue("*.*")]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.SearchPattern.Description")]
        public string SearchPattern
        {
            get { return (string)GetValue(SearchPatternProperty); }
            set { SetValue(SearchPatternProperty, value); }
        }

        /// <summary>
        /// Gets or sets the search option.
        /// </summary>
        /// <value>The search option.</value>
        [Browsable(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Configuration.Category")]
        [DefaultValue(SearchOption.TopDirectoryOnly)]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.SearchOption.Description")]
        public SearchOption SearchOption
        {
            get { return (SearchOption)GetValue(SearchOptionProperty); }
            set { SetValue(SearchOptionProperty, value); }
        }

        /// <summary>
        /// Gets of sets the maximum number of files allowed during an iteration.
        /// </summary>
        [DefaultValue(100)]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Configuration.Category")]
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.MaxNumberOfFiles.Description")]
        public int MaxNumberOfFiles
        {
            get { return (int)GetValue(MaxNumberOfFilesProperty); }
            set { SetValue(MaxNumberOfFilesProperty, value); }
        }

        /// <summary>
        /// Gets the dynamic activity.
        /// </summary>
        /// <value>The dynamic activity.</value>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public Activity DynamicActivity
        {
            get
            {
                // Check for design mode
                if (DesignMode)
                {
                    // No runtime clone exists while the workflow is being designed.
                    return null;
                }

                // Check for a workflow
                if (EnabledActivities.Count > 0)
                {
                    // Only the first enabled child is used. GetDynamicActivities returns the
                    // running clones created by CreateExecutionContext, so this is empty between
                    // iterations.
                    Activity[] dynamicActivities = GetDynamicActivities(EnabledActivities[0]);
                    if (dynamicActivities.Length > 0)
                    {
                        return dynamicActivities[0];
                    }
                }

                // Disabled or editing the workflow
                return null;
            }
        }

        /// <summary>
        /// Gets the current file.
        /// </summary>
        /// <value>The current file.</value>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Runtime.Category")]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.CurrentFilePath.Description")]
        public string CurrentFilePath
        {
            get
            {
                // The enumerator is null before the first Execute and again after OnClosed removes
                // it, so the current file is null outside a run.
                if (DesignMode || Enumerator == null)
                {
                    return null;
                }

                // Before MoveNext is called the enumerator of a List holds no current item, so
                // this is read only after MoveNext has returned true.
                return Enumerator.Current as String;
            }
        }

        /// <summary>
        /// Gets the iterating event handler.
        /// </summary>
        [Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [SRCategory("IterationActivities.FolderContentsIteratorActivity.Events.Category")]
        [SRDescription("IterationActivities.FolderContentsIteratorActivity.Iterating.Description")]
        [ValidationOption(ValidationOption.Optional)]
        public event EventHandler Iterating
        {
            add { AddHandler(IteratingEvent, value); }
            remove { RemoveHandler(IteratingEvent, value); }
        }

        /// <summary>
        /// Gets or sets the enumerator.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private IEnumerator Enumerator
        {
            get { return (IEnumerator)GetValue(EnumeratorProperty); }
            set { SetValue(EnumeratorProperty, value); }
        }

        /// <summary>
        /// Gets or sets the file paths.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        private List<string> FilePaths
        {
            get { return (List<string>)GetValue(FilePathsProperty); }
            set { SetValue(FilePathsProperty, value); }
        }
        #endregion

        #region Activity implementation
        /// <summary>
        /// Executes the specified context.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns>Execution Status.</returns>
        protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
        {
            // Validate the context
            ArgumentCheck.IsNotNull(context, "context");

            // Runtime validation
            RuntimeValidation(context);

            // Only go through the files if the entire file list has not been obtained
            if (FilePaths == null)
            {
                // Get the files in the folder
                FilePaths = new List<string>(Directory.GetFiles(FolderPath, SearchPattern, SearchOption));

                // Check only maximum allowed file names are looked into
                if (FilePaths.Count > MaxNumberOfFiles)
                {
                    // The list keeps the first MaxNumberOfFiles entries in the order
                    // Directory.GetFiles returned them. For example, 250 files with a limit of 100
                    // removes 150 entries starting at index 100.
                    Log.Information("The number of files found for processing ({0}) exceeded the maximum allowed ({1}).", FilePaths.Count, MaxNumberOfFiles);
                    // A negative MaxNumberOfFiles makes RemoveRange throw. A value of zero empties
                    // the list, so the activity closes without running any child.
                    FilePaths.RemoveRange(MaxNumberOfFiles, FilePaths.Count - MaxNumberOfFiles);
                }

                // Log no files found if no file path was found in the folder
                if (FilePaths.Count == 0)
                {
                    Log.Information("No files were found for processing.");
                }
            }

            // Check there are file paths to process
            if ((FilePaths != null) && (FilePaths.Count > 0))
            {
                // A fresh enumerator is taken on every Execute call. Any earlier position in the
                // list is not carried over.
                Log.Information("Files have been found for processing.");

                // Initialise the file enumerator
                Enumerator = FilePaths.GetEnumerator();

                // Try executing the activity
                if (ExecuteNext(context))
                {
                    // Executing is returned while a child is running. The activity is closed later
                    // by OnChildClose or by the recursive path in ExecuteNext.
                    return ActivityExecutionStatus.Executing;
                }
            }

            // Close the activity
            return ActivityExecutionStatus.Closed;

        }

        /// <summary>
        /// Cancel executing.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <returns></returns>
        protected override ActivityExecutionStatus Cancel(ActivityExecutionContext context)
        {
            // Validate the variables
            ArgumentCheck.IsNotNull(context, "context");

            // Child not added yet
            if (EnabledActivities.Count == 0)
            {
                // Nothing has been scheduled yet, so the activity can close at once.
                return ActivityExecutionStatus.Closed;
            }

            // Find the child context
            Activity enabledActivity = EnabledActivities[0];
            // The child context exists only while an iteration's child is running. Once
            // OnChildClose completes it, this lookup finds nothing and the activity closes
            // straight away.
            ActivityExecutionContext childContext = context.ExecutionContextManager.GetExecutionContext(enabledActivity);
            if (childContext != null)
            {
                // Check the status
                if (childContext.Activity.ExecutionStatus == ActivityExecutionStatus.Executing)
                {
                    // The child is still executing, so cancel it
                    childContext.CancelActivity(childContext.Activity);
                }

                // Requesting final cancel
                return ActivityExecutionStatus.Canceling;
            }

            // All done
            return ActivityExecutionStatus.Closed;
        }

        /// <summary>
        /// When overriden, cleans up all active resources.
        /// </summary>
        protected override void OnClosed(IServiceProvider prov)
        {
            // Remove the enumerator
            RemoveProperty(EnumeratorProperty);

            // The enumerator is dropped on close so it is not persisted, but the FilePaths list
            // stays set on the instance.
            base.OnClosed(prov);
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// Handles file iteration logic
        /// </summary>
        /// <param name="context">Activity execution context</param>
        /// <returns>True if file is yet to be processed else false.</returns>
        private bool ExecuteNext(ActivityExecutionContext context)
        {
            // Get the next file
            if (Enumerator.MoveNext())
            {
                // Log the file being processed
                Log.Information("The file '{0}' is being processed.", CurrentFilePath);

                // Raise the iterating event
                RaiseEvent(IteratingEvent, this, EventArgs.Empty);

                // Check for children
                if (EnabledActivities.Count > 0)
                {
                    // Execute the activity
                    ActivityExecutionContext childContext = context.ExecutionContextManager.CreateExecutionContext(EnabledActivities[0]);
                    // The handler must be attached before ExecuteActivity, so the close of this
                    // iteration's child is always seen and drives the next iteration.
                    childContext.Activity.Closed += OnChildClose;
                    childContext.ExecuteActivity(childContext.Activity);
                }
                else
                {
                    // Continue with the next iteration
                    if ((ExecutionStatus == ActivityExecutionStatus.Executing) && !ExecuteNext(context))
                    {
                        // With no child, the recursion runs the rest of the files in one call, one
                        // stack frame per file. The deepest frame that runs out of files closes
                        // the activity, and each outer frame returns true.
                        context.CloseActivity();
                    }
                }

                // There is a file being processed
                return true;
            }

            // There are no more files for processing
            return false;
        }

        /// <summary>
        /// Called when [child close].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Workflow.ComponentModel.ActivityExecutionStatusChangedEventArgs"/> instance containing the event data.</param>
        private void OnChildClose(object sender, ActivityExecutionStatusChangedEventArgs e)
        {
            // Validate variables
            ArgumentCheck.IsNotNull(e, "e");
            // The workflow runtime raises Closed with the parent's execution context as sender.
            // That context is reused to schedule the next iteration.
            ArgumentCheck.IsInstanceOfType(typeof(ActivityExecutionContext), sender, "sender");

            // Get the execution context
            ActivityExecutionContext context = sender as ActivityExecutionContext;

            // Validate the activity
            ArgumentCheck.IsInstanceOfType(typeof(FolderContentsIteratorActivity), context.Activity, "context.Activity");

            // Remove close handler
            e.Activity.Closed -= OnChildClose;

            // Remove the child context
            context.ExecutionContextManager.CompleteExecutionContext(context.ExecutionContextManager.GetExecutionContext(e.Activity));

            // Check for canceling execution
            if (ExecutionStatus == ActivityExecutionStatus.Canceling)
            {
                // All done
                context.CloseActivity();
            }
            else
            {
                // Continue the next iteration
                if ((ExecutionStatus == ActivityExecutionStatus.Executing) && !ExecuteNext(context))
                {
                    // OnChildClose runs once per file. When MoveNext fails, the whole iterator is
                    // closed here.
                    context.CloseActivity();
                }
            }
        }
        #endregion

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        [DebuggerNonUserCode]
        private void InitializeComponent()
        {
            // Call the initializer for the activity
            Name = "FolderContentsIteratorActivity";
        }
        #endregion
    }
}
