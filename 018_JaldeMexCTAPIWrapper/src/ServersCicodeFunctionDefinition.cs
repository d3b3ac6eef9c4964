using System;

namespace JaldeMex.CTAPIWrapper
{
    /// <summary>
    /// Represents the CICODE function to get a server's property
    /// </summary>
    public class ServersCicodeFunctionDefinition : CicodeFunctionDefinition
    {
        /// <summary>
        /// Constructor for getting a server's property
        /// </summary>
        public ServersCicodeFunctionDefinition(string cluster, string serviceType, string property)
            : base("ServerGetProperty", null)
        {
            // The first argument is always sent as an empty string, so the property is read from
            // whatever server the cluster and service type select.
            IConvertible[] cicodeFunctionParams = { "", property, cluster, serviceType };
            Parameters = cicodeFunctionParams;
        }
    }
}
