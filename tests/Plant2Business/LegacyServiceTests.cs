/*
 * Runs a calendar submission workflow in its own application domain through Isolated, then checks
 * what the Services helper recorded. SubmitCalendar points the activity assembly's settings at a
 * local address for the General web service. It then runs one SubmitCalendarActivity under a
 * runtime holding SubmitCalendarService, and expects the calendar XML to be submitted for the user
 * and that user's session to be released.
 */
using System;
using System.Configuration;
using System.Workflow.Runtime;
using Torleren.Vellelia.Plant2Business.Activities;
using Torleren.Vellelia.Plant2Business.Activities.VelleliaActivities;
using Xunit;

namespace Plant2Business.Tests
{
    public class LegacyServiceTests
    {
        [Fact]
        public void SubmitCalendarLogsInSubmitsTheCalendarXmlAndLogsOut() { Isolated.Run(typeof(LegacyServiceTests), nameof(SubmitCalendar)); }

        public static void SubmitCalendar()
        {
            // Under the test host (no entry assembly) Mono's settings provider reads no applicationSettings: the test
            // sets the address of the General service that a program's app.config gives.
            var settings = (ApplicationSettingsBase)typeof(SubmitCalendarService).Assembly.GetType("Torleren.Vellelia.Plant2Business.Activities.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["Torleren_Vellelia_Plant2Business_Activities_GeneralLegacyWebService_WebServiceService"] = "http://127.0.0.1:18731/b1/general";
            using (var services = new Services())
            {
                var root = new Plant2BusinessActivity();
                root.Activities.Add(new SubmitCalendarActivity { Name = "calendar", CalendarKey = "ShiftPattern", TimestampUtc = new DateTime(2024, 1, 2, 14, 5, 59, DateTimeKind.Utc),
                    PeriodType = "Day", Period = 1, Value = "a<b", VelleliaUser = "operator", VelleliaPassword = "secret" });
                var runtime = new WorkflowRuntime();
                runtime.AddService(new SubmitCalendarService());

                Assert.Null(Host.Run(runtime, root));

                // The seconds of TimestampUtc are dropped from the date attribute, and the "<" in
                // Value arrives escaped as &lt;.
                Assert.Equal(new[] { "<calendar xmlns='http://calendar.vendor.example'><ShiftPattern date='2024-01-02T14:05Z' period='1' periodType='Day'>a&lt;b</ShiftPattern></calendar>" },
                    services.Values("calendar[@user='operator']"));
                Assert.Equal(new[] { "true" }, services.Values("session[@user='operator']/@released"));
            }
        }
    }
}
