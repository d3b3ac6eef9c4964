/*
 * Supplies security-off stream configurations, a new one for each client or server call, and
 * reports no security model.
 */
using PCS.Security.ResourceProtection;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    public class MinimalSecureStreamConfigurationFactory : ISecureStreamConfigurationFactory
    {
        /// <summary>
        /// Neither change callback is ever assigned, so both getters return null.
        /// </summary>
        public IRegisterTaskCallback<ISecureStreamConfiguration> ClientConfigurationChanged { get; }
        public IRegisterTaskCallback<ISecureStreamConfiguration> ServerConfigurationChanged { get; }

        /// <summary>
        /// A null model makes NamedPipeListener fall back to its built-in pipe ACL.
        /// </summary>
        public ISecurityModel SecurityModel => null;

        public ISecureStreamConfiguration CreateClientConfiguration()
        {
            return new MinimalSecureStreamConfiguration();
        }

        public ISecureStreamConfiguration CreateServerConfiguration()
        {
            return new MinimalSecureStreamConfiguration();
        }
    }
}
