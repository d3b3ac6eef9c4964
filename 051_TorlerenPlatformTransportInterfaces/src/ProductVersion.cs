namespace Torleren.Platform.Transport
{
    /// <summary>
    /// The message versions of the product releases that changed the wire format.
    /// </summary>
    public static class ProductVersion
    {
        public const MessageVersion VERSION_V700_REV_0 = MessageVersion.V700_REV_0;
        public const MessageVersion VERSION_V720_REV_0 = MessageVersion.V720_REV_0;
        public const MessageVersion VERSION_V720_REV_5 = MessageVersion.V720_REV_5;
        public const MessageVersion VERSION_V720_SP3 = MessageVersion.V720_SP3;
        public const MessageVersion VERSION_V820_REV_0 = MessageVersion.V820_REV_0;
        public const MessageVersion VERSION_V830_REV_0 = MessageVersion.V830_REV_0;
    }
}
