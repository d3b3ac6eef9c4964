/*
 * Plays the native kernel against the schedule config browser. Two consecutive one-hour schedules
 * are added for one resource, a browse is opened through native structures and a callback pointer,
 * and the records are read with NextRecord and GetRecord until the request's err field is no
 * longer 0. Each record is turned into name-value pairs and checked for equipment, state and
 * description.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Torleren.PelnoVik.PlatformScheduling;
using Xunit;
using static PelnoVikHost.Tests.Kernel;

namespace PelnoVikHost.Tests
{
    /// <summary>
    /// Unsafe because the browse is driven through native pointers and structures.
    /// </summary>
    public unsafe class BrowseTests
    {
        [Fact]
        public void ScheduleBrowseHandsTheKernelOneRecordAtATime()
        {
            using (var kernel = new SchedulingKernel())
            {
                // Times are passed as Windows file times, so TicksPerHour adds one hour.
                long now = DateTime.Now.ToFileTime();
                SchedulingKernel.Run(kernel.Scheduler.AddSchedule("Plant.Line1", "Run", now, now + TimeSpan.TicksPerHour, "early"));
                SchedulingKernel.Run(kernel.Scheduler.AddSchedule("Plant.Line1", "Idle", now + TimeSpan.TicksPerHour, now + 2 * TimeSpan.TicksPerHour, "late"));

                var opened = new BlockingCollection<IntPtr>();
                ReportBrowse* session = (ReportBrowse*)Marshal.AllocHGlobal(sizeof(ReportBrowse));
                // Fn keeps the delegate alive while the browser holds its function pointer; the
                // callback hands over the request it was opened with.
                session->onOpened = Fn(new BrowseOpenedFunction((s, request) => opened.Add((IntPtr)request)));
                DATA_BROWSE_SERVER* request = (DATA_BROWSE_SERVER*)Marshal.AllocHGlobal(sizeof(DATA_BROWSE_SERVER));
                // Starting from -1 lets the later check show that Open set err to 0.
                request->err = -1;
                sbyte* resource = (sbyte*)Marshal.StringToHGlobalAnsi("Plant.Line1");
                using (var browser = new PlatformScheduleConfigBrowser())
                {
                    // The window of one day either side of now covers both schedules.
                    browser.Open(kernel.Proxy, kernel.Queue, session, request, resource, now - TimeSpan.TicksPerDay, now + TimeSpan.TicksPerDay);
                    Assert.Equal((IntPtr)request, Take(opened));
                    Assert.Equal(0, request->err);

                    uint count;
                    // Before the first record there is nothing to read.
                    Assert.True(browser.GetRecord(request, &count) == null);
                    Assert.Equal(412, request->err);

                    var rows = new List<string>();
                    // NextRecord sets err, and 0 means a record is current; the loop stops at the
                    // first other value.
                    for (browser.NextRecord(request); request->err == 0; browser.NextRecord(request))
                    {
                        NAME_VALUE_PAIR* fields = browser.GetRecord(request, &count);
                        Assert.Equal(0, request->err);
                        var row = new Dictionary<string, string>();
                        for (uint i = 0; i < count; i++)
                        {
                            // Names and values are null-terminated strings; a null value stays
                            // null in the row.
                            row[new string(fields[i].name)] = fields[i].value == null ? null : new string(fields[i].value);
                        }
                        Assert.Equal("Plant.Line1", row["equipment"]);
                        rows.Add(row["state"] + " " + row["desc"]);
                    }
                    Assert.Equal(412, request->err);
                    // Sorting makes the check independent of the order the browser returns records
                    // in.
                    rows.Sort();
                    Assert.Equal(new[] { "Idle late", "Run early" }, rows);
                }
            }
        }
    }
}
