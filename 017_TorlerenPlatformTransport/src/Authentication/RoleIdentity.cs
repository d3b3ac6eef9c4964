/*
 * A named role; ToString returns the name, so a role prints as its name.
 */
namespace Torleren.Platform.Transport.Authentication
{
    /// <summary>
    /// A role a user holds.
    /// </summary>
    public class RoleIdentity
    {
        public RoleIdentity(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
