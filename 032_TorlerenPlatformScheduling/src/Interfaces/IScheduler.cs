using System.Xml.Serialization;
using Torleren.Platform.PSI;
using Torleren.Platform.Scheduling.Definitions;
using Torleren.Platform.Tasks;
using Torleren.Platform.Transport;

namespace Torleren.Platform.Scheduling.Interfaces
{
    /// <summary>
    /// The scheduler interface
    /// </summary>
    public interface IScheduler
    {
        #region Events
        /// <summary>
        /// The event raised when log messages are received
        /// </summary>
        event LogMessageReceivedEventHandler LogMessageReceived;
        #endregion

        /// <summary>
        /// Initialise the scheduler
        /// </summary>
        /// <returns>Task</returns>
        Task Initialise();

        /// <summary>
        /// Deinitialise the scheduler
        /// </summary>
        /// <returns>Task</returns>
        Task Deinitialise();

        /// <summary>
        /// Start synchronisation
        /// </summary>
        /// <param name="server">
        /// TTcpServer server object
        /// </param>
        /// <param name="redundantSession">TTcpSession object to the partner scheduler server.</param>
        /// <param name="isPrimary">Whether this server is the primary.</param>
        /// <returns>StartSynchronisation task.</returns>
        Task<StartSynchronisationData> StartSynchronisation(IServer server, ISession redundantSession, bool isPrimary);

        /// <summary>
        /// Stop synchronisation
        /// </summary>
        /// <returns>StopSynchronisation task</returns>
        Task<StopSynchronisationData> StopSynchronisation();

        /// <summary>
        /// Persist current data
        /// </summary>
        /// <returns>PersistXml task</returns>
        Task<PersistXmlData> PersistXml();

        /// <summary>
        /// Create a new resource schedule
        /// </summary>
        /// <param name="resource">The resource name</param>
        /// <param name="state">The resource's schedule state </param>
        /// <param name="start">The resource's schedule start time</param>
        /// <param name="end">The resource's schedule end time</param>
        /// <param name="description">The schedule description</param>
        /// <returns>AddSchedule task</returns>
        Task<AddScheduleData, int> AddSchedule(string resource, string state, Timestamp start, Timestamp end, string description);

        /// <summary>
        /// Set recurrence for a configured schedule entry
        /// </summary>
        /// <param name="scheduleId">A unique schedule id</param>
        /// <param name="recurrenceFrequency">Recurrence Frequency</param>
        /// <param name="interval">Interval</param>
        /// <param name="dayOfWeek">The day of the week</param>
        /// <param name="daysOfWeekMask">The days of the week mask</param>
        /// <param name="maxRecurrences">The max recurrences</param>
        /// <param name="recursUntil">Recurs until</param>
        /// <param name="dayOrdinal">The day ordinal</param>
        /// <param name="dayOfMonth">The day of the month</param>
        /// <param name="monthOfYear">The month of the year</param>
        /// <param name="specialDaysIncluded">Special days are excluded if false, included if true</param>
        /// <param name="specialDaysCategories">String of xml categories to include or exclude from the recurrence. Will only apply to daily recurrences.</param>
        /// <returns>SetRecurrence task</returns>
        Task<SetRecurrenceData, int> SetRecurrence(
            int scheduleId, 
            int recurrenceFrequency, 
            int interval, 
            int dayOfWeek, 
            int daysOfWeekMask, 
            int maxRecurrences, 
            Timestamp recursUntil, 
            int dayOrdinal, 
            int dayOfMonth, 
            int monthOfYear,
            int specialDaysIncluded,
            string specialDaysCategories);

        /// <summary>
        /// Modify an existing schedule entry
        /// </summary>
        /// <param name="scheduleId">A unique schedule id</param>
        /// <param name="state">The resource's schedule state </param>
        /// <param name="start">The resource's schedule start time</param>
        /// <param name="end">The resource's schedule end time</param>
        /// <param name="description">The schedule descritpion</param>
        /// <returns>ModifySchedule task</returns>
        Task<ModifyScheduleData, int> ModifySchedule(int scheduleId, string state, Timestamp start, Timestamp end, string description);

