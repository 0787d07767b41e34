using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Manufacturing;
using Warehouse.Data;
using Xunit;

/// <summary>The module tests that point the business domain at a database of their own run one at a time, after the others.</summary>
[CollectionDefinition("ModulesDatabase", DisableParallelization = true)]
public class ModulesDatabaseCollection
{
    public static IEnumerable<object[]> Providers => new[] { new object[] { "SQLite" }, new object[] { "MySQL" } };

    /// <summary>Makes a new database of the kind and connects the business domain to it; null when no MySQL server is given.</summary>
    public static DataProvider Connect(string kind)
    {
        DataProvider provider;
        string name = "warehouse_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        if (kind == "SQLite") {
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.SQLite.DataProvider).FullName, null, string.Empty, 0, string.Empty, string.Empty);
            name = Path.Combine(Path.GetTempPath(), name + ".db3");
        } else {
            string[] server = Environment.GetEnvironmentVariable("WAREHOUSE_TEST_MYSQL")?.Split(';');
            if (server == null)
                return null;
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.MySQL.DataProvider).FullName, null, server[0], uint.Parse(server[1]), server[2], server[3]);
        }
        provider.CreateDatabase(name);
        BusinessDomain.DataAccessProvider = provider;
        return provider;
    }

    public static void Drop(DataProvider provider)
    {
        BusinessDomain.OnChangingDatabase();
        BusinessDomain.DataAccessProvider = null;
        provider.DropDatabase(provider.Database);
        provider.Dispose();
    }
}

[Collection("ModulesDatabase")]
public class ManufacturingTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ReceiptOpensInspectionsOnceAndDefectsBlockTheLot(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('Steel')");
            long steel = provider.GetLastAutoId();
            provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('Paint')");
            long paint = provider.GetLastAutoId();
            foreach (var (item, lot, quantity) in new[] { (steel, 7L, 5.0), (steel, 7L, 3.0), (paint, 8L, 2.0) })
                provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, LotID, Qtty, Sign) VALUES (1, 40, @item, @lot, @qtty, 1)",
                    new DbParam("item", item), new DbParam("lot", lot), new DbParam("qtty", quantity));
            new InspectionPlan { ItemId = steel, Characteristic = "Thickness", MinValue = 1, MaxValue = 2 }.CommitChanges();

            var quality = new QualityService();
            Assert.Equal(1, quality.OpenForReceipt(1, 40));
            Assert.Equal(0, quality.OpenForReceipt(1, 40));
            Inspection pending = Assert.Single(Inspection.GetPending());
            Assert.Equal(8, pending.Quantity);
            Assert.Equal("Steel", pending.ItemName);
            Assert.Equal(InspectionStatus.Pending, quality.BlockingStatusOf(steel, 7));

            Assert.Throws<InvalidOperationException>(() => quality.Record(pending.Id, 2, 3, InspectionStatus.Rejected, null, 1));
            quality.Record(pending.Id, 4, 1, InspectionStatus.Rejected, "Scratched", 1);
            quality.Record(pending.Id, 4, 2, InspectionStatus.Rejected, "Scratched", 1);
            Nonconformance found = Assert.Single(Nonconformance.GetForInspection(pending.Id));
            Assert.Equal(1, found.Quantity);
            Assert.Equal(InspectionStatus.Rejected, quality.BlockingStatusOf(steel, 7));
            Assert.Null(quality.BlockingStatusOf(paint, 8));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ReleasedOrderTakesItsRoutingOnce(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            WorkCenter press = new WorkCenter { Code = "P1", Name = "Press", CostPerHour = 40 }.CommitChanges();
            foreach (var (sequence, centre, active) in new[] { (2, press.Id, 1), (1, 0L, 1), (3, press.Id, 0) })
                provider.ExecuteNonQuery(@"INSERT INTO mfg_routing_operations (ItemId, Sequence, WorkCenterId, Name, SetupHours, HoursPerUnit, IsActive) VALUES (5, @seq, @centre, 'Step', 2, 0.5, @active)",
                    new DbParam("seq", sequence), new DbParam("centre", centre), new DbParam("active", active));
            WorkOrder order = new WorkOrder { Code = "WO-1", ItemId = 5, Quantity = 10, Status = WorkOrderStatus.Released }.CommitChanges();

            var routing = new RoutingService();
            Assert.Equal(2, routing.CopyRoutingToOrder(order));
            Assert.Equal(0, routing.CopyRoutingToOrder(order));
            List<WorkOrderOperation> steps = WorkOrderOperation.GetForOrder(order.Id);
            Assert.Equal(new[] { 1, 2 }, steps.Select(s => s.Sequence));
            Assert.Equal("Press", steps[1].WorkCenterName);
            Assert.Equal(280, steps[1].PlannedCost);
            Assert.Equal(DeletePermission.InUse, WorkCenter.RequestDelete(press.Id));

            WorkOrder.Delete(order.Id);
            Assert.Null(WorkOrder.GetById(order.Id));
            Assert.Empty(WorkOrderOperation.GetForOrder(order.Id));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
