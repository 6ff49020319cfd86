/*
 * Checks DateUtil.GetDateRangeFromKeyword: "curmon" must run from midnight on this month's first
 * day to one second before the next month starts, and an unknown keyword must throw
 * ArgumentException.
 */
using System;
using CYBEZA.Common;
using Xunit;

namespace Tests
{
    public class DateUtilTests
    {
        [Fact]
        public void KeywordGivesItsRange()
        {
            DateTime start, end;
            DateUtil.GetDateRangeFromKeyword("curmon", out start, out end);

            Assert.Equal(new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1), start);
            Assert.Equal(start.AddMonths(1).AddSeconds(-1), end);
        }

        [Fact]
        public void BadKeywordIsRefused()
        {
            DateTime start, end;
            Assert.Throws<ArgumentException>(() => DateUtil.GetDateRangeFromKeyword("LASTDECADE", out start, out end));
        }
    }
}
