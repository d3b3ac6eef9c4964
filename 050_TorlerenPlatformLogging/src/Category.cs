namespace Torleren.Platform.Logging
{
    /// <summary>
    /// Categories of the old logging calls; an entry's category is the member's name.
    /// </summary>
    public enum Category
    {
        Unknown,
        General,
        Error,
        System,
        Runtime,
        Setup,
        Network,
        NetSession,
        NetStream,
        Discovery,
        ClusterManager,
        Datasource,
        Interface
    }

    /// <summary>
    /// A category that is passed where the priority goes; its number is the priority.
    /// </summary>
    public enum LoggingCategory
    {
    }
}
