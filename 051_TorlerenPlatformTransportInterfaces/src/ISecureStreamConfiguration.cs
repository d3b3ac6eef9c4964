using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using PCS.Security.ResourceProtection;
using Torleren.Platform.Tasks;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// How a transport secures its stream: the mode, the server's certificate and how a peer's
    /// certificate is checked.
    /// </summary>
    public interface ISecureStreamConfiguration
    {
        SecurityMode SecurityMode { get; }

        X509Certificate2 ServerCertificate { get; }

        bool CheckCertificateRevocation { get; }

        bool IsValidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors);
    }

    /// <summary>
    /// Makes the client and server configurations and reports when they change.
    /// </summary>
    public interface ISecureStreamConfigurationFactory
    {
        IRegisterTaskCallback<ISecureStreamConfiguration> ClientConfigurationChanged { get; }

        IRegisterTaskCallback<ISecureStreamConfiguration> ServerConfigurationChanged { get; }

        ISecurityModel SecurityModel { get; }

        ISecureStreamConfiguration CreateClientConfiguration();

        ISecureStreamConfiguration CreateServerConfiguration();
    }
}
