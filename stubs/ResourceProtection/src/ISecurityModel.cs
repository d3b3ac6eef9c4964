// Stand-in for the outside library PCS.Security.ResourceProtection: only the members that the
// Transport calls. A security model lists protected resources and gives the access control
// object (for a named pipe, a PipeSecurity) that protects each one.
using System.Collections.Generic;

namespace PCS.Security.ResourceProtection
{
    public enum SecureResourceType
    {
        NamedPipe,
    }

    public interface ISecureResource
    {
        SecureResourceType Type { get; }

        string Name { get; }
    }

    public interface ISecurityModel
    {
        IEnumerable<ISecureResource> Resources { get; }

        object GetSecurityForResource(string resourceName);
    }
}
