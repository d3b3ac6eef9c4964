using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Minimal SSL configuration with security turned off.
    /// </summary>
    public class MinimalSecureStreamConfiguration : ISecureStreamConfiguration
    {
        /// <summary>
        /// Security is always Off and there is no server certificate, so this configuration never
        /// asks for an encrypted stream.
        /// </summary>
        public SecurityMode SecurityMode { get; }
        public X509Certificate2 ServerCertificate { get; }
        public bool CheckCertificateRevocation { get; }

        public MinimalSecureStreamConfiguration()
        {
            ServerCertificate = null;
            CheckCertificateRevocation = false;
            SecurityMode = SecurityMode.Off;
        }

        // Only need to check that the chain can be built.
        // The subject is only available after authentication.
        public bool IsValidCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            try
            {
                // convert the certificate to X509Certificate2
                var cert = certificate != null ? new X509Certificate2(certificate) : null;
                // Succeeds only when a chain can be built for a non-null certificate;
                // sslPolicyErrors is not consulted.
                return cert != null && chain.Build(cert);
            }
            catch (System.Security.Cryptography.CryptographicException)
            {
                return false;
            }
            finally
            {
                // The chain is reset in all cases so the caller can reuse it for the next
                // validation.
                chain.Reset();
            }
        }
    }
}
