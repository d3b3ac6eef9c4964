/// <summary>
/// Supplies a single string constant, Scheduling, for use as a logging category name.
/// </summary>
public class PlatformSchedulingLoggingCategories
{
    public const string Scheduling = "Scheduling";
}
