/*
 * Runs DataCollection queries and updates and asserts exact row counts, codes and names, so the
 * expectations assume one known data set. The constructor calls Home.NewRequest before every test,
 * because xUnit creates a new instance of the class for each test. The Column helper turns one
 * column into strings for comparison. Several tests depend on today's date. The report test adds
 * and removes rows and at its end puts back the favorite it cleared.
 */
using System;
using System.Data;
using System.Linq;
using CYBEZA.Data;
using Xunit;

namespace Tests
{
    public class DataCollectionTests
    {
        public DataCollectionTests()
        {
            Home.NewRequest();
        }

        /// <summary>
        /// Each value goes through ToString, so DBNull becomes an empty string and numbers compare
        /// as text. Row order is kept, so callers sort the result wherever the query order is not
        /// fixed.
        /// </summary>
        private static string[] Column(DataTable table, string column)
        {
            return table.Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        [Fact]
        public void ClientsAndAccountStructures()
        {
            Assert.Equal(new[] { "AB", "AB01", "AB02", "CD01" }, Column(DataCollection.GetClientListForUser("admin"), "AccountCode"));
            Assert.Equal(new[] { "AB", "AB01", "AB02" }, Column(DataCollection.GetClientListForUser("legacy"), "AccountCode"));
            // With the extra argument 2, only AB remains of the three codes the legacy user sees
            // without it.
            Assert.Equal(new[] { "AB" }, Column(DataCollection.GetClientListForUser("legacy", 2), "AccountCode"));
            // Both sides are sorted, so this checks the set of structure names and not the order
            // the query returns them in.
            Assert.Equal(new[] { "STANDARD", "REGION" }.OrderBy(s => s), Column(DataCollection.GetAccountCodeStructures("admin"), "AccountStructureName").OrderBy(s => s));
            Assert.NotEmpty(DataCollection.DefaultAcctStructureForUser("admin").Rows);
            // For the same structure and user, adding the argument 2 must return exactly one row
            // fewer.
            Assert.Equal(DataCollection.SelectAccountCodeStructure("REGION", "admin").Rows.Count - 1,
                DataCollection.SelectAccountCodeStructure("REGION", "admin", 2).Rows.Count);
        }

        [Fact]
        public void IdentifiersAndRates()
        {
            Assert.Equal(3, DataCollection.SelectIdentifiers().Rows.Count);
            // Only the result is sorted, because the expected array is already in order. The sort
            // is a string sort, so "10" would come before "2".
            Assert.Equal(new[] { "1", "2" }, Column(DataCollection.SelectIdentifiers("CPU"), "IdentNumber").OrderBy(s => s));
            Assert.Equal(3, DataCollection.SelectIdentifiers(2).Rows.Count);
            Assert.Equal(new[] { "CPU", "DISK", "NET", "PRINT" }, Column(DataCollection.SelectRateCodes("STANDARD"), "RateCode"));
            Assert.Equal(new[] { "DISK", "NET" }, Column(DataCollection.SelectRateCodes(2), "RateCode"));
            Assert.Equal(new[] { "CPU", "DISK", "NET" }, Column(DataCollection.SelectRateCodesWithIdentifiers("STANDARD"), "RateCode"));
            Assert.Equal(new[] { "1", "2" }, Column(DataCollection.SelectUsedRateGroups(), "RateGroupID"));
            Assert.Equal(3, DataCollection.SelectRateGroupsWithIdentifiers().Rows.Count);
            Assert.Equal(new[] { "DISK", "NET" }, Column(DataCollection.SelectUsedRates(2), "RateCode"));
            Assert.Equal("Storage and Network", DataCollection.SelectRateGroup(2).Rows[0]["GroupTitleLong"]);
        }

        [Fact]
        public void CalendarAndPeriods()
        {
            DataRow current = DataCollection.CurrentPeriod().Rows[0];
            // The current period must equal today's month. In January, AddMonths(-1) gives
            // December, so PreviousPeriod must wrap round to 12.
            Assert.Equal(DateTime.Today.Month, Convert.ToInt32(current["Period"]));
            Assert.Equal(DateTime.Today.AddMonths(-1).Month, Convert.ToInt32(DataCollection.PreviousPeriod().Rows[0]["Period"]));
            Assert.Equal(12, DataCollection.CalendarPeriods().Rows.Count);
            Assert.Equal(DateTime.Today.Year, Convert.ToInt32(DataCollection.CalendarYears(DateTime.Today.Year).Rows[0]["Year"]));
            Assert.Equal(DateTime.Today.Year, DataCollection.getCurrentFiscalYear());
            Assert.Equal(12, DataCollection.FiscalYear().Rows.Count);
            Assert.Equal(12, DataCollection.PreviousFiscalYear().Rows.Count);
            Assert.Single(DataCollection.GetPeriod(DateTime.Today.Year, 3).Rows);
            Assert.Equal(4, DataCollection.SelectPeriods(2, 1).Rows.Count);
        }

        [Fact]
        public void LoadTracking()
        {
            // The first day of this month minus one day is the last day of the previous month. Run
            // in March, it is the last day of February, whether the 28th or the 29th.
            DateTime lastMonthEnd = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddDays(-1);

            Assert.Equal(2, DataCollection.SelectDetailLoadTracking().Rows.Count);
            // With this date filter, only one of the two load-tracking rows above is returned.
            Assert.Single(DataCollection.SelectDetailLoadTracking(lastMonthEnd).Rows);
        }

        [Fact]
        public void DistributionCycles()
        {
            // The cycle ID is read from the data rather than written in, so the calls below do not
            // depend on how IDs were assigned.
            int cycle = Convert.ToInt32(DataCollection.SelectReportDistributionCycle("MONTHLY").Rows[0]["ReportCycleID"]);

            Assert.Single(DataCollection.SelectReportDistributionCycles().Rows);
            Assert.Single(DataCollection.SelectReportDistributionRequests(cycle).Rows);
            Assert.Equal(2, DataCollection.SelectReportDistributionDefaultParameters(cycle, 1).Rows.Count);
            Assert.Equal("CD01", DataCollection.SelectReportDistributionOverrideParameters(cycle, 1, 1).Rows[0]["ParmValue"]);
        }

        [Fact]
        public void UsersAndGroups()
        {
            Assert.Equal(2, DataCollection.SelectUserGroups().Rows.Count);
            Assert.Equal(2, DataCollection.SelectUsers().Rows.Count);
            Assert.Equal(new[] { "legacy" }, Column(DataCollection.SelectUsers("users"), "UserID"));
            Assert.Equal("Ada Admin", DataCollection.SelectUser("admin").Rows[0]["UserFullName"]);
        }

        [Fact]
        public void HeadlinesNewestFirst()
        {
            DataTable headlines = DataCollection.GetHeadlines();

            Assert.Equal(2, headlines.Rows.Count);
            // Comparing the first two rows checks the newest-first order. The casts need
            // HeadlineDate to hold DateTime values; anything else throws InvalidCastException.
            Assert.True((DateTime)headlines.Rows[0]["HeadlineDate"] > (DateTime)headlines.Rows[1]["HeadlineDate"]);
        }

        [Fact]
        public void CatalogueWithFavorites()
        {
            DataSet catalogue = DataCollection.SelectReportsWithFavorites("admin", "ADMINS");

            // IDs are compared in the table's own order, so this also requires groups 10 and 20 to
            // come before 1, 2 and 3.
            Assert.Equal(new[] { "10", "20", "1", "2", "3" }, Column(catalogue.Tables["ReportGroup"], "ReportGroupID"));
            DataRow group = catalogue.Tables["ReportGroup"].Select("ReportGroupID = 10")[0];
            // GetChildRows needs a relation named Reports in the returned DataSet, linking each
            // group row to its report rows.
            Assert.Equal("Client Usage", group.GetChildRows("Reports")[0]["ReportName"]);
            Assert.Equal("1", catalogue.Tables["Favorites"].Rows[0]["ReportID"].ToString());
        }

        [Fact]
        public void ReportsAreAddedGroupedAndRemoved()
        {
            int reportId = DataCollection.AddReport("Rate Summary", "RateSummary", "Rates", "", "admin");
            // A second add whose name differs only in case is refused with -1, so the
            // duplicate-name check ignores case.
            Assert.Equal(-1, DataCollection.AddReport("RATE SUMMARY", "Other", "", "", "admin"));
            Assert.Equal(1, DataCollection.UpdateReport(reportId, "Rate Summary", "RateSummary", "All rates", ""));
            Assert.Equal("All rates", DataCollection.SelectReport(reportId)["ReportDescription"]);

            // After adding to group 20 and then 10, SelectReport is expected to report group 10.
            DataCollection.AddReportToGroup(reportId, 20);
            DataCollection.AddReportToGroup(reportId, 10);
            Assert.Equal("10", DataCollection.SelectReport(reportId)["ReportGroupID"].ToString());
            DataCollection.AddReportFavorite("admin", 10, reportId);
            // Admin now has two favorites: the one just added and the existing favorite for report
            // 1.
            Assert.Equal(2, DataCollection.GetFavorites("admin").Rows.Count);

            // Clearing group 10 removes both favorites, including the one for report 1. The last
            // line of the test adds that one back so other tests still find it.
            Assert.Equal(2, DataCollection.ClearReportFavorites("admin", 10));
            Assert.Equal(1, DataCollection.RemoveReportFromGroup(reportId, 10));
            Assert.Equal(1, DataCollection.RemoveReport(reportId));
            // After removal, SelectReport still returns a record and does not throw; its ReportID
            // is DBNull.
            Assert.Equal(DBNull.Value, DataCollection.SelectReport(reportId)["ReportID"]);
            DataCollection.AddReportFavorite("admin", 10, 1);
        }
    }
}
