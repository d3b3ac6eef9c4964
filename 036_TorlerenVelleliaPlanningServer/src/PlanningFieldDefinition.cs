using System;
using System.ComponentModel;
using System.Data;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.General;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Server;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Processing;
using Torleren.Vellelia.Runtime.Data.Streams;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Enums;
using Torleren.Vellelia.General.Common.Helper;
using Torleren.Vellelia.General.Common.Constants;
using ValueType = Torleren.Vellelia.General.Common.ValueType;

namespace Torleren.Vellelia.Planning.Server
{
	/// <summary>
	/// Summary description for PlanningFieldDefinition.
	/// </summary>
	[ParentAllowed(typeof(PlanningFieldsFolder))]
	[ItemDisplay("Field", "Items", "Resources.Icons.PlanningFieldDefinition.ico")]
	[NoChildrenAllowed]
	public class PlanningFieldDefinition : FieldDefinition
	{
		/// <summary>
		/// These names are the keys into the property bags; renaming one changes which stored
		/// property is read.
		/// </summary>
		const string fieldTypePropertyName = "FieldType";
		const string rawFieldValuesPropertyName = "RawFieldValues";
		const string historicalFieldExpressionPropertyName = "HistoricalFieldExpression";
		const string associatedModelPropertyName = "AssociatedModel";
		const string hasActualPropertyName = "HasActual";

		#region Constructors

		/// <summary>
		/// Internal constructor for the Item class, this is used by the schema system
		/// to construct a strongly typed copy of the item.
		/// </summary>  
		protected PlanningFieldDefinition(Project project, ItemRow itemDataRow) :
			base(project, itemDataRow)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Sets or gets a historical expression used to calculate the 
		/// historical values for this field.
		/// </summary>
		[ConfigProperty]
		[Category("FieldDefinition.Behavior.Category")]
		[Description("FieldDefinition.HistoricalFieldExpression.Description")]
		[HistoricalOperation(typeof(HistoricalExpression), rawFieldValuesPropertyName)]	
		public HistoricalExpressionConfig HistoricalFieldExpression
		{
			get
			{
				return (HistoricalExpressionConfig) Properties[historicalFieldExpressionPropertyName];	

			}
			set
			{
				Properties[historicalFieldExpressionPropertyName] = value;
			}
		}

		/// <summary>
		/// Gets the raw field values for this field.
		/// </summary>
		[HistoricalProperty(AllowTypeChangeOnWrite = true)]
		public SampleStream RawFieldValues
		{
			get
			{
				return (SampleStream) Properties[rawFieldValuesPropertyName];
			}
		}
		/// <summary>
		/// Gets or sets the field type.
		/// </summary>
		[ConfigProperty]
		[DefaultValue(PlanningFieldType.Other)]
		[Description("PlanningFieldDefinition.FieldType.Description")]
		[RefreshProperties(RefreshProperties.All)]
		[Category("PlanningFieldDefinition.Behavior.Category")]
		public PlanningFieldType FieldType
		{
			get
			{
				return (PlanningFieldType)ConfigProperties[fieldTypePropertyName];
			}
			set
			{
				ConfigProperties[fieldTypePropertyName] = value;
			}
		}

		/// <summary>
		/// Gets or sets the has actual flag.
		/// </summary>
		[ConfigProperty]
		[DefaultValue(false)]
		[Description("PlanningFieldDefinition.HasActual.Description")]
		[Category("PlanningFieldDefinition.Behavior.Category")]
		public bool HasActual
		{
			get
			{
				return (bool)ConfigProperties[hasActualPropertyName];
			}
			set
			{
				ConfigProperties[hasActualPropertyName] = value;
			}
		}

		/// <summary>
		/// Gets if this field type should show the associated model property. True for
		/// non-string values that are not tariff lookups.
		/// </summary>
		[Browsable(false)]
		public override bool AssociatedModelBrowsable
		{
			get
			{
				return (StringType == StringType.NotString && !IsTariffLookup);
			}
		}

		#endregion

		#region Overridden Properties

		/// <summary>
		/// Gets whether data availability type is read only.
		/// </summary>
		[Browsable(false)]
		public override bool DataAvailabilityTypeReadOnly { get { return true; } }

