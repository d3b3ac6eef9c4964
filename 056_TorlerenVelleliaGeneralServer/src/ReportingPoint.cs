using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Torleren.Vellelia.General.Common.Data;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.Validation;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Constants;
using Torleren.Vellelia.General.Server.DataDelivery;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// A reporting point: an item that captures records of its fields into the module's data
	/// tables, and whose records users insert and edit.
	/// </summary>
	public abstract class ReportingPoint : ApplicationsItem
	{
		/// <summary>
		/// The names of the standard fields that every reporting point has.
		/// </summary>
		static readonly string[] standardFieldNames = { FieldConstants.Name.Location, FieldConstants.Name.CreatedBy, FieldConstants.Name.Manual };

		protected ReportingPoint(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the folder of the point's fields.
		/// </summary>
		public virtual FieldsFolder FieldsFolder
		{
			get { return GetFirstChildItemByType(typeof(FieldsFolder)) as FieldsFolder; }
		}

		/// <summary>
		/// Defines the standard fields of every reporting point in the folder.
		/// </summary>
		public static void AddStandardFieldDefinitions(ApplicationsItem fieldsFolder)
		{
			foreach (string name in standardFieldNames)
			{
				FieldDefinition field = fieldsFolder.AddNew<FieldDefinition>(name);
				field.DataType = name == FieldConstants.Name.Manual ? typeof(bool) : typeof(string);
				field.TableType = TableType.Sample;
			}
		}

		/// <summary>
		/// Adds the standard fields of every reporting point to the folder, linked to those of
		/// the module's standard item.
		/// </summary>
		public static void AddStandardFieldDefinitions(ApplicationsItem fieldsFolder, ApplicationsItem standardItem)
		{
			foreach (string name in standardFieldNames)
			{
				FieldDefinition field = fieldsFolder.AddNew<FieldDefinition>(name);
				field.Definition = fieldsFolder.Project.AllItems[standardItem.FullName + "." + ModuleConfiguration.StandardFieldsName + "." + name];
			}
		}

		/// <summary>
		/// Captures a record now: the named values of the fields, taken at the capture time over
		/// the duration, go through the module's data manager. Returns the record's set id.
		/// </summary>
		public int Capture(DateTime captureTime, TimeSpan duration, IDictionary namedValues)
		{
			ReportingPointDataSubmission submission = BuildDataSubmission(captureTime, duration, null);
			foreach (DictionaryEntry entry in namedValues)
			{
				string name = (string)entry.Key;
				FieldDefinition field = FieldsFolder == null ? null : FieldsFolder.Items[name] as FieldDefinition;
				DataSubmissionValue value = new DataSubmissionValue(name, entry.Value);
				if (field != null)
				{
					value.StringType = field.StringType;
				}
				submission.Values[name] = value;
			}
			DataRepository.GetDataRepository(Project).GetDataManager(GetType().Assembly).ProcessDataSubmission(submission);
			return submission.SetId;
		}

		/// <summary>
		/// Inserts a record that a user entered; returns the number of records inserted.
		/// </summary>
		public int InsertSampleData(EditedDataDescriptorCollection data)
		{
			return OnInsertSampleData(data);
		}

		/// <summary>
		/// Updates a record that a user edited; returns the number of records updated.
		/// </summary>
		public int UpdateSampleData(EditedDataDescriptorCollection data)
		{
			return OnUpdateSampleData(data);
		}

		/// <summary>
		/// Updates the records of the data set's first table, one a row.
		/// </summary>
		public int UpdateSampleData(DataSet dataSet)
		{
			return OnUpdateSampleData(dataSet);
		}

		protected virtual int OnUpdateSampleData(DataSet dataSet)
		{
			throw new NotSupportedException(GetType().Name + " does not update records");
		}

		/// <summary>
		/// Raised when a record of the point changed.
		/// </summary>
		public event EventHandler<RecordChangedEventArgs> RecordChanged;

		/// <summary>
		/// Gets whether anyone listens to record changes.
		/// </summary>
		protected bool RecordChangedRequired { get { return RecordChanged != null; } }

		protected virtual void OnRecordChanged(RecordChangedEventArgs e)
		{
			EventHandler<RecordChangedEventArgs> handler = RecordChanged;
			if (handler != null)
			{
				handler(this, e);
			}
		}

		/// <summary>
		/// Gets the data manager of the point's module.
		/// </summary>
		protected DataManager ModuleDataManager
		{
			get { return DataRepository.GetDataRepository(Project).GetDataManager(GetType().Assembly); }
		}

		/// <summary>
		/// Gets the descriptors of the point's fields.
		/// </summary>
		public FieldDescriptorCollection GetFieldDescriptors()
		{
			FieldDescriptorCollection descriptors = new FieldDescriptorCollection();
			FillFieldDescriptors(descriptors);
			return descriptors;
		}

		/// <summary>
		/// Adds the descriptors of the point's fields.
		/// </summary>
		public virtual void FillFieldDescriptors(FieldDescriptorCollection descriptors)
		{
			if (FieldsFolder != null)
			{
				foreach (Item item in FieldsFolder.Items)
				{
					FieldDefinition field = item as FieldDefinition;
					if (field != null)
					{
						field.FillFieldDescriptors(descriptors);
					}
				}
			}
		}

		/// <summary>
		/// Gets a data set of one new record, a column a field, with the fields' defaults.
		/// </summary>
		public virtual DataSet GetNewSampleDataSet(QueryFlags queryFlags)
		{
			DataSet dataSet = new DataSet();
			DataTable table = dataSet.Tables.Add(TableName.Data);
			foreach (FieldDescriptor descriptor in GetFieldDescriptors().Values)
			{
				table.Columns.Add(descriptor.Name, descriptor.DataType ?? typeof(string));
			}
			table.Rows.Add(table.NewRow());
			DateTime now = DateTime.UtcNow;
			if (FieldsFolder != null)
			{
				foreach (Item item in FieldsFolder.Items)
				{
					FieldDefinition field = item as FieldDefinition;
					if (field != null)
					{
						field.FillManualRecord(dataSet, queryFlags, now);
					}
				}
			}
			return dataSet;
		}

		protected virtual int OnInsertSampleData(EditedDataDescriptorCollection data)
		{
			throw new NotSupportedException(GetType().Name + " does not insert records");
		}

		protected virtual int OnUpdateSampleData(EditedDataDescriptorCollection data)
		{
			throw new NotSupportedException(GetType().Name + " does not update records");
		}

		/// <summary>
		/// Builds the submission of a capture; a new one for the point when none is given.
		/// </summary>
		protected virtual ReportingPointDataSubmission BuildDataSubmission(DateTime captureTime, TimeSpan duration,
			ReportingPointDataSubmission dataSubmission)
		{
			return dataSubmission ?? new ReportingPointDataSubmission(captureTime, FullName);
		}

		/// <summary>
		/// Tells the point's late-bound data that records were edited.
		/// </summary>
		protected virtual void NotifyLateBoundDataOfEditedData(EditedDataDescriptorCollection data)
		{
		}

		protected override void OnCreated()
		{
			base.OnCreated();
			CreateChildFolders();
		}

		/// <summary>
		/// Creates the point's child folders.
		/// </summary>
		protected virtual void CreateChildFolders()
		{
			AddFieldsFolder(Project);
			AddLateBoundDataFolder(Project);
		}

		/// <summary>
		/// Adds the folder of the point's fields with the standard fields.
		/// </summary>
		protected virtual void AddFieldsFolder(Project project)
		{
			AddStandardFieldDefinitions(AddNew<FieldsFolder>("Fields"));
		}

		/// <summary>
		/// Adds the folder of the point's late-bound data; a point has none by default.
		/// </summary>
		protected virtual void AddLateBoundDataFolder(Project project)
		{
		}

		/// <summary>
		/// Gets whether the point's late-bound data folder is valid; true without one.
		/// </summary>
		protected virtual bool HasValidLateBoundDataFolder()
		{
			return true;
		}

		protected override bool OnValidate()
		{
			bool isValid = base.OnValidate();
			return HasValidLateBoundDataFolder() && isValid;
		}
	}

	/// <summary>
	/// How a record changed.
	/// </summary>
	public enum RecordChangeAction
	{
		Inserted,
		Updated,
		Deleted
	}

	/// <summary>
	/// A record of a reporting point changed.
	/// </summary>
	public class RecordChangedEventArgs : EventArgs
	{
		public RecordChangedEventArgs(VelleliaRecord record, RecordChangeAction action)
		{
			Record = record;
			Action = action;
		}

		public VelleliaRecord Record { get; private set; }
		public RecordChangeAction Action { get; private set; }
	}

	/// <summary>
	/// Checks that a reporting point has its fields folder.
	/// </summary>
	public class ReportingPointValidator<T> : ItemTypeValidator where T : ReportingPoint
	{
		public override bool Validate(Item item)
		{
			T point = (T)item;
			if (point.FieldsFolder == null)
			{
				point.WriteTraceMessage(new ValidateDiagnosticMessage(false, point,
					AssemblyResources.GetString("ReportingPoint.InvalidFieldsFolder.Error")));
				return false;
			}
			return true;
		}
	}

	/// <summary>
	/// A reporting point whose captures its conditions start.
	/// </summary>
	public abstract class CaptureConditionReportingPoint : ReportingPoint
	{
		protected CaptureConditionReportingPoint(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		protected override void CreateChildFolders()
		{
			base.CreateChildFolders();
			AddNew<ConditionsFolder>(AssemblyResources.GetString("ConditionsFolder.Name"), ChangeContext.System);
		}
	}

	/// <summary>
	/// The folder of a reporting point's capture conditions.
	/// </summary>
	[NoItemDisplay]
	[ChildAllowed(typeof(CaptureCondition))]
	public class ConditionsFolder : ApplicationsItem
	{
		protected ConditionsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Adds a capture condition.
		/// </summary>
		public CaptureCondition AddCondition()
		{
			return AddNew<CaptureCondition>();
		}
	}

	/// <summary>
	/// A condition on which its reporting point captures a record.
	/// </summary>
	[ItemDisplay("Capture Condition", "Items", "Resources.Icons.Condition.ico")]
	public class CaptureCondition : ApplicationsItem
	{
		protected CaptureCondition(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}
}
