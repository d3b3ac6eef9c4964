namespace Torleren.Platform.Transport
{
    /// <summary>
    /// Version of the messages a peer speaks; it travels as a 16-bit value in the identify message.
    /// The value is the product version: major, minor and revision digits (7.20 rev 5 is 725).
    /// </summary>
    public enum MessageVersion : short
    {
        Undefined = 0,
        V700_REV_0 = 700,
        V720_REV_0 = 720,
        V720_REV_5 = 725,
        V720_SP3 = 726,
        V820_REV_0 = 820,
        V830_REV_0 = 830,
    }
}
