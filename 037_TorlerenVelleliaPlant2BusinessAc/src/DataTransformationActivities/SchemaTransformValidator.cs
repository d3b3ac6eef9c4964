/*
 * Checks that a schema-transform activity is fully configured, in two modes. At design time a
 * property counts as set when it has either a value or a binding; at run time only a real value
 * counts. Both modes check Source, Target and OutputCulture, then the properties the chosen input
 * type needs, then the field mappings against the input row, and last the output type. Every check
 * adds to one ValidationErrorCollection, which starts with the base validator's errors, so a
 * single call reports every problem instead of stopping at the first.
 */
using System;
using System.Text;
using System.Workflow.ComponentModel;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Plant2Business.Activities.Mapping;
using System.Workflow.ComponentModel.Compiler;
using System.Data;
using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Plant2Business.Common.Interfaces;
using Torleren.Common;
using Torleren.Common.Globalization;

namespace Torleren.Vellelia.Plant2Business.Activities.DataTransformationActivities
{
  /// <summary>
  /// The SchemaTransformActivity custom validator.
  /// </summary>
  public sealed class SchemaTransformValidator : VelleliaActivityValidator
  {
    #region Design-Time Validation

    /// <summary>
    /// Design-time entry point, called with whatever object carries this validator; only nested
    /// activities get the property checks below.
    /// </summary>
    public override ValidationErrorCollection Validate(ValidationManager manager, object obj)
    {
      ArgumentCheck.IsNotNull(manager, "manager");
      ArgumentCheck.IsInstanceOfType(typeof(SchemaTransformActivity), obj, "obj");

      SchemaTransformActivity activity = obj as SchemaTransformActivity;
      // Starts from the base validator's errors so the errors this class finds are added to them,
      // not put in their place.
      ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.Validate(manager, obj));

      // If activity is the root, then runtime validation is performed instead (See ValidateRuntime).  
      // Otherwise, 'FieldMapping' and 'Input and Output DataTypes' Properties should be validated here.
      if (activity.Parent == null)
      {
        return validationErrorCollection;
      }

