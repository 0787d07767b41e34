using System;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.ReportDesigner;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The designed reports (006), kept in the database with their default group: every load reads
    /// the field catalog, whose field names are hidden strings, so a save stops there.
    /// </summary>
    public class CustomReportTests : DatabaseTests
    {
        [Fact]
        public void SavingAReportStopsAtTheFieldCatalogsHiddenNamesAndStoresNothing ()
        {
            database = PresentationTests.ConnectNewDatabase ("custom-reports");
            var report = new CustomReport { Name = "Partners", EntityType = CustomReportEntityType.Report, GroupId = 1,
                Columns = new [] { new ColumnSettings { Fields = new DbField [] { DataField.PartnerName } } } };

            Exception stop = Assert.ThrowsAny<Exception> (() => report.CommitChanges ());
            Assert.Contains ("at StringResolver.GetString", stop.StackTrace);
            Assert.Contains ("at ReportFieldCatalog..ctor", stop.StackTrace);
            Assert.Contains ("CustomReportGroup.EnsureDefaultGroup", stop.StackTrace);
            Assert.Equal (0L, BusinessDomain.DataAccessProvider.ExecuteScalar<long> ("SELECT COUNT(*) FROM customconfig WHERE Category = 'Designed Reports'"));
            Assert.Equal (DeletePermission.Forbidden, CustomReportGroup.RequestDelete (1));
        }
    }
}
