using System;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Represents the CICODE function to get or set an equipment's property
    /// </summary>
    public class EquipsCicodeFunctionDefinition : CicodeFunctionDefinition
    {
        /// <summary>
        /// Constructor for getting an equipment's property
        /// </summary>
        public EquipsCicodeFunctionDefinition(string cluster, string equipment, string property, int accessMode)
            : base("EquipGetProperty", null)
        {
            // Cicode expects equipment, property, access mode and cluster in this order, so the
            // cluster comes last here.
            IConvertible[] cicodeFunctionParams = { equipment, property, accessMode, cluster };
            Parameters = cicodeFunctionParams;
        }

        /// <summary>
        /// Constructor for setting an equipment's property
        /// </summary>
        public EquipsCicodeFunctionDefinition(string cluster, string equipment, string property, string value)
            : base("EquipSetProperty", null)
        {
            // Same order as the getter, with the new value taking the access mode's place.
            IConvertible[] cicodeFunctionParams = { equipment, property, value, cluster };
            Parameters = cicodeFunctionParams;
        }
    }
}
