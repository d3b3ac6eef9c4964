using System;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Collections;
using System.Data;
using Torleren.Vellelia.Workflow.Common;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Common.Resources;
using Torleren.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.IterationActivities
{
	/// <summary>
	/// Enumerates over a DataSet or DataView 
	/// </summary>
	[ActivityValidator(typeof(DataViewIteratorValidator))]
	[DesignTimeVisible(true)]
	[ToolboxBitmap(typeof(DataViewIteratorActivity), "Resources.DataViewIterator.png")]
	[Designer(typeof(DataViewIteratorDesigner), typeof(IDesigner))]
	[DesignerCategory("Code")]
	[DefaultProperty("InputType")]
	public class DataViewIteratorActivity : VelleliaCompositeActivity
	{
		/// <summary>
		/// Occurring just before each iteration within a DataView.
		/// </summary>
		public static readonly DependencyProperty IteratingEvent = DependencyProperty.Register("Iterating", typeof(EventHandler), typeof(DataViewIteratorActivity));

		/// <summary>
		/// Holds the row enumerator between iterations so that it survives while the workflow is
		/// persisted; it is removed again when the activity closes.
		/// </summary>
		private static readonly DependencyProperty EnumeratorProperty = DependencyProperty.Register("Enumerator", typeof(IEnumerator), typeof(DataViewIteratorActivity));

		/// <summary>
		/// Input Type dependency property
		/// </summary>
		public static DependencyProperty InputTypeProperty = DependencyProperty.Register("InputType", typeof(IOType), typeof(DataViewIteratorActivity), new PropertyMetadata(IOType.DataSet));

		/// <summary>
		/// Input DataSet dependency property
		/// </summary>
		public static DependencyProperty InputDataSetProperty = DependencyProperty.Register("InputDataSet", typeof(DataSet), typeof(DataViewIteratorActivity));

		/// <summary>
		/// Input DataView dependency property
		/// </summary>
		public static DependencyProperty InputDataViewProperty = DependencyProperty.Register("InputDataView", typeof(DataView), typeof(DataViewIteratorActivity));

		/// <summary>
		/// Table Name dependency property
		/// </summary>
		public static DependencyProperty InputTableNameProperty = DependencyProperty.Register("InputTableName", typeof(string), typeof(DataViewIteratorActivity), new PropertyMetadata("Data"));

		/// <summary>
		/// Initializes a new instance of DataViewIteratorActivity
		/// </summary>
		public DataViewIteratorActivity()
		{
			// Sets only the activity name. The input properties keep their registered defaults: a
			// DataSet input and the table name "Data".
			InitializeComponent();
		}

		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode]
		private void InitializeComponent()
		{
			this.Name = "DataViewIteratorActivity";
		}

		/// <summary>
		/// The input type (either a <see cref="System.Data.DataSet"/> or a 
		/// <see cref="System.Data.DataView"/>) to enumerate.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue(IOType.DataSet)]
		[IOTypesSupported(new IOType[] { IOType.DataSet, IOType.DataView })]
		[SRDescription("IterationActivities.DataViewIteratorActivity.InputType.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Input.Category")]
		public IOType InputType
		{
			get { return ((IOType) (base.GetValue(DataViewIteratorActivity.InputTypeProperty))); }
			set { base.SetValue(InputTypeProperty, value); }
		}

		/// <summary>
		/// The <see cref="DataSet"/> to iterate over.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[SRDescription("IterationActivities.DataViewIteratorActivity.InputDataSet.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Input.Category")]
		public DataSet InputDataSet
		{
			get { return (DataSet) (base.GetValue(InputDataSetProperty)); }
			set { base.SetValue(InputDataSetProperty, value); }
		}

		/// <summary>
		/// The <see cref="DataView"/> to iterate over.
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[SRDescription("IterationActivities.DataViewIteratorActivity.InputDataView.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Input.Category")]
		public DataView InputDataView
		{
			get { return (DataView) (base.GetValue(InputDataViewProperty)); }
			set { base.SetValue(InputDataViewProperty, value); }
		}

		/// <summary>
		/// The name of the table to search if the input type is a dataset
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible), DefaultValue("Data")]
		[SRDescription("IterationActivities.DataViewIteratorActivity.InputTableName.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Input.Category")]
		public string InputTableName
		{
			get { return ((string) (base.GetValue(DataViewIteratorActivity.InputTableNameProperty))); }
			set { base.SetValue(InputTableNameProperty, value); }
		}

		/// <summary>
		/// The dynamic activity if there's one
		/// </summary>
		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Activity DynamicActivity
		{
			get
			{
				// At design time there is no running child context, so nothing is looked up.
				if (DesignMode) { return null; }

				if (EnabledActivities.Count > 0)
				{
					// Only the first enabled child is iterated. Each row runs a fresh dynamic copy
					// of it, and this returns the copy for the current row, if there is one.
					Activity[] dynamicActivities = GetDynamicActivities(EnabledActivities[0]);
					if (dynamicActivities.Length > 0)
					{
						return dynamicActivities[0];
					}
				}

				return null;
			}
		}

		/// <summary>
		/// The current row being enumerated over
		/// </summary>
		[Browsable(true), DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[SRDescription("IterationActivities.DataViewIteratorActivity.CurrentRow.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Runtime.Category")]
		public DataRowView CurrentRow
		{
			get
			{
				// Before Execute, or after OnClosed removes the enumerator, there is no current
				// row, so this returns null.
				if (DesignMode || Enumerator == null) { return null; }

				return Enumerator.Current as DataRowView;
			}
		}

		/// <summary>
		/// Occurring just before each iteration
		/// </summary>
		[Browsable(true)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		[ValidationOption(ValidationOption.Optional)]
		[SRDescription("IterationActivities.DataViewIteratorActivity.Iterating.Description")]
		[SRCategory("IterationActivities.DataViewIteratorActivity.Events.Category")]
		public event EventHandler Iterating
		{
			add { AddHandler(IteratingEvent, value); }
			remove { RemoveHandler(IteratingEvent, value); }
		}

		[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		private IEnumerator Enumerator
		{
			get { return (IEnumerator) (GetValue(EnumeratorProperty)); }
			set { SetValue(EnumeratorProperty, value); }
		}

		/// <summary>
		/// Overrides <see cref="VelleliaCompositeActivity.Execute"/>
		/// </summary>
		protected override ActivityExecutionStatus Execute(ActivityExecutionContext context)
		{
			ArgumentCheck.IsNotNull(context, "context");
			RuntimeValidation(context);

			// Enumerate over the input
			bool haveEnumerator = false;
			if (InputType == IOType.DataSet)
			{
				// A DataSet with no tables, or a null table name, skips the loop and closes
				// straight away. If the named table is missing, the loop is skipped as well.
				if ((InputDataSet != null) && (InputTableName != null) && (InputDataSet.Tables.Count > 0) && InputDataSet.Tables.Contains(InputTableName))
				{
					// Enumerates the table's DefaultView, so any sort or row filter set on that
					// view applies here.
					Enumerator = InputDataSet.Tables[InputTableName].DefaultView.GetEnumerator();
					haveEnumerator = true;
				}
			} // end if dataset
			else
			{
				if (InputDataView != null)
				{
					Enumerator = InputDataView.GetEnumerator();
					haveEnumerator = true;
				}
			} // end else dataview

			// Start executing the activity
			if (haveEnumerator && ExecuteNext(context))
			{
				// Stays Executing until OnChildClose or ExecuteNext has used up the rows and
				// closes the activity.
				return ActivityExecutionStatus.Executing;
			}

			// Reached when there is no input or there are zero rows; the Iterating event is never
			// raised in that case.
			return ActivityExecutionStatus.Closed;
		}

		/// <summary>
		/// Overrides <see cref="VelleliaCompositeActivity.Cancel"/>
		/// </summary>
		protected override ActivityExecutionStatus Cancel(ActivityExecutionContext context)
		{
			ArgumentCheck.IsNotNull(context, "Context");

			if (this.EnabledActivities.Count == 0)
			{
				return ActivityExecutionStatus.Closed;
			}

			// Cancel the only activity currently running inside or mark us as canceling
			Activity child = this.EnabledActivities[0];
			// Looks for a child context that is still open for the current row. Without one,
			// nothing is running and the activity can close at once.
			ActivityExecutionContext executionContext = context.ExecutionContextManager.GetExecutionContext(child);
			if (executionContext != null)
			{
				// Tell the activity to cancel if it's executing
				if (executionContext.Activity.ExecutionStatus == ActivityExecutionStatus.Executing)
				{
					// The child's Closed handler (OnChildClose) sees Canceling and closes this
					// activity. That is why Canceling is returned rather than Closed.
					executionContext.CancelActivity(executionContext.Activity);
				} // end if activity is executing

				// Now tell ourselves to cancel, the activity will do the same when it finishes
				return ActivityExecutionStatus.Canceling;
			} // end if execution context found

			return ActivityExecutionStatus.Closed;
		}

		/// <summary>
		/// Overrides <see cref="VelleliaCompositeActivity.OnClosed"/>
		/// </summary>
		protected override void OnClosed(IServiceProvider provider)
		{
			// Drops the enumerator so it is not kept after closing. This also makes CurrentRow
			// null from here on.
			RemoveProperty(EnumeratorProperty);

			base.OnClosed(provider);
		}

		/// <summary>
		/// ExecuteNext
		/// </summary>
		private bool ExecuteNext(ActivityExecutionContext context)
		{
			// The caller must set Enumerator before calling; a null enumerator would throw here.
			if (!Enumerator.MoveNext())
			{
				// out of Datarows so close
				return false; // done
			}

			// raise the iterating event
			RaiseEvent(DataViewIteratorActivity.IteratingEvent, this, EventArgs.Empty);

			// execute the next child activity if available
			if (this.EnabledActivities.Count > 0)
			{
				// Create a new context for activity and listen for activity to finish
				ActivityExecutionContext childContext = context.ExecutionContextManager.CreateExecutionContext(this.EnabledActivities[0]);
				// Each row gets a new context, so the handler is attached per instance and removed
				// again in OnChildClose.
				childContext.Activity.Closed += new System.EventHandler<ActivityExecutionStatusChangedEventArgs>(OnChildClose);
				childContext.ExecuteActivity(childContext.Activity);
			} // end if child still working
			else
			{
				// no child activity, so move on through the rows until done

				// more rows to process & we are executing (not canceling)!
				if ((this.ExecutionStatus == ActivityExecutionStatus.Executing) && !ExecuteNext(context))
				{
					// Recursion runs once per row when there is no child. A very large view
					// therefore nests deeply, about one stack frame per row.
					context.CloseActivity();
				}
			}

			// True means either a row was found and work was started, or the childless loop has
			// already finished the rows and closed.
			return true;
		}

		/// <summary>
		/// When the child activity completes, move on to the next row or close
		/// </summary>
		private void OnChildClose(object sender, ActivityExecutionStatusChangedEventArgs e)
		{
			ArgumentCheck.IsNotNull(e, "e");
			ArgumentCheck.IsInstanceOfType(typeof(ActivityExecutionContext), sender, "sender");
			ActivityExecutionContext context = sender as ActivityExecutionContext;
			// The sender is this activity's own context, not the child's. CloseActivity on it
			// closes the iterator.
			ArgumentCheck.IsInstanceOfType(typeof(DataViewIteratorActivity), context.Activity, "context.Activity");

			// No need to listen to the activity anymore
			e.Activity.Closed -= new System.EventHandler<ActivityExecutionStatusChangedEventArgs>(OnChildClose);

			// tell the context manager that this activity has finished running
			context.ExecutionContextManager.CompleteExecutionContext(context.ExecutionContextManager.GetExecutionContext(e.Activity));

			// close us if we've been told to cancel
			if (this.ExecutionStatus == ActivityExecutionStatus.Canceling)
			{
				// A cancel request stops the loop after the current child finishes; the remaining
				// rows are skipped.
				context.CloseActivity();
			}
			else
			{
				// more rows to process
				if ((this.ExecutionStatus == ActivityExecutionStatus.Executing) && !ExecuteNext(context))
				{
					context.CloseActivity();
				}
			}
		}
	}
}
