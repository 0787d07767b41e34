using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.SQL;
using Warehouse.ReportDesigner;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The select a designed report is built into: ReportFieldCatalog.BuildSelect on the
    /// provider's builder, run under the report's query. The catalog's own FROM clauses are hidden
    /// strings, so the test gives the statement its FROM clause.
    /// </summary>
    public class ReportFieldCatalogTests : DatabaseTests
    {
        static readonly Assembly warehouse = typeof (BusinessDomain).Assembly;

        [Fact]
        public void AReportGroupedByAFieldCountsItsRows ()
        {
            database = PresentationTests.ConnectNewDatabase ("report-field-catalog");
            Data.DataProvider provider = BusinessDomain.DataAccessProvider;
            foreach (string name in new [] { "Ann", "Bob", "Ann" })
                provider.ExecuteNonQuery ("INSERT INTO partners (Company) VALUES (@name)", new DbParam ("name", name));

            Type nodeType = warehouse.GetType ("Warehouse.ReportDesigner.FieldNode");
            var nodes = (IList) Activator.CreateInstance (typeof (System.Collections.Generic.List<>).MakeGenericType (nodeType));
            foreach (var column in new [] { (DataField.PartnerName, AggregationType.GroupBy), (DataField.PartnerId, AggregationType.Count) }) {
                object node = Activator.CreateInstance (nodeType, DataFilterLabel.ItemOID, new DbField [] { column.Item1 });
                ((ColumnSettings) nodeType.GetMethod ("GetSettings").Invoke (node, null)).Aggregation = column.Item2;
                nodes.Add (node);
            }
            var select = (SelectBuilder) warehouse.GetType ("ReportFieldCatalog").GetMethod ("BuildSelect").Invoke (null, new object [] { nodes });
            Assert.Null (select.FromClause);
            select.FromClause = "(SELECT Company AS PartnerName, ID AS PartnerId FROM partners) p";

            var query = new DataQuery { OrderBy = DataField.PartnerName, OrderDirection = SortDirection.Ascending, RowsLimit = 2 };
            DataQueryResult result = provider.ExecuteDataQuery (query, select.ToString ());
            Assert.Equal (new DbField [] { DataField.PartnerName, DataField.PartnerId }, result.Columns.Select (c => c.Field));
            Assert.Equal (new object [] { "Ann", 2L, "Bob", 1L }, result.Result.SelectMany (r => new [] { r [0], Convert.ToInt64 (r [1]) }));
            Assert.Empty (select.GetHiddenColumns ());
        }

        [Fact]
        public void AColumnsOperationCategoryFilterLetsThroughTheCategorysKindsAndReadsThemBack ()
        {
            var settings = new ColumnSettings { Type = FilterType.OperationTypeCategories, Fields = new DbField [] { DataField.OperationType } };
            var filter = (Business.Reporting.FilterChoose) settings.CreateFilter ();
            Assert.False (filter.GetDataFilter ().IsValid);

            filter.Value = 1;
            DataFilter data = filter.GetDataFilter ();
            Assert.Equal (DataFilterLogic.OneOf, data.Logic);
            Assert.Contains ((int) OperationType.Sale, data.Values);
            Assert.DoesNotContain ((int) OperationType.Purchase, data.Values);

            var read = (Business.Reporting.FilterChoose) settings.CreateFilter ();
            read.SetDataFilter (data);
            Assert.Equal (1, read.Value);
        }

        [Theory]
        [InlineData (VisibilityType.AlwaysVisible, true)]
        [InlineData (VisibilityType.AlwaysInvisible, false)]
        [InlineData (VisibilityType.SelectableAndVisible, true)]
        [InlineData (VisibilityType.SelectableAndInvisible, false)]
        public void AColumnsFilterShowsItsColumnOnlyWhenTheColumnIsSetVisible (VisibilityType visibility, bool shown)
        {
            var settings = new ColumnSettings { Type = FilterType.Find, Visibility = visibility, Fields = new DbField [] { DataField.PartnerName } };
            Assert.Equal (shown, settings.CreateFilter ().GetDataFilter ().ShowColumns);
        }
    }
}