        /// <summary>
        /// Delete an existing schedule
        /// </summary>
        /// <param name="scheduleId">A unique schedule id</param>
        /// <returns>DeleteSchedule task</returns>
        Task<DeleteScheduleData, int> DeleteSchedule(int scheduleId);

        /// <summary>
        /// Retrieve a fields names for configured schedule entries
        /// </summary>
        /// <returns>Field name list</returns>
        string[] GetConfigScheduleFieldNames();

        /// <summary>
        /// Retrieve field names for runtime schedule entries
        /// </summary>
        /// <returns>Field name list</returns>
        string[] GetRuntimeScheduleFieldNames();

        /// <summary>
        /// Retrieve schedules
        /// </summary>
        /// <param name="type">
        /// Schedule entry type
        /// </param>
        /// <param name="ignoreDeleted">
        /// When true, deleted schedule entries and the deleted special days category will not return results. Set to false to retrieve these
        /// items.
        /// </param>
        /// <param name="resourceName">
        ///  Resource name
        /// </param>
        /// <param name="start">
        /// Starting time
        /// </param>
        /// <param name="end">
        /// Ending time
        /// </param>
        /// <returns>GetSchedules task</returns>
        Task<GetScheduleData> GetSchedules(ScheduleEntryType type, bool ignoreDeleted, string resourceName, Timestamp start, Timestamp end);

        /// <summary>
        /// Add a new state to a resource
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <param name="stateName">State name</param>
        /// <param name="preState">The state to set the resource to if the current state is this state</param>
        /// <param name="description">Description</param>
        /// <param name="delay">Delay</param>
        /// <param name="entryCommand">Entry command</param>
        /// <param name="continuousCommand">Continuous command</param>
        /// <param name="frequency">Frequency</param>
        /// <param name="priority">Priority</param>
        /// <param name="drmode">DRMode</param>
        /// <returns>AddState task</returns>
        Task<AddStateData> AddState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode);

        /// <summary>
        /// Delete a state from a resource
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <param name="state">The state to delete</param>
        /// <param name="drMode">DR mode</param>
        /// <returns>DeleteState task</returns>
        Task<DeleteStateData> DeleteState(string resource, string state, int drMode);

        /// <summary>
        /// Modify an existing state
        /// </summary>
        /// <param name="resource">Resource name</param>
        /// <param name="stateName">State name</param>
        /// <param name="preState">Pre state</param>
        /// <param name="description">State description</param>
        /// <param name="delay">Delay</param>
        /// <param name="entryCommand">Entry command</param>
        /// <param name="continuousCommand">Continuous command</param>
        /// <param name="frequency">Frequency</param>
        /// <param name="priority">Priority</param>
        /// <param name="drmode">DR mode</param>
        /// <returns>ModifyState task</returns>
        Task<AddStateData> ModifyState(string resource, string stateName, string preState, string description, int delay, IScheduleCommand entryCommand, IScheduleCommand continuousCommand, int frequency, int priority, int drmode);

        /// <summary>
        /// Retrieve the resource name related to a schedule id
        /// </summary>
        /// <param name="scheduleId">Schedule id</param>
        /// <returns>GetResourceName task</returns>
        Task<GetResourceNameData> GetResourceName(int scheduleId);

        /// <summary>
        /// Add a resource to the resource collection
        /// </summary>
        /// <param name="name">Resource name</param>
        /// <param name="description">Resource description</param>
        /// <param name="defaultState">The default state of a resource which the resource will set to at the described dead time.</param>
        /// <returns>AddResource task</returns>
        Task<AddResourceData> AddResource(string name, string description, string defaultState);

        /// <summary>
        /// Delete a resource from the resource shortlist. Resources deleted from the shortlist initially become hidden configs. Once deleted from the configs, the
        /// resource and all states associated are removed from the schedule and the schedule modules.
        /// </summary>
        /// <param name="name">Resource name</param>
        /// <returns>DeleteResource task</returns>
        Task<DeleteResourceData> DeleteResource(string name);

