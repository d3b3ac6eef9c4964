using System.Workflow.Activities;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Compiler;
using Torleren.Vellelia.Plant2Business.Activities.GeneralLegacyWebService;
using Torleren.Vellelia.Workflow.Common.Activities;
using Torleren.Vellelia.Workflow.Diagnostics;
using Torleren.Common.Globalization;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Xml;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
	/// <summary>
	/// Service to execute the Submit Calendar call, wraps the access to the web service.
	/// </summary>
	public class SubmitCalendarService : ISubmitCalendarService
	{
		#region Helper Functions

		/// <summary>
		/// Creates the CalendarXml for the Calendars
		/// </summary>
		/// <param name="submitCalendarServiceParameterList">The calendar key, value, period, period type and UTC timestamp to use</param>
		private static string generateCalendarXml(SubmitCalendarServiceParameterList submitCalendarServiceParameterList)
		{
			// XmlConvert.VerifyName throws if the key is not a valid XML name. The key is used as
			// an element name, so a bad key stops the submit before any login.
			string calendarKey = XmlConvert.VerifyName(submitCalendarServiceParameterList.CalendarKey);
			// Escaping keeps a value such as "a<b" from breaking the markup: it is written as
			// "a&lt;b".
			string value = SecurityElement.Escape(submitCalendarServiceParameterList.Value);
																	// Create the period
			string period = SecurityElement.Escape(submitCalendarServiceParameterList.Period.ToString());
			// The timestamp is formatted to minute precision with a literal Z. For example,
			// 14:05:59 UTC becomes "2024-01-02T14:05Z", and seconds are dropped.
			string periodType = SecurityElement.Escape(submitCalendarServiceParameterList.PeriodType);
																	// Create the timestamp
			string timeStampString = submitCalendarServiceParameterList.TimestampUtc.ToString("yyyy-MM-ddTHH:mmZ");

																	// Create the full calendar xml
			return string.Format("<calendar xmlns='http://calendar.vendor.example'><{0} date='{1}' period='{3}' periodType='{4}'>{2}</{0}></calendar>", new object[] { calendarKey, timeStampString, value, period, periodType });
		}

		#endregion

		/// <summary>
		/// Submits a calendar or calendars to the webservice.
		/// </summary>
		/// <param name="submitCalendarServiceParameterList">Inputs.</param>
		/// <remarks>
		/// This method logs in to VELLELIA and submits the calendar data.
		/// </remarks>
		public void SubmitCalendarData(SubmitCalendarServiceParameterList submitCalendarServiceParameterList)
		{
			using (WebServiceBinding webServiceBinding = new WebServiceBinding())
			{
				string sessionId = submitCalendarServiceParameterList.SessionId;
				bool ownsSession = string.IsNullOrEmpty(sessionId);
				string username = submitCalendarServiceParameterList.Username;
				string password = submitCalendarServiceParameterList.Password;
				// The XML is built before login, so invalid input fails without opening a session.
				string calendarXml = generateCalendarXml(submitCalendarServiceParameterList);

				// A session id passed in by the caller is used as it is. Only an empty one
				// triggers a login here.
				if (string.IsNullOrEmpty(sessionId))
				{
					// Login
					sessionId = webServiceBinding.Login(username, password);
					// The login result is turned into a user GUID string before being used as the
					// session id.
					sessionId = WebServiceHelper.GetUserGuid(sessionId).ToString();
				}

				// Submit the calendar
				webServiceBinding.SubmitCalendar(sessionId, calendarXml);

				// Logout, only when the session was opened here
				if (ownsSession)
				{
					webServiceBinding.Logout(sessionId);
				}
			}
		}
	}
}
