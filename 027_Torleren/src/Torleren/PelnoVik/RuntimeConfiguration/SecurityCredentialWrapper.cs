using Torleren.PelnoVik.RuntimeConfiguration;
using Torleren.Runtime.Scada.Admin.Configuration;
using Torleren.Runtime.Scada.Admin;
using Torleren.PelnoVik.Authoring.Tasks;
using Torleren.PelnoVik.Runtime;
using Torleren.Runtime.Data;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    /// <summary>
    /// Holds no state, and constructing it has no effect.
    /// </summary>
    public class SecurityCredentialWrapper
    {
        public SecurityCredentialWrapper()
        {            
        }
    }
}
