using System.Collections.Generic;

namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// A user authenticated by user name and password, with the roles the validator gave it.
    /// </summary>
    public class AimUserInfo : UserInfo<AimCredential>
    {
        public AimUserInfo(AimCredential credential, IEnumerable<RoleIdentity> roles)
            : base(credential)
        {
            Roles = new List<RoleIdentity>(roles ?? new RoleIdentity[0]);
        }

        public IList<RoleIdentity> Roles { get; private set; }
    }
}
