using System;

namespace Torleren.PelnoVik.RuntimeManager
{
    /// <summary>
    /// The system configuration cannot be run as it is.
    /// </summary>
    public class InvalidConfigurationException : Exception
    {
        public InvalidConfigurationException(string message) : base(message)
        {
        }
    }
}
