namespace Torleren.Platform.Scheduling.Serialization.V1
{
    /// <summary>
    /// Names shared by the version 1 scheduling XML types and XMLSchedulingSchema.xsd.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// XML namespace of the scheduling file; the schema's targetNamespace.
        /// </summary>
        public const string BaseNamespace = "urn:Torleren.Platform.Scheduling.V1";
    }
}
