using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;

namespace Torleren.Vellelia.Plant2Business.Mapping
{
    /// <summary>A field of an adapter's schema: the column that the adapter reads or writes.</summary>
    [Serializable]
    public class AdapterField
    {
        /// <summary>How the field takes part in the schema: Normal fields must be present, Optional ones may be missing.</summary>
        public enum FieldSchemaUsage
        {
            Normal,
            Optional
        }

        public AdapterField()
        {
            AllowNulls = true;
            DefaultValue = DBNull.Value;
            DataType = typeof(string);
        }

        public AdapterField(string name, Type dataType)
            : this()
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; set; }
        public Type DataType { get; set; }
        public bool AllowNulls { get; set; }
        public object DefaultValue { get; set; }
        public FieldSchemaUsage SchemaUsage { get; set; }

        /// <summary>A new column for this field: its name, type and default. Nulls are let in, for ValidateSourceData to report.</summary>
        public DataColumn GetDataColumn()
        {
            DataColumn column = new DataColumn(Name, DataType);
            if (DefaultValue != null && DefaultValue != DBNull.Value)
            {
                column.DefaultValue = DefaultValue;
            }
            return column;
        }

        /// <summary>Whether a value read from a source fits the field: not null where nulls are not allowed, and of the field's type.</summary>
        public bool ValidateSourceData(object value, out string message)
        {
            message = null;
            if (value == null || value == DBNull.Value)
            {
                if (!AllowNulls)
                {
                    message = string.Format(CultureInfo.InvariantCulture, "The field {0} does not allow null values.", Name);
                    return false;
                }
                return true;
            }
            if (!DataType.IsInstanceOfType(value))
            {
                try
                {
                    Convert.ChangeType(value, DataType, CultureInfo.InvariantCulture);
                }
                catch (Exception ex)
                {
                    if (!(ex is InvalidCastException || ex is FormatException || ex is OverflowException)) throw;
                    message = string.Format(CultureInfo.InvariantCulture, "The value '{0}' of field {1} is not of type {2}.", value, Name, DataType);
                    return false;
                }
            }
            return true;
        }

        public override string ToString()
        {
            return Name + " (" + DataType + ")";
        }
    }

    /// <summary>The fields of one adapter, found by name.</summary>
    [Serializable]
    public class AdapterFieldCollection : Collection<AdapterField>
    {
        public AdapterFieldCollection()
        {
        }

        public AdapterFieldCollection(string adapterName)
        {
            AdapterName = adapterName;
        }

        /// <summary>The name of the adapter activity that the fields belong to.</summary>
        public string AdapterName { get; set; }

        /// <summary>The field of that name, or null.</summary>
        public AdapterField this[string name]
        {
            get
            {
                foreach (AdapterField field in this)
                {
                    if (string.Equals(field.Name, name, StringComparison.OrdinalIgnoreCase)) return field;
                }
                return null;
            }
        }
    }
}
