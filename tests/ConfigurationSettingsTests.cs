/*
 * Checks that ConfigurationSettings values persist: a value set through one instance must read
 * back through a fresh instance, so the setters have to write to shared state that outlives the
 * instance, and the tests leave that state changed. It also checks the report folder paths built
 * from Configuration.InstallPath and that InDataset recognizes known option names.
 */
using CYBEZA.Common;
using Xunit;

namespace Tests
{
    public class ConfigurationSettingsTests
    {
        [Fact]
        public void ConfigColumnIsWrittenAndReadBack()
        {
            ConfigurationSettings settings = new ConfigurationSettings();
            int invoiceNumber = settings.InvoiceNumber;
            // Writing the old value plus one, rather than a fixed number, makes the assertion fail
            // if the write is lost, whatever value was stored before.
            settings.InvoiceNumber = invoiceNumber + 1;

            Assert.Equal(invoiceNumber + 1, new ConfigurationSettings().InvoiceNumber);
        }

        [Fact]
        public void ConfigOptionIsWrittenAndReadBack()
        {
            ConfigurationSettings settings = new ConfigurationSettings();
            settings.WebDrilldownReport = "ClientUsage";

            Assert.Equal("ClientUsage", new ConfigurationSettings().WebDrilldownReport);
        }

        [Fact]
        public void ReportFoldersAreUnderTheInstallPath()
        {
            ConfigurationSettings settings = new ConfigurationSettings();
            // "Reports" is appended straight to InstallPath, so these assertions compare exact
            // string concatenation, not normalized paths.
            Assert.Equal(Configuration.InstallPath + "Reports", settings.LocationStandardReports);
            Assert.Equal(Configuration.InstallPath + "Reports\\Custom", settings.LocationCustomReports);
            Assert.Equal(Configuration.InstallPath + "Reports\\Saved", settings.LocationSavedReports);
        }

        [Fact]
        public void EnableOpenInExcelReadsBackWhatWasSet()
        {
            ConfigurationSettings settings = new ConfigurationSettings();
            // Setting false and then true checks both directions, so a getter fixed at one answer
            // fails. The option is left true afterwards.
            settings.EnableOpenInExcel = false;
            Assert.False(new ConfigurationSettings().EnableOpenInExcel);

            settings.EnableOpenInExcel = true;
            Assert.True(new ConfigurationSettings().EnableOpenInExcel);
        }

        [Fact]
        public void InDatasetFindsConfigOptions()
        {
            ConfigurationSettings settings = new ConfigurationSettings();

            Assert.True(settings.InDataset("OrgName"));
            Assert.True(settings.InDataset("WebLCID"));
            Assert.False(settings.InDataset("NoSuchSetting"));
        }
    }
}
