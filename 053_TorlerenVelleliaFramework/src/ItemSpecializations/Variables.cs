using System;
using System.ComponentModel;
using System.Globalization;
using Torleren.Vellelia.Data;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Helpers;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// An item with a value of a .NET type.
	/// </summary>
	public interface IDataTyped
	{
		TypeCode DataType { get; set; }
	}
}

namespace Torleren.Vellelia.Framework.ItemSpecializations
{
	/// <summary>
	/// A runtime variable: a typed value that downloads write.
	/// </summary>
	public abstract class VariableBase : Item
	{
		protected VariableBase(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		/// <summary>
		/// Gets the type of the variable's samples.
		/// </summary>
		public abstract SampleTypeCode SampleTypeCode { get; }

		/// <summary>
		/// Gets whether the value can not be written.
		/// </summary>
		public abstract bool ValueReadOnly { get; }

		/// <summary>
		/// Gets or sets the current value.
		/// </summary>
		public abstract object Value { get; set; }

		/// <summary>
		/// Writes a sample; false when the variable refuses it.
		/// </summary>
		public abstract bool Write(Sample sample);
	}

	/// <summary>
	/// A variable whose value the server keeps in memory.
	/// </summary>
	[ItemDisplay("Variable", "Items", "Resources.Icons.Variable.ico")]
	public class Variable : VariableBase
	{
		object value;

		protected Variable(Project project, ItemRow itemDataRow) : base(project, itemDataRow) { }

		[ConfigProperty, DefaultValue(SampleTypeCode.Double)]
		public SampleTypeCode DataType
		{
			get { return (SampleTypeCode)ConfigProperties["DataType"]; }
			set { ConfigProperties["DataType"] = value; }
		}

		[ConfigProperty, DefaultValue(false)]
		public bool ReadOnly
		{
			get { return (bool)ConfigProperties["ReadOnly"]; }
			set { ConfigProperties["ReadOnly"] = value; }
		}

		public override SampleTypeCode SampleTypeCode { get { return DataType; } }

		public override bool ValueReadOnly { get { return ReadOnly; } }

		public override object Value
		{
			get { return value; }
			set { this.value = value; }
		}

		/// <summary>
		/// Takes the sample's value, in the variable's type, when the variable runs, is
		/// writable and the value converts.
		/// </summary>
		public override bool Write(Sample sample)
		{
			if (RunState != RunState.Running || ValueReadOnly || sample.SampleTypeCode != SampleTypeCode || sample.Value == null)
			{
				return false;
			}
			try
			{
				value = Convert.ChangeType(sample.Value, SampleTypeCodeHelper.ConvertToTypeCode(SampleTypeCode), CultureInfo.InvariantCulture);
				return true;
			}
			catch (FormatException)
			{
				return false;
			}
			catch (InvalidCastException)
			{
				return false;
			}
		}
	}
}
