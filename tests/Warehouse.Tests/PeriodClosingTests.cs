using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Warehouse.Sync.Common;
using Xunit;

/// <summary>
/// 025's period closing (PeriodCloser): its background sync command at /Warehouse/Sync/Common and
/// the balance operations that put back the stock its deletes took.
/// </summary>
[Collection("ModulesDatabase")]
public class PeriodClosingTests
{
    static object NewPeriodCloser(DateTime date) =>
        Activator.CreateInstance(typeof(BusinessDomain).Assembly.GetType("PeriodCloser"), date, false, true, true, false);

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheSyncCommandRunsTheClosingWhichStopsAtTheExtendersOtherSchemaAndPutsTheTimeoutBack(string kind) => BusinessServicesTests.Run(kind, provider => {
        BusinessDomain.InitAddins(Path.Combine(Path.GetTempPath(), "period-closing-addins"));
        ISyncCommandHandler command = AddinManager.GetExtensionObjects<ISyncCommandHandler>("/Warehouse/Sync/Common")
            .Single(h => h.GetType().Name == "SyncCommandAddin2");
        Assert.Equal("NordaVo.BackgroundSalesOrdersPreview", command.CommandName);
        int timeout = provider.CommandTimeout;
        var parameters = new Dictionary<string, object> {
            { "dateFrom", "2026-01-31" }, { "withItems", true }, { "ignoreReservedQty", false }, { "withPartner", false },
            { "withSuggestedQty", false }, { "onSuccess", (Action) (() => { }) }, { "onFail", (Action) (() => { }) }
        };
        // the extender's given SQL reads the used locations from another schema's documents table (tbldokumentebi)
        Exception error = Record.Exception(() => command.Execute(parameters, _ => { }));
        Assert.Equal("error", error.Message);
        Assert.IsAssignableFrom<System.Data.Common.DbException>(error.InnerException);
        Assert.Equal(timeout, provider.CommandTimeout);
        Assert.Throws<KeyNotFoundException>(() => command.Execute(new Dictionary<string, object>(), _ => { }));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void BalanceOperationsPutBackAtTheDateWhatTheDeletesTookPerLocation(string kind) => BusinessServicesTests.Run(kind, provider => {
        Item flour = new Item { Name = "Flour" }.CommitChanges();
        Item salt = new Item { Name = "Salt" }.CommitChanges();
        var date = new DateTime(2026, 1, 31);
        var differences = new List<ObjectsContainer<long, long, double, double, double, long, string>> {
            new ObjectsContainer<long, long, double, double, double, long, string>(Location.DefaultId, flour.Id, 2.5, 0, 4, 1, "NA"),
            new ObjectsContainer<long, long, double, double, double, long, string>(Location.DefaultId, salt.Id, 1, 0, -3, 1, "NA"),
            new ObjectsContainer<long, long, double, double, double, long, string>(Location.DefaultId, salt.Id, 1, 0, 0, 1, "NA"),
            new ObjectsContainer<long, long, double, double, double, long, string>(99, salt.Id, 1, 0, 7, 1, "NA")
        };
        object closer = NewPeriodCloser(date);
        closer.GetType().GetMethod("MakeBalanceOperations", BindingFlags.NonPublic | BindingFlags.Instance)
            .Invoke(closer, new object[] { false, differences, new[] { Location.DefaultId } });

        Assert.Equal(4, Item.GetAvailability(flour.Id, Location.DefaultId));
        Assert.Equal(-3, Item.GetAvailability(salt.Id, Location.DefaultId));
        // one stock taking at the closing date, with the two lines that differ; location 99 was not closed
        Assert.Equal(new[] { date }, provider.ExecuteList<DateTime>("SELECT DISTINCT Date FROM operations WHERE OperType = @type",
            new DbParam("type", (int) OperationType.StockTaking)));
        Assert.Equal(2, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM operations WHERE OperType = @type",
            new DbParam("type", (int) OperationType.StockTaking)));
    });
}
