using System.Collections.Generic;
using System.Linq;
using System.Security.Authentication;

namespace Torleren.Platform.Transport
{
    /// <summary>A standard way to create a security description from <see cref="System.Net.Security.SslStream"/>.</summary>
    public class StandardSecurityDescriptionProvider : ISecurityDescriptionProvider
    {
        /// <summary>
        /// The SslStream enums here do not name these values, so they are declared as casts and
        /// used as dictionary keys below.
        /// </summary>
        internal const HashAlgorithmType Sha256 = (HashAlgorithmType)0x800C;
        internal const HashAlgorithmType Sha384 = (HashAlgorithmType)0x800D;
        internal const HashAlgorithmType Sha512 = (HashAlgorithmType)0x800E;
        /// <summary>
        /// Used only as a key in SslProtocolsFriendlyNames, so a negotiated TLS 1.3 gets a friendly
        /// name instead of its raw number.
        /// </summary>
        internal const SslProtocols Tls13 = (SslProtocols)0x3000;

        private readonly bool _showSslProtocol;
        private readonly bool _showCipherAlgorithm;
        private readonly bool _showHashAlgorithm;

        /// <summary>
        /// Create an instance of this security description provider.
        /// Defaults to showing all available security description parameters
        /// (<paramref name="showSslProtocol"/>=true, <paramref name="showCipherAlgorithm"/>=true, <paramref name="showHashAlgorithm"/>=true)
        /// </summary>
        /// <param name="showSslProtocol">Show the SSL protocol when creating a security description.</param>
        /// <param name="showCipherAlgorithm">Show the cipher algorithm when creating a security description.</param>
        /// <param name="showHashAlgorithm">Show the hash algorithm when creating a security description.</param>
        public StandardSecurityDescriptionProvider(bool showSslProtocol = true, bool showCipherAlgorithm = true, bool showHashAlgorithm = true)
        {
            _showSslProtocol = showSslProtocol;
            _showCipherAlgorithm = showCipherAlgorithm;
            _showHashAlgorithm = showHashAlgorithm;
        }

        /// <summary>
        /// Create a security description from the details included in the provided <see cref="System.Net.Security.SslStream"/>.
        /// </summary>
        /// <param name="sslStream"><see cref="System.Net.Security.SslStream"/> containing the secure connection details.</param>
        /// <returns>
        /// A string containing the security description (assembled in the format 'protocol/cipher/hash algorithm').
        /// </returns>
        public string CreateSecurityDescription(System.Net.Security.SslStream sslStream)
        {
            // Any value missing from the table, such as a combination of protocol flags, falls
            // back to the enum's ToString(). A disabled part becomes null and is dropped by the
            // join.
            string protocol = _showSslProtocol
                ? SslProtocolsFriendlyNames.ContainsKey(sslStream.SslProtocol) ? SslProtocolsFriendlyNames[sslStream.SslProtocol] : sslStream.SslProtocol.ToString()
                : null; // e.g. "TLS1.2" else sslStream.SslProtocol.ToString()
            string cipher = _showCipherAlgorithm
                ? CipherAlgorithmTypeFriendlyNames.ContainsKey(sslStream.CipherAlgorithm) ? CipherAlgorithmTypeFriendlyNames[sslStream.CipherAlgorithm] : sslStream.CipherAlgorithm.ToString()
                : null; // e.g. "AES256" else sslStream.CipherAlgorithm.ToString()
            string hash = _showHashAlgorithm
                ? HashAlgorithmTypeFriendlyNames.ContainsKey(sslStream.HashAlgorithm) ? HashAlgorithmTypeFriendlyNames[sslStream.HashAlgorithm] : sslStream.HashAlgorithm.ToString()
                : null; // e.g. "SHA256" else sslStream.HashAlgorithm.ToString()

            // Hidden parts are skipped rather than left empty. With the cipher hidden the result
            // is "TLS1.2/SHA256", not "TLS1.2//SHA256". With every part hidden it is an empty
            // string.
            return string.Join("/", new[] { protocol, cipher, hash }.Where(x => x != null));
        }

        /// <summary>
        /// The keys must be distinct. A duplicate enum value would make the static initializer
        /// throw when the type is first used.
        /// </summary>
        private static readonly Dictionary<SslProtocols, string> SslProtocolsFriendlyNames = new Dictionary<SslProtocols, string>()
        {
            { SslProtocols.Default, "Default" },
            { SslProtocols.None, "None" },
            { SslProtocols.Ssl2, "SSL2.0" },
            { SslProtocols.Ssl3, "SSL3.0" },
            { SslProtocols.Tls, "TLS1.0" },
            { SslProtocols.Tls11, "TLS1.1" },
            { SslProtocols.Tls12, "TLS1.2" },
            { Tls13, "TLS1.3" }
        };

        private static readonly Dictionary<CipherAlgorithmType, string> CipherAlgorithmTypeFriendlyNames = new Dictionary<CipherAlgorithmType, string>()
        {
            { CipherAlgorithmType.Aes, "AES" },
            { CipherAlgorithmType.Aes128, "AES128" },
            { CipherAlgorithmType.Aes192, "AES192" },
            { CipherAlgorithmType.Aes256, "AES256" },
            { CipherAlgorithmType.Des, "DES" },
            { CipherAlgorithmType.None, "None" },
            { CipherAlgorithmType.Null, "Null" },
            { CipherAlgorithmType.Rc2, "RC2" },
            { CipherAlgorithmType.Rc4, "RC4" },
            { CipherAlgorithmType.TripleDes, "3DES" },
        };

        private static readonly Dictionary<HashAlgorithmType, string> HashAlgorithmTypeFriendlyNames = new Dictionary<HashAlgorithmType, string>()
        {
            { HashAlgorithmType.None, "None" },
            { HashAlgorithmType.Md5, "MD5" },
            { HashAlgorithmType.Sha1, "SHA1" },
            { Sha256, "SHA256" },
            { Sha384, "SHA384" },
            { Sha512, "SHA512" },
        };
    }
}
