using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Lorralor.Assemble.Model.Database;
using Lorralor.Assemble.Model.Scheduler;
using Xunit;

namespace Lorralor.Tests.Database
{
    public class SchedulerTests
    {
        [Fact]
        public void DailyReportIsDueOnceAtTheStartHourAlsoOn31December()
        {
            var scheduler = new EmailScheduler(null, 19, "localhost", 25, false, false, "", "", "report@localhost", "{0} {1}");
            var newYearsEve = new DateTime(DateTime.Today.Year + 1, 12, 31);

            Assert.False(scheduler.IsReportDue(newYearsEve.AddHours(18).AddMinutes(59)));
            Assert.True(scheduler.IsReportDue(newYearsEve.AddHours(19)));
            Assert.False(scheduler.IsReportDue(newYearsEve.AddHours(19).AddMinutes(1)));
            Assert.True(scheduler.IsReportDue(newYearsEve.AddDays(1).AddHours(19).AddMinutes(1)));
        }

        [Fact]
        public void ExportCsvWritesTheHeaderAndOneRowPerTimestampWithACellPerColumn()
        {
            var first = new DateTime(2024, 5, 9, 10, 0, 0);
            var data = new StatisticExportData();
            data.ColumnIndexes.Add("Outside", 1);
            data.ColumnIndexes.Add("Boiler", 2);
            data.RowIndexes.Add(first, 1);
            data.RowIndexes.Add(first.AddMinutes(1), 2);
            data.Values.Add(1, new Dictionary<int, string> { { 1, "12.5" } });
            data.Values.Add(2, new Dictionary<int, string> { { 2, "60" } });
            var stream = new MemoryStream();

            new StatisticExportScheduler(null, null).ExportCSV(stream, data, new ControlSystem(), first, first.AddDays(1));

            Assert.Equal(new[] { "n.v.;Outside;Boiler;",
                                 first.ToShortDateString() + ";" + first.ToShortTimeString() + ";12.5;;",
                                 first.ToShortDateString() + ";" + first.AddMinutes(1).ToShortTimeString() + ";;60;", "" },
                         Encoding.UTF8.GetString(stream.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.None));
        }
    }
}
