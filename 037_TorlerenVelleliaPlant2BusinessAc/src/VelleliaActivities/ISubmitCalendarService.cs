using Torleren.Vellelia.Plant2Business.Mapping;
using Torleren.Vellelia.Workflow.Common;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Service for submitting calendar data.
	/// </summary>
	public interface ISubmitCalendarService
	{
		/// <summary>
		/// Submit calendar data to Vellelia.
		/// </summary>
        /// <param name="submitCalendarServiceParameterList">The parameter list containing values needed to submit calendar data to Vellelia.</param>
		void SubmitCalendarData(SubmitCalendarServiceParameterList submitCalendarServiceParameterList);
	}
}
