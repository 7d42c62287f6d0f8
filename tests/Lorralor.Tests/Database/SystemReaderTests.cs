using System;
using Lorralor.Assemble.Model.Database;
using Xunit;

namespace Lorralor.Tests.Database
{
    public class SystemReaderTests
    {
        [Fact]
        public void StatisticPurgeDeletesMonthByMonthUpToTheRetentionLimit()
        {
            var limit = new DateTime(2024, 2, 20);
            Assert.Equal(new[] { new DateTime(2024, 1, 5), new DateTime(2024, 2, 5), limit }, SystemReader.GetPurgeSteps(new DateTime(2023, 12, 5), limit));
            // GetMinStatisticDataDate answers DateTime.MaxValue for a system without data.
            Assert.Empty(SystemReader.GetPurgeSteps(DateTime.MaxValue, limit));
        }
    }
}
