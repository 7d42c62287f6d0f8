using System;
using Lorralor.Core.Information;
using Xunit;

namespace Lorralor.Tests.Core
{
    public class HolidaysTests
    {
        [Fact]
        public void EasterSundayOf2049IsTheEighteenthOfApril()
        {
            // The old formula put Easter 2049 a week late, on 25 April.
            Assert.Equal("Възкресение Ис", Holidays.GetHoliday(new DateTime(2049, 4, 18)));
            Assert.Equal("Кръст. за Христ.", Holidays.GetHoliday(new DateTime(2049, 4, 16)));
            Assert.Equal(string.Empty, Holidays.GetHoliday(new DateTime(2049, 4, 25)));
        }
    }
}
