/*
 * Public class whose only member is an empty constructor, so it holds no state.
 */
using Torleren.PelnoVik.RuntimeConfiguration;

namespace Torleren.PelnoVik.RuntimeConfiguration
{
    public class SecurityCredentialWrapper
    {
        public SecurityCredentialWrapper()
        {            
        }
    }
}
