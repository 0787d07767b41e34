using System.Linq;
using Warehouse.AdvancedOperations.Business.Reporting;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// 025's report customizer (OperationReportFilterCustomizer at /Warehouse/Business/OperationReport/Customizer),
    /// read where a report asks for its operation type's add-in filters (ReportQueryBase).
    /// </summary>
    [Collection ("ModulesDatabase")]
    public class OperationReportCustomizerTests
    {
        class SalesReport : ReportQueryBase
        {
            public SalesReport () => AppendOperTypeAddonFilters (OperationType.Sale);
            public override DataQueryResult ExecuteReport (DataQuery dataQuery) => null;
        }

        // a sale report gets the status filter once sales have a warranty property; the sales orders report never does
        [Fact]
        public void TheReportOfSalesGetsTheStatusFilterWhenSalesHaveAWarranty () => BusinessServicesTests.Run ("SQLite", provider => {
            BusinessDomain.InitAddins (System.IO.Path.Combine (System.IO.Path.GetTempPath (), "advanced-operations-addins"));
            Assert.DoesNotContain (new SalesReport ().Filters, f => f.FilterLabel == DataFilterLabel.Operation_Status);

            new OperationProperty { OperationType = OperationType.Sale, OperationNumber = 0, Key = "WarrantyPeriod", StringValue = "12" }.CommitChanges ();
            FilterBase status = Assert.Single (new SalesReport ().Filters, f => f.FilterLabel == DataFilterLabel.Operation_Status);
            Assert.Equal (DataField.OperationStatus, status.FilteredFields.Single ().Field);

            new OperationProperty { OperationType = OperationType.PrepareSale, OperationNumber = 0, Key = "WarrantyPeriod", StringValue = "12" }.CommitChanges ();
            Assert.DoesNotContain (new ReportSalesOrders ().Filters, f => f.FilterLabel == DataFilterLabel.Operation_Status);
        });
    }
}
