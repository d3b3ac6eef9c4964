/// <summary>
/// Supplies a single string constant, PlatformHost, for use as a logging category name.
/// </summary>
public class PlatformHostLoggingCategories
{
    public const string PlatformHost = "PlatformHost";
}
