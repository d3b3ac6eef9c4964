using System;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemReplication;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.General.Common.Enums;

namespace Torleren.Vellelia.General.Server
{
	/// <summary>
	/// A folder of field definitions.
	/// </summary>
	[ChildAllowed(typeof(FieldDefinition))]
	public class FieldsFolder : ApplicationsItem
	{
		protected FieldsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// The definition of a field of a reporting point. A field whose <see cref="Definition"/> is
	/// set takes the settings of that field, the standard one, for every setting not made
	/// locally.
	/// </summary>
	[ItemDisplay("Field", "Items", "Resources.Icons.Field.ico")]
	public class FieldDefinition : ApplicationsItem, IFieldDefinition, IReplicableItem
	{
		protected FieldDefinition(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the default category of a table's fields in each language.
		/// </summary>
		public static StringSet GetDefaultCategory(TableType tableType, DisplayLanguageInfo[] languages)
		{
			return AssemblyResources.GetStringSet("FieldDefinition.Category." + tableType, languages);
		}

		/// <summary>
		/// Gets the default sub-category of a table's fields in each language.
		/// </summary>
		public static StringSet GetDefaultSubCategory(TableType tableType, DisplayLanguageInfo[] languages)
		{
			return AssemblyResources.GetStringSet("FieldDefinition.SubCategory." + tableType, languages);
		}

		/// <summary>
		/// Gets or sets the standard field this one takes its settings from.
		/// </summary>
		[Browsable(false)]
		public Item Definition { get; set; }


		[ConfigProperty, DefaultValue(typeof(string))]
		public Type DataType { get { return (Type)get("DataType"); } set { set("DataType", value); } }

		[ConfigProperty, DefaultValue(TableType.NormalData)]
		public TableType TableType { get { return (TableType)get("TableType"); } set { set("TableType", value); } }

		[ConfigProperty, DefaultValue(StringType.String)]
		public virtual StringType StringType { get { return (StringType)get("StringType"); } set { set("StringType", value); } }

		[ConfigProperty, DefaultValue(ActionType.Set)]
		public ActionType Action { get { return (ActionType)get("Action"); } set { set("Action", value); } }

		[ConfigProperty, DefaultValue(FieldCalculationType.None)]
		public virtual FieldCalculationType CalculationType { get { return (FieldCalculationType)get("CalculationType"); } set { set("CalculationType", value); } }

		[ConfigProperty]
		public object AccumulatorThreshold { get { return get("AccumulatorThreshold"); } set { set("AccumulatorThreshold", value); } }

		[ConfigProperty, DefaultValue(FieldIDType.Text)]
		public FieldIDType FieldIDType { get { return (FieldIDType)get("FieldIDType"); } set { set("FieldIDType", value); } }

		[ConfigProperty, DefaultValue(true)]
		public bool ShowInGrid { get { return (bool)get("ShowInGrid"); } set { set("ShowInGrid", value); } }

		[ConfigProperty, DefaultValue(true)]
		public bool ShowInDetails { get { return (bool)get("ShowInDetails"); } set { set("ShowInDetails", value); } }

		[ConfigProperty, DefaultValue(true)]
		public bool PasteInGrid { get { return (bool)get("PasteInGrid"); } set { set("PasteInGrid", value); } }

		[ConfigProperty, DefaultValue(true)]
		public bool AllowEdit { get { return (bool)get("AllowEdit"); } set { set("AllowEdit", value); } }

		[ConfigProperty, DefaultValue(false)]
		public bool IsMandatory { get { return (bool)get("IsMandatory"); } set { set("IsMandatory", value); } }

		[ConfigProperty, DefaultValue(true)]
		public virtual bool Filterable { get { return (bool)get("Filterable"); } set { set("Filterable", value); } }

		[ConfigProperty]
		public string UsageType { get { return (string)get("UsageType"); } set { set("UsageType", value); } }

		[ConfigProperty]
		public StringSet Category { get { return (StringSet)get("Category"); } set { set("Category", value); } }

		[ConfigProperty]
		public StringSet SubCategory { get { return (StringSet)get("SubCategory"); } set { set("SubCategory", value); } }



		[ConfigProperty, DefaultValue(0)]
		public int MaximumEditLength { get { return (int)get("MaximumEditLength"); } set { set("MaximumEditLength", value); } }

		[ConfigProperty, DefaultValue(PropertyVisibility.Visible)]
		public PropertyVisibility Visibility { get { return (PropertyVisibility)get("Visibility"); } set { set("Visibility", value); } }

		[ConfigProperty]
		public string Units { get { return (string)get("Units"); } set { set("Units", value); } }

		[ConfigProperty]
		public string SummaryType { get { return (string)get("SummaryType"); } set { set("SummaryType", value); } }

		[ConfigProperty]
		public string DisplayFormat { get { return (string)get("DisplayFormat"); } set { set("DisplayFormat", value); } }

		[ConfigProperty]
		public ComparableStringCollection AllowedValues { get { return (ComparableStringCollection)get("AllowedValues"); } set { set("AllowedValues", value); } }

		[ConfigProperty]
		public byte[] DisplayIconBytes { get { return (byte[])get("DisplayIconBytes"); } set { set("DisplayIconBytes", value); } }

		[Browsable(false)]
		public virtual bool DataAvailabilityTypeBrowsable { get { return Action == ActionType.Set; } }

		[Browsable(false)]
		public virtual bool AccumulatorThresholdBrowsable { get { return IsPossibleAccumulator(); } }

		[Browsable(false)]
		public virtual bool CalculationTypeBrowsable { get { return true; } }

		[ConfigProperty]
		public object Minimum { get { return get("Minimum"); } set { set("Minimum", value); } }

		[ConfigProperty, DefaultValue(false)]
		public bool IsTariffLookup { get { return (bool)get("IsTariffLookup"); } set { set("IsTariffLookup", value); } }

		[Browsable(false)]
		public virtual bool AssociatedModelBrowsable { get { return StringType == StringType.NotString; } }

		[Browsable(false)]
		public virtual bool DataAvailabilityTypeReadOnly { get { return false; } }

		/// <summary>
		/// Adds the descriptors of the field's values that are not there yet.
		/// </summary>
		public virtual void FillFieldDescriptors(FieldDescriptorCollection descriptors)
		{
			if (!descriptors.Contains(Name))
			{
				descriptors.Add(GetFieldValueFieldDescriptor(this));
			}
		}

		/// <summary>
		/// Adds, per value name, the objects that show it.
		/// </summary>
		public virtual void FillMaskDetails(Dictionary<string, List<string>> maskSet)
		{
			Item point = GetParentReportingPoint();
			if (point != null)
			{
				if (!maskSet.ContainsKey(Name))
				{
					maskSet.Add(Name, new List<string>());
				}
				maskSet[Name].Add(point.FullName);
			}
		}

		/// <summary>
		/// Fills the field's default in a new manual record.
		/// </summary>
		public virtual void FillManualRecord(DataSet defaultData, QueryFlags queryFlags, DateTime sampleUtc)
		{
		}

		/// <summary>
		/// Gets the values a user may pick, or null for any.
		/// </summary>
		protected virtual DataSet GetAllowedValues()
		{
			return null;
		}

		/// <summary>
		/// Gets the reporting point the field belongs to, or null.
		/// </summary>
		public ReportingPoint GetParentReportingPoint()
		{
			Item item = Parent;
			while (item != null && !(item is ReportingPoint))
			{
				item = item.Parent;
			}
			return (ReportingPoint)item;
		}

		/// <summary>
		/// Gets whether the field's values can be accumulated: it holds numbers.
		/// </summary>
		public bool IsPossibleAccumulator()
		{
			Type type = DataType;
			return type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(float) || type == typeof(decimal);
		}

		/// <summary>
		/// Gets whether the field identifies the record.
		/// </summary>
		public virtual bool IsFieldID()
		{
			return false;
		}

		/// <summary>
		/// Gets the descriptor a client is given of this field.
		/// </summary>
		public FieldDescriptor GetFieldDescriptor()
		{
			return GetFieldValueFieldDescriptor(this);
		}

		/// <summary>
		/// Describes the field whose settings are given.
		/// </summary>
		protected virtual FieldDescriptor GetFieldValueFieldDescriptor(IFieldDefinition fdValue)
		{
			FieldDescriptor descriptor = new FieldDescriptor(fdValue.Name, fdValue.DataType);
			descriptor.DisplayName = DisplayName[Culture.Instance.CurrentUICulture];
			descriptor.DisplayNames = DisplayName;
			descriptor.TableType = fdValue.TableType;
			descriptor.CanShow = ShowInGrid;
			descriptor.DisplayFormat = DisplayFormat;
			descriptor.SummaryMethod = SummaryType;
			descriptor.Units = Units;
			descriptor.DisplayOrder = DisplayOrderGroup * 1000 + DisplayOrderIndex;
			return descriptor;
		}

		object get(string name)
		{
			FieldDefinition definition = Definition as FieldDefinition;
			return definition != null && !ConfigProperties.Contains(name) ? definition.get(name) : ConfigProperties[name];
		}

		void set(string name, object value)
		{
			ConfigProperties[name] = value;
		}
	}

	/// <summary>
	/// A field folder of a capture-condition reporting point.
	/// </summary>
	[ChildAllowed(typeof(CaptureConditionFieldDefinition))]
	public class CaptureConditionFieldsFolder : FieldsFolder
	{
		protected CaptureConditionFieldsFolder(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// A field of a capture-condition reporting point.
	/// </summary>
	public class CaptureConditionFieldDefinition : FieldDefinition
	{
		protected CaptureConditionFieldDefinition(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}

	/// <summary>
	/// A range of a field's values.
	/// </summary>
	public class ThresholdRange : ApplicationsItem
	{
		protected ThresholdRange(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }
	}
}
