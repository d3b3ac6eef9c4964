namespace Torleren.Platform.Transport.Interfaces
{
    /// <summary>
    /// The host's security settings, read each time a configuration is made.
    /// </summary>
    public interface ISecureStreamConfigurationProvider
    {
        SecurityMode GetSecurityMode();

        bool CheckCertificateRevocation();

        string GetCertifcateThumbprint();
    }
}
