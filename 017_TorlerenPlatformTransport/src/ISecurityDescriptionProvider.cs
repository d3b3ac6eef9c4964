using System.Net.Security;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Provides the capability to generate a security description from a secured connection.
    /// </summary>
    public interface ISecurityDescriptionProvider
    {
        /// <summary>
        /// Create the security description from the provided connection credentials
        /// </summary>
		/// <param name="sslStream">connection credentials</param>
        string CreateSecurityDescription(SslStream sslStream);
    }
}