      // A property passes when it has a literal value or a binding, because a bound value is only
      // known at run time; for example, an empty Source bound to another activity's property gives
      // no error here.
      if (string.IsNullOrEmpty(activity.Source) && activity.GetBinding(MappingActivity.SourceProperty) == null)
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(MappingActivity.SourceProperty.Name));
      }

      if (string.IsNullOrEmpty(activity.Target) && activity.GetBinding(MappingActivity.TargetProperty) == null)
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(MappingActivity.TargetProperty.Name));
      }

      if (string.IsNullOrEmpty(activity.OutputCulture) && activity.GetBinding(SchemaTransformActivity.OutputCultureProperty) == null)
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.OutputCultureProperty.Name));
      }

      // The input type is checked before the mappings because the mapping check takes its row from
      // the input properties this step requires.
      validateInputType(activity, validationErrorCollection);

      validateFieldMapping(activity, validationErrorCollection);

      // Passing false selects the design-time branch of validateOutputType, where a binding on
      // OutputTableName is enough.
      validateOutputType(activity, validationErrorCollection, false);

      return validationErrorCollection;
    }

    #endregion

    #region Runtime Validation

    /// <summary>
    /// Run-time counterpart of Validate: it does not skip root activities and does not accept a
    /// binding in place of a value, so every required property must hold a real value when this
    /// runs.
    /// </summary>
    public override ValidationErrorCollection ValidateRuntime(ActivityExecutionContext executionContext, object obj)
    {
      SchemaTransformActivity activity = obj as SchemaTransformActivity;
      ValidationErrorCollection validationErrorCollection = new ValidationErrorCollection(base.ValidateRuntime(executionContext, obj));

      if (string.IsNullOrEmpty(activity.Source))
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(MappingActivity.SourceProperty.Name));
      }

      if (string.IsNullOrEmpty(activity.Target))
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(MappingActivity.TargetProperty.Name));
      }

      if (string.IsNullOrEmpty(activity.OutputCulture))
      {
        validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.OutputCultureProperty.Name));
      }

      // Run-time variant of the input check; a binding alone no longer satisfies it.
      validateRuntimeInputType(activity, validationErrorCollection);

      validateFieldMapping(activity, validationErrorCollection);

      // Passing true makes an empty OutputTableName an error even if the property is bound.
      validateOutputType(activity, validationErrorCollection, true);

      return validationErrorCollection;
    }

    /// <summary>
    /// Only the properties that belong to the selected InputType are required; the other input
    /// properties may stay unset.
    /// </summary>
    private static void validateInputType(SchemaTransformActivity activity, ValidationErrorCollection validationErrorCollection)
    {
      switch (activity.InputType)
      {
        case IOType.DataRow:
          if ((activity.InputDataRow == null) && (activity.GetBinding(SchemaTransformActivity.InputDataRowProperty) == null))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataRowProperty.Name));
          }
          break;
        case IOType.DataRowView:
          if ((activity.InputDataRowView == null) && (activity.GetBinding(SchemaTransformActivity.InputDataRowViewProperty) == null))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataRowViewProperty.Name));
          }
          break;
        case IOType.DataSet:
          if ((activity.InputDataSet == null) && (activity.GetBinding(SchemaTransformActivity.InputDataSetProperty) == null))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataSetProperty.Name));
          }
          // A DataSet input also needs a table name, since the set alone does not say which table
          // to read.
          if (string.IsNullOrEmpty(activity.InputTableName) && (activity.GetBinding(SchemaTransformActivity.InputTableNameProperty) == null))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputTableNameProperty.Name));
          }
          break;
        case IOType.DataView:
          if ((activity.InputDataView == null) && (activity.GetBinding(SchemaTransformActivity.InputDataViewProperty) == null))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataViewProperty.Name));
          }
          break;

        default:
          // An InputType outside the four handled values gives a formatted error (number 0, not a
          // warning) tied to the InputType property so the designer can point at it.
          validationErrorCollection.Add(new ValidationError(
            string.Format(AssemblyResources.GetString("DataTransformationActivities.SchemaTransformValidator.InvalidIOType"), activity.InputType), 0, false, SchemaTransformActivity.InputTypeProperty.Name));
          break;
      }
    }

    /// <summary>
    /// Same switch as validateInputType, except that a value is required and a binding is not
    /// counted.
    /// </summary>
    private static void validateRuntimeInputType(SchemaTransformActivity activity, ValidationErrorCollection validationErrorCollection)
    {
      switch (activity.InputType)
      {
        case IOType.DataRow:
          if (activity.InputDataRow == null)
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataRowProperty.Name));
          }
          break;
        case IOType.DataRowView:
          if (activity.InputDataRowView == null)
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataRowViewProperty.Name));
          }
          break;
        case IOType.DataSet:
          if (activity.InputDataSet == null)
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataSetProperty.Name));
          }
          if (string.IsNullOrEmpty(activity.InputTableName))
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputTableNameProperty.Name));
          }
          break;
        case IOType.DataView:
          if (activity.InputDataView == null)
          {
            validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.InputDataViewProperty.Name));
          }
          break;

        default:
          validationErrorCollection.Add(new ValidationError(
            string.Format(AssemblyResources.GetString("DataTransformationActivities.SchemaTransformValidator.InvalidIOType"), activity.InputType), 0, false, SchemaTransformActivity.InputTypeProperty.Name));
          break;
      }
    }

    /// <summary>
    /// Validates Field Mapping against the input data row.
    /// </summary>
    private static void validateFieldMapping(SchemaTransformActivity activity, ValidationErrorCollection validationErrorCollection)
    {
      // Stays null unless a row can be found, and a null row makes ValidateFieldMapping skip all
      // mapping checks.
      DataRow dataRow = null;

      // With DataRow input the row comes from InputDataRow; with any other input type the code
      // falls back to the row behind InputDataRowView when one is set. For example, DataSet input
      // with no row view leaves dataRow null, so no mapping errors are reported.
      if (activity.InputType == IOType.DataRow)
      {
        dataRow = activity.InputDataRow;
      }
      else if (activity.InputDataRowView != null)
      {
        dataRow = activity.InputDataRowView.Row;
      }

      ValidateFieldMapping(activity.FieldMapping, dataRow, validationErrorCollection);
    }

    /// <summary>
    /// Only a DataSet output needs extra configuration, a table name; DataView, DataRow and
    /// DataRowView outputs need nothing more, and any other value is reported as an invalid type.
    /// </summary>
    private static void validateOutputType(SchemaTransformActivity activity, ValidationErrorCollection validationErrorCollection, bool runtimeCheck)
    {
      switch (activity.OutputType)
      {
        case IOType.DataSet:
          if (string.IsNullOrEmpty(activity.OutputTableName))
          {
            // DataSet does not have a table name.
            // Table name is required for both Design-Time and Run-Time validations.
            // No need to go further.
            if (runtimeCheck)
            {
              validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.OutputTableNameProperty.Name));
              break;
            }

            // During Design-Time, validates whether OutPutTableName is specified in the property or through the
            // OutputTableName property dependency. Otherwise, add the validation error.
            if (activity.GetBinding(SchemaTransformActivity.OutputTableNameProperty) == null)
            {
              validationErrorCollection.Add(ValidationError.GetNotSetValidationError(SchemaTransformActivity.OutputTableNameProperty.Name));
            }
          }
          break;

        case IOType.DataView:
        case IOType.DataRow:
        case IOType.DataRowView:
          break;

        default:
          validationErrorCollection.Add(new ValidationError(
            string.Format(AssemblyResources.GetString("DataTransformationActivities.SchemaTransformValidator.InvalidIOType"), activity.OutputType), 0, false, SchemaTransformActivity.OutputTypeProperty.Name));
          break;
      }
    }

    #endregion

    #region Validation Helper Methods

    /// <summary>
    /// Returns without adding errors when either the mappings or the source row are missing, so the
    /// error collection is only checked once there is something to validate.
    /// </summary>
    internal static void ValidateFieldMapping(FieldMappingCollection fieldMappings, DataRow sourceDataRow, ValidationErrorCollection validationErrorCollection)
    {
      if (fieldMappings == null || sourceDataRow == null)
      {
        return;
      }

      ArgumentCheck.IsNotNull(validationErrorCollection, "validationErrorCollection");

      AdapterField fieldMapping;
      string errorMessage;
      foreach (FieldMapping mapping in fieldMappings)
      {
        fieldMapping = mapping.SourceField;
        // Only source fields with Normal schema usage must match a column; fields with any other
        // usage are not checked. For example, a Normal source field "Temp" checked against a table
        // with columns Time and Value adds one InvalidFieldMapping error.
        if ((fieldMapping.SchemaUsage == AdapterField.FieldSchemaUsage.Normal) &&
          (!sourceDataRow.Table.Columns.Contains(fieldMapping.Name)))
        {
          errorMessage = string.Format(
            AssemblyResources.GetString("DataTransformationActivities.SchemaTransformValidator.InvalidFieldMapping"), fieldMapping.Name);

          // Every unmatched field adds its own error under the "FieldMapping" property name, so
          // three bad mappings give three errors.
          validationErrorCollection.Add(new ValidationError(errorMessage, 0, false, "FieldMapping"));
        }
      }
    }

    #endregion
  }
}
