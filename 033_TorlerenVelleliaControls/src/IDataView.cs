namespace Torleren.Vellelia.Controls
{
    /// <summary>
    /// This interface must be implemented in every Presentation
    /// layer component
    /// </summary>
    public interface IDataView
    {
        string ServerName { get; }

        string UserName { get; }

        string Password { get; }

        string LocationPath { get; }

        /// <summary>
        /// This property is write-only. A view receives messages to show but exposes none to read
        /// back.
        /// </summary>
        Message Message { set; }
    }
}
