using System;

namespace Torleren.PelnoVik.TimeSynchronization.Configuration
{
    /// <summary>
    /// The service settings could not be read, or hold a value of the wrong form.
    /// </summary>
    [Serializable]
    public class LoadSettingsException : Exception
    {
        public LoadSettingsException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
