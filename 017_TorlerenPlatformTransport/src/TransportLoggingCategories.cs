namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Static logging constants that allows called to log diagnostic events in non-localized way.
    /// </summary>
    public static class TransportLoggingCategories
    {
        /// <summary>
        /// General Transport logging category
        /// </summary>
        public const string Transport = "Transport";     
         /// <summary>
         /// Connection failed (ConnectionRefused or other network-based failure to connect)
         /// </summary>
        public const string ConnectionFailed = "Connection refused";

        /// <summary>
        /// Secure transport - SSL/TSL - policy checking client identity failed
        /// </summary>
        public const string PolicyCheck = "Secure connection policy check";

        /// <summary>
        /// client's private key failed with exchange
        /// </summary>
        public const string PrivateKeyError = "Private key error";

        /// <summary>
        /// Client failed to exchange security handshake - connection is using un-encrypted transport!
        /// </summary>
        public const string TlsExchangeFailed = "Connection is not secured";

        /// <summary>
        /// Certificate is not discovered on host
        /// </summary>
        public const string CertificateNotFound = "Certificate not found";

        /// <summary>
        /// Access denied to a specific certificate's private key.
        /// Change the certificate's permissions to allow the network service account read access.
        /// </summary>
        public const string AccessDenied = "Access Denied";
    }
}
