using System;

namespace Torleren.Common
{
    /// <summary>
    /// Describes the optimization scheme enumerator.
    /// </summary>
    public enum OptimizationScheme
    {
        /// <summary>
        /// None is 0, so an unset field of this type means None.
        /// </summary>
        None,

        Memory
    }
}
