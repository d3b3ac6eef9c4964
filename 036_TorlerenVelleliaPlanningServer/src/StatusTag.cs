/*
 * A child of a tag-download action that names a destination variable and three values to write to
 * it: reset, success and failure. The data type, destination and values are all stored in
 * ConfigProperties. Setting a value converts it to the current DataType, and changing DataType
 * converts the stored values again. Reset and Signal write a value only when this item and the
 * destination are running and the value matches DataType. Validate reports a missing, read-only or
 * mismatched destination and missing or wrongly typed values. TagDownloadAction reads Destination
 * and the values directly to build its own write transactions.
 */
using Torleren.Vellelia.Data;
using System;
using System.ComponentModel;
using System.Drawing.Design;

using Torleren.Vellelia.Framework;
using Torleren.Vellelia.Framework.ItemSpecializations;
using Torleren.Vellelia.General.Server;
using Torleren.Vellelia.Planning.Recipe.Server.Helper;
using Torleren.Vellelia.Planning.Server.UserInterface;
using Torleren.Vellelia.Runtime.Data;
using Torleren.Vellelia.Runtime.Data.Helpers;
using Torleren.Vellelia.UIElements;
using Torleren.Common;
using Torleren.Common.Globalization;
using Torleren.Vellelia.General.Common;
using Torleren.Vellelia.Planning.Recipe.Server;
using Torleren.Vellelia.General.Common.Constants;
using System.Text;

namespace Torleren.Vellelia.Planning.Server
{
	[ParentAllowed(typeof(TagDownloadAction))]
	[NoChildrenAllowed()]
	[ItemDisplay("Download Status Tag", "Items", "Resources.Icons.StatusTag.ico")]
	public sealed class StatusTag : ApplicationsItem, IDataTyped, IValidate, IDestination
	{
		/// <summary>
		/// These names are the ConfigProperties keys. The value names also appear as labels in
		/// validation messages, and dataTypePropertyName is matched in OnPropertyChanged.
		/// </summary>
		private const string dataTypePropertyName = "DataType";
		private const string destinationPropertyName = "Destination";
		private const string resetValuePropertyName = "ResetValue";
		private const string successValuePropertyName = "SuccessValue";
		private const string failureValuePropertyName = "FailureValue";
		private StatusTag(Project project, Data.ItemRow itemDataRow)
			: base(project, itemDataRow)
		{

		}

		#region Overrides for when the state of this item changes

		protected override bool OnValidate()
		{
			bool validationSucceeded = base.OnValidate();

			Torleren.Vellelia.General.Common.MessageDataDescriptor validateMessage = new Torleren.Vellelia.General.Common.MessageDataDescriptor();
			// &= keeps an earlier failure and still runs Validate, so its messages are collected.
			validationSucceeded &= Validate(ref validateMessage);

			// Validate merges its errors here, so only a failing check produces a trace message.
			if (!validateMessage.IsEmpty())
			{
				this.WriteTraceMessage(new Torleren.Vellelia.Framework.ValidateDiagnosticMessage(false, this, validateMessage.Message));
			}

			return validationSucceeded;
		}

		/// <summary>
		/// When the data type changes, the stored values are converted to the new type.
		/// </summary>
		protected override void OnPropertyChanged(ItemPropertyChangedEventArgs e)
		{
			base.OnPropertyChanged(e);

			switch (e.PropertyName)
			{
				case dataTypePropertyName:
					// e.Value carries the new data type. The cast assumes it is a TypeCode.
					TypeCode typeCode = (TypeCode)e.Value;
					// A null value stays null. Any other value is converted and then passes
					// through its property setter, which converts it against DataType before
					// storing it.
					ResetValue = changeType(ResetValue, typeCode);
					SuccessValue = changeType(SuccessValue, typeCode);
					FailureValue = changeType(FailureValue, typeCode);
					break;
			}
		}
		#endregion

		#region Implementation of IValidate
		/// <summary>
		/// All four checks run even after one fails, so a single call can report several errors at
		/// once.
		/// </summary>
		public bool Validate(ref MessageDataDescriptor messageData)
		{
			bool validationSucceededed = true;

			validationSucceededed &= validateDestination(ref messageData);

			// The property names are passed so that each message can say which value is at fault.
			validationSucceededed &= validateValue(ref messageData, resetValuePropertyName, ResetValue);

			validationSucceededed &= validateValue(ref messageData, successValuePropertyName, SuccessValue);

			validationSucceededed &= validateValue(ref messageData, failureValuePropertyName, FailureValue);

			return validationSucceededed;
		}
		#endregion

		#region Implementation  of IDataType

