namespace Torleren.Vellelia.Controls.Constants
{
    /// <summary>
    /// Defines the XML namespaces used by the Vellelia Apps environment
    /// </summary> 
    public abstract class AppsEnvironment
    {
        /// <summary>
        /// Default XML namespace written on the filter element that the filter XML builder
        /// produces.
        /// </summary>
        internal const string NamespaceURI = "http://vellelia.torleren.com";
        /// <summary>
        /// Protected constructor so the class only serves as a holder for constants.
        /// </summary>
        protected AppsEnvironment() { }
    }
    
    
}
