using System;

namespace Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities
{
    #region SubmitCalendarServiceParameterList

    /// <summary>
    /// Provides parameters for Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities.IUserScopeService.SubmitCalendar method.
    /// </summary>
    public class SubmitCalendarServiceParameterList
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the username.
        /// </summary>
        /// <value>The username.</value>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string Password { get; set; }

        /// <summary>
        /// Gets or sets the session id.
        /// </summary>
        /// <value>The session id.</value>
        public string SessionId { get; set; }

        /// <summary>
        /// Gets or sets the calendar key.
        /// </summary>
        /// <value>The calendar key.</value>
        public string CalendarKey { get; set; }

        /// <summary>
        /// Gets or sets the timestamp UTC.
        /// </summary>
        /// <value>The timestamp UTC.</value>
        public DateTime TimestampUtc { get; set; }

        /// <summary>
        /// Gets or sets the type of the period.
        /// </summary>
        /// <value>The type of the period.</value>
        public string PeriodType { get; set; }

        /// <summary>
        /// Gets or sets the period.
        /// </summary>
        /// <value>The period.</value>
        public int Period { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
        public string Value { get; set; }

        #endregion
    }
    #endregion
}