		/// <summary>
		/// Represents the type of all values this variable can contain
		/// </summary>
		[EditorAttribute(typeof(StatusTagDataTypeDropDownListTypeEditor), typeof(UITypeEditor))]
		[DefaultValue(TypeCode.Int32)]
		[RefreshProperties(RefreshProperties.All)]
		[ConfigProperty]
		[global::System.ComponentModel.Category("StatusTag.Behavior.Category")]
		public TypeCode DataType
		{
			get
			{
				// The cast assumes a TypeCode is stored. The declared default is Int32.
				return (TypeCode)ConfigProperties[dataTypePropertyName];
			}

			set
			{
				// Only these eight type codes are accepted. Any other code, for example Boolean or
				// DateTime, throws before anything is stored, so the previous type stays in place.
				switch (value)
				{
					case TypeCode.Char:
					case TypeCode.Byte:
					case TypeCode.Int16:
					case TypeCode.Int32:
					case TypeCode.Int64:
					case TypeCode.Single:
					case TypeCode.Double:
					case TypeCode.String:
						ConfigProperties[dataTypePropertyName] = value;
						break;

					default:
						throw new ArgumentOutOfRangeException("value", value, "Invalid TypeCode");
				}
			}
		}
		#endregion

		#region Implementation of IDestination

		[ItemSelector(typeof(VariableBase), true)]
		[EditorAttribute(typeof(ItemSelectorEditor), typeof(UITypeEditor))]
		[global::System.ComponentModel.Category("StatusTag.Behavior.Category")]
		[ConfigProperty]
		public VariableBase Destination
		{
			get
			{
				// The as-cast returns null when the entry is missing or is not a VariableBase.
				// validateDestination reports that null.
				return ConfigProperties[destinationPropertyName] as VariableBase;
			}
			set
			{
				ConfigProperties[destinationPropertyName] = value;
			}
		}
		#endregion
		#region Reset(); Signal(bool)
		/// <summary>
		/// Used to set the destination variable with the ResetValue value.
		/// </summary>
		public void Reset()
		{
			// Set the destination.
			if (IsRunning && validateValue(ResetValue))
			{
				// This is reached only while running and when ResetValue is non-null, matches
				// DataType and has a non-empty text form. Otherwise nothing is written and nothing
				// is logged.
				signal(ResetValue);

				this.LogVerbose(0, "StatusTag Reset: {0}", ResetValue);
			}
		}

		/// <summary>
		/// Used to set the destination variable with the SuccessValue or FailureValue value.
		/// </summary>
		public void Signal(bool success)
		{
			// Set the destination.
			if (IsRunning)
			{
				// The flag picks SuccessValue or FailureValue. Each is checked the same way as in
				// Reset before it is written.
				if (success)
				{
					if (validateValue(SuccessValue))
					{
						signal(SuccessValue);

						this.LogVerbose(0, "StatusTag Success: {0}", SuccessValue);
					}
				}
				else
				{
					if (validateValue(FailureValue))
					{
						signal(FailureValue);

						this.LogVerbose(0, "StatusTag Failure: {0}", FailureValue);
					}
				}
			}
		}
		#endregion

		#region ResetValue - IDataTyped
		/// <summary>
		/// Value written to the destination when it is reset
		/// </summary>
		[System.ComponentModel.Category("StatusTag.Behavior.Category")]
		[TypeConverter(typeof(IDataTypedConverter))]
		[ConfigProperty]
		public object ResetValue
		{
			get { return ConfigProperties[resetValuePropertyName]; }
			set
			{
				// The value is converted to the current DataType before it is stored. A null value
				// is stored as null.
				ConfigProperties[resetValuePropertyName] = changeType(value, DataType);
			}
		}


		/// <summary>
		/// Under the component-model naming pattern, a value is serialized only when it is
		/// non-null. The matching Reset method clears it to null, which Validate then reports as
		/// missing.
		/// </summary>
		public bool ShouldSerializeResetValue()
		{
			return this.ConfigProperties[resetValuePropertyName] != null;
		}

		public void ResetResetValue()
		{
			this.ConfigProperties[resetValuePropertyName] = null;
		}
		#endregion

		#region SuccessValue - IDataTyped
		/// <summary>
		/// Value written to the destination when success is signalled
		/// </summary>
		[System.ComponentModel.Category("StatusTag.Behavior.Category")]
		[ConfigProperty]
		[TypeConverter(typeof(IDataTypedConverter))]
		public object SuccessValue
		{
			get { return ConfigProperties[successValuePropertyName]; }
			set
			{
				ConfigProperties[successValuePropertyName] = changeType(value, DataType);
			}
		}

		public bool ShouldSerializeSuccessValue()
		{
			return this.ConfigProperties[successValuePropertyName] != null;
		}

		public void ResetSuccessValue()
		{
			this.ConfigProperties[successValuePropertyName] = null;
		}
		#endregion

