/*
 * Carries a user's name and roles across the wire. A null name or role list becomes empty, so
 * serialization always has a name and a count to write.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// An authenticated user and its roles, as messages are tagged with it.
    /// Wire layout: the name, the role count (Int32), then each role name.
    /// </summary>
    public class User : IUser
    {
        public User()
            : this(string.Empty, new RoleIdentity[0])
        {
        }

        public User(string userName, IEnumerable<RoleIdentity> roles)
        {
            UserName = userName ?? string.Empty;
            Roles = new List<RoleIdentity>(roles ?? new RoleIdentity[0]);
        }

        public string UserName { get; private set; }

        public IList<RoleIdentity> Roles { get; private set; }

        public int Serialize(BinaryWriter bw, MessageVersion version)
        {
            bw.Write(UserName);
            bw.Write(Roles.Count);
            foreach (RoleIdentity role in Roles)
            {
                bw.Write(role.Name);
            }
            return Size(version);
        }

        public int Deserialize(BinaryReader br, MessageVersion version)
        {
            UserName = br.ReadString();
            // A zero or negative count leaves the roles empty, since the loop does not run.
            int count = br.ReadInt32();
            // A new list replaces the old roles rather than adding to them.
            Roles = new List<RoleIdentity>();
            for (int i = 0; i < count; i++)
            {
                Roles.Add(new RoleIdentity(br.ReadString()));
            }
            return Size(version);
        }

        public int Size(MessageVersion version)
        {
            // The 4 is the Int32 count. For a user with two roles, this is the name's size, plus
            // 4, plus each role name's size.
            return SerializationHelper.GetByteCount(UserName, Encoding.UTF8) + 4 + Roles.Sum(r => SerializationHelper.GetByteCount(r.Name, Encoding.UTF8));
        }
    }
}
