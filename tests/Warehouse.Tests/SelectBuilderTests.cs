using System.Linq;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Data.SQL;
using Xunit;

namespace Warehouse.Tests
{
    /// <summary>
    /// The select a designed report is built into (006's ReportFieldCatalog.BuildSelect): the
    /// provider's builder with the helper's columns, run under the report's query.
    /// </summary>
    public class SelectBuilderTests : DatabaseTests
    {
        [Fact]
        public void AGroupedSelectCountsItsRowsAndHidesItsKeyColumn ()
        {
            database = PresentationTests.ConnectNewDatabase ("select-builder");
            Data.DataProvider provider = BusinessDomain.DataAccessProvider;
            foreach (string name in new [] { "Ann", "Bob", "Ann" })
                provider.ExecuteNonQuery ("INSERT INTO partners (Company) VALUES (@name)", new DbParam ("name", name));

            SqlHelper helper = provider.GetSqlHelper ();
            SelectBuilder select = provider.GetSelectBuilder ();
            select.SelectClause.Add (new SelectColumnInfo (helper.GetSelect (DataField.PartnerName, AggregationType.GroupBy, true)));
            select.SelectClause.Add (new SelectColumnInfo (helper.GetSelect (DataField.PartnerId, AggregationType.Count, true)));
            select.SelectClause.Add (new SelectColumnInfo (helper.GetSelect ("MAX(PartnerId)", AggregationType.None) + " AS LastId") { IsHidden = true });
            select.FromClause = "(SELECT Company AS PartnerName, ID AS PartnerId FROM partners) p";
            select.GroupByClause.Add (helper.GetSelect (DataField.PartnerName, AggregationType.None, false));
            select.LimitClause = "5";

            Assert.Equal (new [] { 2 }, select.GetHiddenColumns ());
            var query = new DataQuery { OrderBy = DataField.PartnerName, OrderDirection = SortDirection.Ascending, RowsLimit = 2 };
            DataQueryResult result = provider.ExecuteDataQuery (query, select.ToString ());
            Assert.Equal (new object [] { "Ann", 2L, "Bob", 1L }, result.Result.SelectMany (r => new [] { r [0], System.Convert.ToInt64 (r [1]) }));
        }
    }
}
