using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;

namespace Torleren.Vellelia.Plant2Business.Common
{
    /// <summary>A database command as a workflow holds it: its text and its parameters.</summary>
    [Serializable]
    [TypeConverter(typeof(DatabaseCommandConverter))]
    public class DatabaseCommand
    {
        private readonly List<DatabaseParameter> parameters = new List<DatabaseParameter>();

        public DatabaseCommand()
        {
            CommandType = CommandType.Text;
        }

        public DatabaseCommand(string commandText)
            : this()
        {
            CommandText = commandText;
        }

        public string CommandText { get; set; }
        public CommandType CommandType { get; set; }

        public List<DatabaseParameter> Parameters
        {
            get { return parameters; }
        }

        /// <summary>
        /// A provider command of this text. With addParameters, the parameters whose values the
        /// command holds are added; those from columns or rows are added by the caller per row.
        /// </summary>
        public DbCommand ToCommand(DatabaseFactory factory, bool addParameters)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = CommandText;
            command.CommandType = CommandType;
            if (addParameters)
            {
                foreach (DatabaseParameter parameter in parameters)
                {
                    if (parameter.Source == DatabaseParameter.ParameterSource.Value)
                    {
                        command.Parameters.Add(factory.CreateParameter(parameter));
                    }
                }
            }
            return command;
        }

        public override string ToString()
        {
            return CommandText ?? string.Empty;
        }
    }

    /// <summary>A parameter of a database command, and where its value comes from.</summary>
    [Serializable]
    public class DatabaseParameter
    {
        /// <summary>Value: held by the parameter; Column: the input row's column of the same name; Rows: the input rows.</summary>
        public enum ParameterSource
        {
            Value,
            Column,
            Rows
        }

        public DatabaseParameter()
        {
        }

        public DatabaseParameter(string name, ParameterSource source, object value)
        {
            Name = name;
            Source = source;
            Value = value;
        }

        public string Name { get; set; }
        public ParameterSource Source { get; set; }
        public object Value { get; set; }

        public override string ToString()
        {
            return Name + " (" + Source + ")";
        }
    }

    /// <summary>Shows a database command in the property grid as its text, with its parts expandable.</summary>
    public class DatabaseCommandConverter : ExpandableObjectConverter
    {
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            return destinationType == typeof(string) || base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is DatabaseCommand)
            {
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
