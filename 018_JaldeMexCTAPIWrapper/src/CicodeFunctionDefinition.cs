using System;
using System.Globalization;
using System.Linq;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// A Cicode function call: its name and its arguments.
    /// </summary>
    public class CicodeFunctionDefinition
    {
        public CicodeFunctionDefinition(string name, params IConvertible[] parameters)
        {
            Name = name;
            Parameters = parameters;
        }

        public string Name { get; private set; }

        public IConvertible[] Parameters { get; protected set; }

        /// <summary>
        /// The call as Cicode text: strings quoted, numbers bare, e.g. EquipGetProperty("Pump1","Mode",0,"Cluster1").
        /// </summary>
        public override string ToString()
        {
            var arguments = (Parameters ?? new IConvertible[0]).Select(p => p is string ? "\"" + p + "\"" : p.ToString(CultureInfo.InvariantCulture));
            return Name + "(" + string.Join(",", arguments) + ")";
        }
    }
}
