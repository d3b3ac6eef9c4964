namespace Torleren.Platform.Scheduling
{
    /// <summary>
    /// Running state of a node.
    /// </summary>
    public enum RunState { Stopped, Started, Unknown = 255 }
}
