namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Whether a transport secures its stream with TLS. The configuration names (Off, Required,
    /// ...) and the names the handshake uses (disabled, capable, ...) share values: what a side
    /// announces in the handshake is what its configuration asks for.
    /// </summary>
    public enum SecurityMode
    {
        /// <summary>The peer's requirement is not known yet.</summary>
        invalid = -1,

        /// <summary>The stream is never secured.</summary>
        disabled = 0,
        Off = disabled,
        Insecure = disabled,
        OptionalDenyInsecureConnectionOnServer = disabled,

        /// <summary>The stream is secured when the peer asks for it.</summary>
        capable = 1,
        OptionalAllowInsecureConnectionOnServer = capable,

        /// <summary>The stream is secured, and the peer must be able to.</summary>
        preferSecurity = 2,
        Required = preferSecurity,
        SecureOnly = preferSecurity,

        /// <summary>Security of a kind this version does not offer; the connection is refused.</summary>
        requireSecurity = 3,
        ForceRequired = requireSecurity,
    }
}