        /// <summary>
        /// Modify an existing resource
        /// </summary>
        /// <param name="name">Resource name</param>
        /// <param name="description">Resource description</param>
        /// <param name="defaultState">Default state</param>
        /// <returns>ModifyResource task</returns>
        Task<ModifyResourceData> ModifyResource(string name, string description, string defaultState);

        /// <summary>
        /// Set a resource property
        /// </summary>
        /// <param name="resourceName">Resource name</param>
        /// <param name="fieldName">Field name</param>
        /// <param name="fieldValue">Field value</param>
        /// <returns>SetResourceProperty task</returns>
        Task<SetResourcePropertyData, int> SetResourceProperty(string resourceName, string fieldName, string fieldValue);

        /// <summary>
        /// Get a resource property
        /// </summary>
        /// <param name="resourceName">Resource name</param>
        /// <param name="fieldName">Field name</param>
        /// <returns>GetResourceProperty task</returns>
        Task<GetResourcePropertyData, int> GetResourceProperty(string resourceName, string fieldName);

        /// <summary>
        /// Retrieve a fields names for categories
        /// </summary>
        /// <returns>Field name list</returns>
        string[] GetCategoryFieldNames();

        /// <summary>
        /// Add a special day category
        /// </summary>
        /// <param name="name">Category name</param>
        /// <returns>AddCategory task</returns>
        Task<AddCategoryData, int> AddCategory(string name);

        /// <summary>
        /// Modify a special day category
        /// </summary>
        /// <param name="id">The category id whos name is to be changed</param>
        /// <param name="newName">New category name</param>
        /// <returns>ModifyCategory task</returns>
        Task<ModifyCategoryData, int> ModifyCategory(int id, string newName);

        /// <summary>
        /// Delete a special day category
        /// </summary>
        /// <param name="id">Category id</param>
        /// <returns>DeleteCategory task</returns>
        Task<DeleteCategoryData, int> DeleteCategory(int id);

        /// <summary>
        /// Retrieve all special day categories and values
        /// </summary>
        /// <param name="ignoreDeleted">
        /// When true, deleted special day categories will not return results. Set to false to retrieve these
        /// items.
        /// </param>
        /// <returns>GetCats task</returns>
        Task<GetCategoryData> GetCategories(bool ignoreDeleted);

        /// <summary>
        /// Retrieve a fields names for special days
        /// </summary>
        /// <returns>Field name list</returns>
        string[] GetSpecialDayFieldNames();

        /// <summary>
        /// Add a special day
        /// </summary>
        /// <param name="categoryId">Category id</param>
        /// <param name="name">the special day name</param>>
        /// <param name="day">The date to add as a special day</param>>
        /// <returns>AddSpecialDate task</returns>
        Task<AddSpecialDayData, int> AddSpecialDay(int categoryId, string name, Timestamp day);

        /// <summary>
        /// Modify a special day
        /// </summary>
        /// <param name="id">Id of the special day to modify</param>
        /// <param name="name">The New name of the special day</param>>
        /// <returns>ModifySpecialDate task</returns>
        Task<ModifySpecialDayData, int> ModifySpecialDay(int id, string name);

        /// <summary>
        /// Delete a special day
        /// </summary>
        /// <param name="id">Special day id</param>
        /// <returns>DeleteSpecialDay task</returns>
        Task<DeleteSpecialDayData, int> DeleteSpecialDay(int id);

        /// <summary>
        /// Retrieve all special days
        /// </summary>
        /// <param name="ignoreDeleted">
        /// When true, deleted special days will not return results. Set to false to retrieve these
        /// items.
        /// </param>
        /// <returns>GetSpecialDays task</returns>
        Task<GetSpecialDayData> GetSpecialDays(bool ignoreDeleted);
        
        /// <summary>
        /// Retrieve last scheduling file disk read/write time
        /// </summary>
        /// <returns>GetSchedulingFileDiskTime task</returns>
        Task<GetSchedulingFileDiskTimeData> GetSchedulingFileDiskTime();
    }
}