		#region FailureValue - IDataTyped
		/// <summary>
		/// Value written to the destination when failure is signalled
		/// </summary>
		[System.ComponentModel.Category("StatusTag.Behavior.Category")]
		[TypeConverter(typeof(IDataTypedConverter))]
		[ConfigProperty]
		public object FailureValue
		{
			get { return ConfigProperties[failureValuePropertyName]; }
			set
			{
				ConfigProperties[failureValuePropertyName] = changeType(value, DataType);
			}
		}

		public bool ShouldSerializeFailureValue()
		{
			return this.ConfigProperties[failureValuePropertyName] != null;
		}

		public void ResetFailureValue()
		{
			this.ConfigProperties[failureValuePropertyName] = null;
		}
		#endregion

		#region Internal Methods

		/// <summary>
		/// The value is written straight to the destination's Value, outside any transaction. If
		/// the destination is null or not running, the write is skipped without a message.
		/// </summary>
		private void signal(object value)
		{
			// Set the destination.
			VariableBase destinationItem = Destination;

			// Check that the item has not been deleted
			if (destinationItem != null && destinationItem.RunState == RunState.Running)
			{
				destinationItem.Value = value;
			}
		}

		/// <summary>
		/// Silent check used before writing. For example, with DataType Int32 the value 5 passes,
		/// but the string "5" fails because its type code is String. With DataType String, the
		/// empty string fails because its text length is 0.
		/// </summary>
		private bool validateValue(object value)
		{
			bool isValid = false;

			if (value != null)
			{
				// Get TypeCode of the DataType property
				TypeCode dataType = DataType;

				// Get TypeCode of declared object type
				TypeCode objectType = Type.GetTypeCode(value.GetType());

				// Check the DataType property matches the the declared object type
				isValid = (dataType == objectType) && (Convert.ToString(value, Torleren.Common.Globalization.DisplayFormatInfo.InvariantDisplayFormat).Length > 0);
			}

			return isValid;
		}

		/// <summary>
		/// Checks run in order and the first match sets the message: no destination, then a
		/// read-only destination, then a sample-type mismatch. Any message is merged as an Error.
		/// </summary>
		private bool validateDestination(ref Torleren.Vellelia.General.Common.MessageDataDescriptor validateMessage)
		{
			string message = String.Empty;

			VariableBase destinationItem = Destination;
			if (destinationItem == null)
			{
				message = AssemblyResources.GetString("StatusTag.NoDestination.ValidationMessage", FullName);
			}
			else if (destinationItem == null)
			{
				message = AssemblyResources.GetString("StatusTag.InvalidDestination.ValidationMessage", FullName, Destination);
			}
			else if (destinationItem.ValueReadOnly)
			{
				message = AssemblyResources.GetString("StatusTag.ReadOnlyDestination.ValidationMessage", FullName, Destination);
			}
			else
			{
				TypeCode tagDataType = DataType;
				// The tag's TypeCode is mapped to a sample type code and compared with the
				// destination's. For example, a Double tag aimed at a variable of another sample
				// type gives the mismatch message.
				SampleTypeCode requiredSampleTypeCode = SampleTypeCodeHelper.ConvertFromTypeCode(tagDataType);
				if (requiredSampleTypeCode != destinationItem.SampleTypeCode)
				{
					message = AssemblyResources.GetString("StatusTag.DestinationTypeMismatched.ValidationMessage", FullName, destinationItem.FullName, tagDataType);
				}
			}

			if (message.Length > 0)
			{
				validateMessage.Merge(message, MessageType.Error);
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Reporting counterpart of the silent check. A null value and an empty string both give
		/// the "missing" message. A type mismatch gives a message naming the value and the expected
		/// data type.
		/// </summary>
		private bool validateValue(ref Torleren.Vellelia.General.Common.MessageDataDescriptor validateMessage, string propertyName, object value)
		{
			string message = String.Empty;

			if (value == null)
			{
				message = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.23", propertyName);
			}
			else
			{
				TypeCode dataType = DataType;

				TypeCode objectType = Type.GetTypeCode(value.GetType());
				if (dataType != objectType)
				{
					message = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.24", propertyName, value, dataType);
				}
				else
				{
					if (value is String && ((String)value).Length == 0)
					{
						message = AssemblyResources.GetString("Torleren.Vellelia.Planning.Server.MultiLangString.23", propertyName);
					}
				}
			}

			if (message.Length > 0)
			{
				validateMessage.Merge(message, MessageType.Error);
				return false;
			}
			else
			{
				return true;
			}
		}

		/// <summary>
		/// Null returns null. Any other value is converted by IDataTypedConverter using invariant
		/// formatting.
		/// </summary>
		private static object changeType(object oldValue, TypeCode newDataType)
		{
			if (oldValue == null)
			{
				return null;
			}

			return IDataTypedConverter.GetNewValue(oldValue, newDataType, DisplayFormatInfo.InvariantDisplayFormat);
		}
		#endregion
	}
}