		/// <summary>
		/// Overridden to make this "Browsable" when the field is a calculation
		/// </summary>
		[Browsable(false)]
		public override bool CalculationTypeBrowsable
		{
			get
			{
				return (Action == ActionType.CalculateFieldValue);
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns true if this field is an ID field.
		/// </summary>
		/// <returns></returns>
		public override bool IsFieldID()
		{
			return (FieldType == PlanningFieldType.ID);
		}

		/// <summary>
		/// Obtains a field descriptor based on information from the field value definition
		/// (in most cases this will be *this*)
		/// </summary>
		/// <param name="fdValue">field definition of the value</param>
		/// <returns>field descriptor</returns>
		protected override FieldDescriptor GetFieldValueFieldDescriptor(IFieldDefinition fdValue)
		{
			FieldDescriptor fd = base.GetFieldValueFieldDescriptor(fdValue);
			fd.FieldType = FieldType.ToString();
			// for id get the idtype from this classes id
			if (FieldType == PlanningFieldType.ID)
			{
				fd.FieldSubType = FieldIDType.ToString();
			}
			return (fd);
		}

		/// <summary>
		/// Fills the descriptors with all data access fields for this field.
		/// Variables will override this to include status field
		/// </summary>
		/// <param name="descriptors">FieldDescriptorCollection to fill</param>
		public override void FillFieldDescriptors(FieldDescriptorCollection descriptors)
		{
			// With HasActual two descriptors are added, the value under Name and the actual under
			// "Name.Actual", and the actual is checked only when the value itself was newly added.
			if (HasActual)
			{
				// Add the field value
				if (!descriptors.Contains(Name))
				{
					FieldDescriptor fdValue = GetFieldValueFieldDescriptor(this);
					fdValue.ValueType = ValueType.PlannedValue;
					descriptors.Add(fdValue);

					// Add the actual field
					if (!descriptors.Contains(string.Format(DisplayFormatInfo.InvariantDisplayFormat,
						"{0}.{1}", Name, FieldConstants.SubFieldName.Actual)))
					{
						FieldDescriptor fdActual = GetFieldValueFieldDescriptor(this);
						// The actual descriptor also carries the planned-value type; it is told
						// apart by its name suffix, FieldValueName and the "actual" field type.
						fdActual.ValueType = ValueType.PlannedValue;
						fdActual.Name += string.Format(DisplayFormatInfo.InvariantDisplayFormat, ".{0}", FieldConstants.SubFieldName.Actual);
						fdActual.DisplayNames = StringSet.Join(".", fdActual.DisplayNames,
							AssemblyResources.GetStringSet("Planning.StandardField.Actual.DisplayName", Project.Languages));
						fdActual.FieldValueName = FieldConstants.SubFieldName.Actual;
						fdActual.FieldType = "actual";
						// Cleared so the actual column is not tied to the target field that the
						// planned value may point at.
						fdActual.TargetFieldDescriptor = null;
						descriptors.Add(fdActual);
					}
				}
			}
			else
			{
				// Add the field value
				if (!descriptors.Contains(Name))
				{
					FieldDescriptor fdValue = GetFieldValueFieldDescriptor(this);
					fdValue.ValueType = ValueType.PlannedValue;
					descriptors.Add(fdValue);
				}
			}
		}

		/// <summary>
		/// Allows this field to add detailed descriptors specific to each data type. 
		/// </summary>
		public override void FillMaskDetails(Dictionary<string, List<string>> maskSet)
		{
			// Without a parent reporting point no mask entries are added at all.
			Item parentItem = GetParentReportingPoint();

			if (parentItem != null)
			{
				// Add the field value
				addFieldToMaskDetails(parentItem.FullName, Name, maskSet);

				if (HasActual)
				{
					// Add the actual field
					addFieldToMaskDetails(parentItem.FullName, string.Format(DisplayFormatInfo.InvariantDisplayFormat,
						"{0}.{1}", Name, FieldConstants.SubFieldName.Actual), maskSet);
				}
			}
		}

		/// <summary>
		/// Fills the data system with a record for a Manual point
		/// </summary>
		/// <param name="defaultData">The dataset to fill the data for.</param>
		/// <param name="queryFlags">combination of QueryFlags values</param>
		/// <param name="sampleUtc">The sample time for the record.</param>
		public override void FillManualRecord(DataSet defaultData, QueryFlags queryFlags, DateTime sampleUtc)
		{
			// Set the base values in the response message.
			base.FillManualRecord(defaultData, queryFlags, sampleUtc);

			// Check if a sample exists at that sample time
			try
			{
				// Any failure here, including a missing sample or a failed cast, is only traced,
				// so the record keeps the base defaults.
				Sample recordToDisplay = (Sample)RawFieldValues[sampleUtc];

				//a record came to be here only when the plan is not canceled
				if ((!recordToDisplay.IsNotAvailable) && (recordToDisplay.Value != null))
				{
						// Add the data value to the message
					ResultSetHelper.AddDefaultValue(defaultData, Name, queryFlags, TableType, 
						recordToDisplay.Value, DataType);
				}
			}
			catch (Exception e)
			{
				WriteTraceMessage(e, "Unable to FillManualRecord()");
			}
		}

		/// <summary>
		/// Each field name maps to the list of reporting points using it; a point that is added
		/// twice is listed twice.
		/// </summary>
		static void addFieldToMaskDetails(string objectId, string name, IDictionary<string, List<string>> maskSet)
		{
			if (!maskSet.ContainsKey(name))
			{
				maskSet.Add(name, new List<string>());
			}
			maskSet[name].Add(objectId);
		}

		#endregion
	}
}
