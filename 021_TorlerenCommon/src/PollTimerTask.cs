namespace Torleren.Common
{
    /// <summary>
    /// A PollTimerTask is a delegate method that the PollTimer calls each time 
    /// it ticks.
    /// </summary>
    public delegate void PollTimerTask();
}
