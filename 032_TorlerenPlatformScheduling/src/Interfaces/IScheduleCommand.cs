using Torleren.Platform.Tasks;

namespace Torleren.Platform.Scheduling.Interfaces
{
    #region IScheduleCommand

    /// <summary>
    /// Schedule command interface defines the structure of a command to be executed by the schedule.
    /// </summary>
    public interface IScheduleCommand
    {
        /// <summary>
        /// Run the command
        /// </summary>
        /// <returns>Command task</returns>
        ITask Run();
    }
    #endregion
}
