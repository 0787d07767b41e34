using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Contracts;
using Warehouse.Business.Entities;
using Warehouse.Business.Inventory;
using Warehouse.Business.Labels;
using Warehouse.Business.Manufacturing;
using Warehouse.Business.Operations;
using Warehouse.Business.Reporting;
using Warehouse.Data;
using Xunit;

[Collection("ModulesDatabase")]
public class BusinessServicesTests
{
    internal static void Run(string kind, Action<DataProvider> test)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        try {
            test(provider);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    private static long Rule(DataProvider provider, int priority, int action, double value, int condition = -1, double value1 = 0, double value2 = 0)
    {
        provider.ExecuteNonQuery("INSERT INTO pricerules (Name, Priority) VALUES ('Rule', @priority)", new DbParam("priority", priority));
        long id = provider.GetLastAutoId();
        provider.ExecuteNonQuery("INSERT INTO pricerule_actions (RuleID, Type, Value) VALUES (@id, @type, @value)",
            new DbParam("id", id), new DbParam("type", action), new DbParam("value", value));
        if (condition >= 0)
            provider.ExecuteNonQuery("INSERT INTO pricerule_conditions (RuleID, Type, Value1, Value2) VALUES (@id, @type, @v1, @v2)",
                new DbParam("id", id), new DbParam("type", condition), new DbParam("v1", value1), new DbParam("v2", value2));
        return id;
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void PriceRulesApplyWhereTheirConditionsHoldAndLabelsLeaveTheSaleOnesOut(string kind) => Run(kind, provider => {
        Item item = new Item { Name = "Soap", RetailPrice = 10 }.CommitChanges();
        Assert.Equal(10, new LabelPricing().Discounted(item));

        Rule(provider, 1, (int) PriceRule.ActionType.Discount, 20);
        // A rule that needs the sale's partner is left out of labels.
        Rule(provider, 2, (int) PriceRule.ActionType.Price, 1, (int) PriceRule.ConditionType.Partner, 1);
        Assert.Equal(8, new LabelPricing().Discounted(item));

        // The price rule comes first, then the discount; a sum outside its range keeps a rule off.
        Rule(provider, 3, (int) PriceRule.ActionType.Price, 50, (int) PriceRule.ConditionType.DocumentSum, 0, 100);
        Rule(provider, 4, (int) PriceRule.ActionType.Price, 70, (int) PriceRule.ConditionType.DocumentSum, 200, 300);
        var sale = new Sale { PartnerId = 1 };
        var detail = sale.AddNewDetail();
        detail.Quantity = 1;
        detail.ItemEvaluate(item, PriceGroup.RetailPrice);
        detail.ApplyPriceRules(PriceRule.GetAll(), sale, PriceGroup.RetailPrice, PriceGroup.RetailPrice);
        Assert.Equal(0.8, detail.PriceOut, 6);

        // On the partner's birthday, paid by the payment type 2.
        sale = new Sale { Id = 7, PartnerId = new Partner { Name = "Ann", Birthday = DateTime.Today.AddYears(-30) }.CommitChanges().Id };
        provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, Qtty, Mode, Type) VALUES (2, 7, 3, 1, 2)");
        detail = sale.AddNewDetail();
        detail.ItemEvaluate(item, PriceGroup.RetailPrice);
        detail.ApplyPriceRules(new[] {
            new PriceRule { Priority = 1, Conditions = { new PriceRuleCondition { Type = PriceRule.ConditionType.PartnersBirthday } }, Actions = { new PriceRuleAction { Value = 3 } } },
            new PriceRule { Conditions = { new PriceRuleCondition { Type = PriceRule.ConditionType.PaymentTypeUsed, Value1 = 2 } }, Actions = { new PriceRuleAction { Type = PriceRule.ActionType.Discount, Value = 50 } } },
            new PriceRule { Conditions = { new PriceRuleCondition { Type = PriceRule.ConditionType.PaymentTypeUsed, Value1 = 3 } }, Actions = { new PriceRuleAction { Value = 100 } } }
        }, sale, PriceGroup.RetailPrice, PriceGroup.RetailPrice);
        Assert.Equal(1.5, detail.PriceOut, 6);

        // Before a sale is saved the rules that hold price each of its lines; a check changes nothing.
        sale = new Sale { PartnerId = 1 };
        foreach (var quantity in new[] { 1.0, 2.0 }) {
            detail = sale.AddNewDetail();
            detail.ItemEvaluate(item, PriceGroup.RetailPrice);
            detail.Quantity = quantity;
        }
        var rules = PriceRule.GetAll().Where(r => r.Conditions.Count == 0).ToList();
        Assert.True(PriceRule.ApplyBeforeOperationSaved(sale, null, true, rules));
        Assert.Equal(30, sale.Total);
        Assert.False(PriceRule.ApplyBeforeOperationSaved(sale, r => false, false, rules));
        Assert.True(PriceRule.ApplyBeforeOperationSaved(sale, null, false, rules));
        Assert.Equal(new[] { 8.0, 8.0 }, sale.Details.Select(d => d.PriceOut));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void WorkOrderProducesFromItsRecipeAndKeepsToTheStock(string kind) => Run(kind, provider => {
        Item bread = new Item { Name = "Bread" }.CommitChanges();
        Item flour = new Item { Name = "Flour", Cost = 2 }.CommitChanges();
        foreach (var (type, item, quantity, sign) in new[] { (22, flour.Id, 2.0, 0), (23, bread.Id, 1.0, 0), (1, flour.Id, 10.0, 1) })
            provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign) VALUES (@type, 500, @item, 1, @qtty, @sign)",
                new DbParam("type", type), new DbParam("item", item), new DbParam("qtty", quantity), new DbParam("sign", sign));
        WorkOrder order = new WorkOrder { Code = "WO-9", ItemId = bread.Id, Quantity = 4, LocationId = 1, Status = WorkOrderStatus.Released }.CommitChanges();

        var service = new WorkOrderProductionService();
        var result = service.Produce(order, 3, 1);
        Assert.Equal(4, Item.GetAvailability(flour.Id, 1));
        Assert.Equal(3, Item.GetAvailability(bread.Id, 1));
        Assert.Equal(4, provider.ExecuteScalar<double>("SELECT PriceIn FROM operations WHERE OperType = 25 AND Acct = @acct", new DbParam("acct", result.ProductionAcct)));
        WorkOrder saved = WorkOrder.GetById(order.Id);
        Assert.Equal(WorkOrderStatus.InProgress, saved.Status);
        Assert.Equal(result.ProductionAcct, saved.ProductionAcct);
        LotTraceNode made = Assert.Single(new LotTraceService().TraceBackward(bread.Id, 1).Children);
        Assert.Equal((flour.Id, 6.0), (made.ItemId, made.Quantity));

        // The last unit needs 2 of flour; with less than that the run stops and nothing moves.
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign) VALUES (20, 501, @item, 1, 3, -1)", new DbParam("item", flour.Id));
        Assert.Throws<InvalidOperationException>(() => service.Produce(saved, 0, 1));
        Assert.Equal(1, Item.GetAvailability(flour.Id, 1));
        Assert.Equal(3, Item.GetAvailability(bread.Id, 1));

        // A scrapped unit draws its material too, but only the good one enters the stock.
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign) VALUES (1, 502, @item, 1, 9, 1)", new DbParam("item", flour.Id));
        service.Produce(saved, 1, 1, "Burnt", 1);
        Assert.Equal(6, Item.GetAvailability(flour.Id, 1));
        Assert.Equal(4, Item.GetAvailability(bread.Id, 1));
        saved = WorkOrder.GetById(order.Id);
        Assert.Equal((WorkOrderStatus.Completed, 1.0, "Burnt"), (saved.Status, saved.ScrapQuantity, saved.ScrapReason));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void MrpPlansAShortageAtTheSuppliersLeadTime(string kind) => Run(kind, provider => {
        Item salt = new Item { Name = "Salt" }.CommitChanges();
        Partner mill = new Partner { Name = "Mill", LeadTimeDays = 10 }.CommitChanges();
        new ItemPlanning { ItemId = salt.Id, SupplierId = mill.Id }.CommitChanges();
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign) VALUES (1, 1, @item, 1, 2, 1)", new DbParam("item", salt.Id));
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign, Date) VALUES (19, 2, @item, 1, 5, 0, @date)",
            new DbParam("item", salt.Id), new DbParam("date", DateTime.Today.AddDays(3)));

        MrpResult result = new MrpService().Run(DateTime.Today.AddDays(14));
        MrpRequirement shortage = Assert.Single(result.Shortages);
        Assert.Equal(3, shortage.NetRequirement);
        Assert.Equal(mill.Id, shortage.SupplierId);
        Assert.True(shortage.Late);

        MrpRun run = MrpRun.Save(result, 1);
        MrpRunLine saved = Assert.Single(MrpRunLine.GetForRun(run.Id));
        Assert.Equal(3, saved.NetRequirement);
        var basket = Assert.Single(new PurchasePlanner().Baskets(new[] { saved }, null, null, new Dictionary<long, string> { { mill.Id, "Mill" } }));
        Assert.Equal(("Mill", 3.0), (basket.SupplierName, Assert.Single(basket.Lines).Quantity));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void OtherExpensesAreKeptWithTheirDocumentAndGoWhenEmptied(string kind) => Run(kind, provider => {
        var expenses = new OtherExpenses(new ComplexProduction { LocationId = 2 }) { ReferenceDocumentId = 77 };
        OtherExpensesDetail transport = expenses.AddNewDetail();
        transport.Note = "Transport";
        transport.PriceIn = 30;
        transport.Quantity = 1;
        expenses.CommitChanges();

        OtherExpenses saved = OtherExpenses.GetByReferenceId(77);
        Assert.Equal(2, saved.LocationId);
        saved.LoadDetails();
        Assert.Equal(30, saved.Total);
        Assert.Equal(0, Item.GetAvailability(0, 2));

        saved.ClearDetails();
        saved.CommitChanges();
        Assert.Null(OtherExpenses.GetByReferenceId(77));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void SalesReportsListTheSoldLinesTheFiltersFind(string kind) => Run(kind, provider => {
        Item tea = new Item { Name = "Tea", Code = "T-1" }.CommitChanges();
        foreach (string name in new[] { "Acme Ltd", "Other" }) {
            var sale = new Sale { PartnerId = new Partner { Name = name }.CommitChanges().Id };
            SaleDetail line = sale.AddNewDetail();
            line.ItemEvaluate(tea);
            line.Quantity = 2;
            line.PriceOut = 5;
            sale.Commit();
        }

        var report = new ReportQuerySalesByGoods();
        ((FilterFind) report.Filters[2]).Text = "acme";
        ((FilterDateRange) report.Filters[0]).DateFrom = DateTime.Today.AddDays(-1);
        DataQueryResult result = report.ExecuteReport(report.GetDataQuery());
        var row = Assert.Single(result.Result);
        int total = Array.FindIndex(result.Columns, c => c.Name == "OperationDetailTotalOut");
        Assert.Equal(10, Convert.ToDouble(row[total]));

        var byLocation = new ReportQuerySalesByPointsOfSale();
        Assert.Equal(2, byLocation.ExecuteReport(byLocation.GetDataQuery()).Result.Count);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ATransfersCashPaidCostRaisesTheGoodsCostAndLeavesTheRegister(string kind) => Run(kind, provider => {
        Item chair = new Item { Name = "Chair", Cost = 10 }.CommitChanges();
        provider.ExecuteNonQuery("INSERT INTO store (ObjectID, GoodID, Qtty) VALUES (2, @item, 4)", new DbParam("item", chair.Id));
        var transfer = new Transfer { LocationId = 1, TargetLocationId = 2 };
        TransferDetail line = transfer.AddNewDetail();
        line.ItemEvaluate(chair);
        line.Quantity = 4;
        var cost = new TransferCost { Kind = TransferCostKind.CashRegister, LocationId = 2, Amount = 8, InvoiceDate = DateTime.Today, Concept = "Van" };
        Assert.Throws<ArgumentException>(() => TransferCostService.Apply(transfer, cost, 1));
        transfer.Commit();
        Assert.Equal(-4, Item.GetAvailability(chair.Id, 1));
        Assert.Equal(4, Item.GetAvailability(chair.Id, 2));

        TransferCostService.Outcome outcome = TransferCostService.Apply(Transfer.GetById(transfer.Id), cost, 1);
        Assert.Equal(12, Item.GetById(chair.Id).Cost);
        Assert.Equal(2, provider.ExecuteScalar<long>("SELECT ObjectID FROM proc_revaluation_lines WHERE RevaluationID = @id", new DbParam("id", outcome.RevaluationId)));
        Assert.NotNull(outcome.Warning);
        Assert.Equal(-8, provider.ExecuteScalar<double>("SELECT Amount * Sign FROM cashbook WHERE ID = @id AND ObjectID = 2 AND SrcDoc = @stamp",
            new DbParam("id", outcome.CashbookId), new DbParam("stamp", "RV" + outcome.RevaluationId)));
        Assert.Equal(outcome.CashbookId, provider.ExecuteScalar<long>("SELECT CashbookID FROM transfer_costs WHERE Acct = @acct", new DbParam("acct", transfer.Id)));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AContractPricesTheLinesAtListPriceAndKeepsTheOperatorsOwn(string kind) => Run(kind, provider => {
        Item pen = new Item { Name = "Pen", RetailPrice = 10 }.CommitChanges();
        Item ink = new Item { Name = "Ink", RetailPrice = 5 }.CommitChanges();
        var sale = new Sale { Id = 31, PartnerId = 4 };
        foreach (var (item, price) in new[] { (pen, 10.0), (ink, 4.5) }) {
            SaleDetail line = sale.AddNewDetail();
            line.ItemEvaluate(item);
            line.Quantity = 1;
            line.PriceOut = price;
        }
        var tariffs = new[] {
            new ContractTariff { ContractId = 9, GoodId = pen.Id, Price = 8, Discount = 10 },
            new ContractTariff { ContractId = 9, GoodId = ink.Id, Discount = 20 }
        };

        var applied = ContractPricing.Apply(sale, tariffs, PriceGroup.RetailPrice, 1);
        Assert.Equal(7.2, sale.Details[0].PriceOut);
        Assert.Equal(4.5, sale.Details[1].PriceOut);
        Assert.Equal(new[] { false, true }, applied.Select(a => a.Overridden));
        ContractPricing.Record(applied, OperationType.Sale, sale.Id);
        Assert.Equal(2, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM ct_applications WHERE Acct = 31"));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void LabelRowsCarryTheDiscountAndAProducedLot(string kind) => Run(kind, provider => {
        Item soap = new Item { Name = "Soap", Code = "S-1", RetailPrice = 10 }.CommitChanges();
        new Item { Name = "Brush" }.CommitChanges();
        Rule(provider, 1, (int) PriceRule.ActionType.Discount, 20);
        var row = Assert.Single(LabelRowSource.Rows(LabelSource.Items, new LabelFilter { Text = "soap" }, true));
        Assert.Equal("8", row["DiscountedPrice"]);
        Assert.Empty(LabelRowSource.Rows(LabelSource.Items, new LabelFilter()));
        var sale = new Sale();
        SaleDetail sold = sale.AddNewDetail();
        sold.ItemEvaluate(soap);
        sold.Quantity = 2;
        sale.Commit();
        row = Assert.Single(LabelRowSource.Rows(LabelSource.OperationLines, new LabelFilter { OperationType = (int) OperationType.Sale, OperationId = sale.Id }));
        Assert.Equal(("S-1", "2", sale.GetFormattedOperationNumber()), (row["Code"], row["Quantity"], row["OperationNumber"]));

        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, Qtty, Sign, Lot) VALUES (25, 60, @item, 3, 1, 'L7')", new DbParam("item", soap.Id));
        WorkOrder order = new WorkOrder { Code = "WO-2", ItemId = soap.Id, Quantity = 3, ProducedQuantity = 3, ProductionAcct = 60, Status = WorkOrderStatus.Completed }.CommitChanges();
        var filter = new LabelFilter { OperationId = order.Id };
        Assert.Equal("", Assert.Single(LabelRowSource.Rows(LabelSource.WorkOrders, filter))["Lot"]);
        provider.SetConfiguration("ItemsManagementType", null, "ByStore");
        row = Assert.Single(LabelRowSource.Rows(LabelSource.WorkOrders, filter));
        Assert.Equal("L7", row["Lot"]);
        Assert.Equal("3", row["Quantity"]);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ShopFloorHoursCostTheOrderAndShortenItsSchedule(string kind) => Run(kind, provider => {
        WorkCenter press = new WorkCenter { Code = "P1", Name = "Press", CapacityHoursPerDay = 8, CostPerHour = 40 }.CommitChanges();
        WorkOrder first = new WorkOrder { Code = "A", ItemId = 5, Quantity = 1, DueDate = DateTime.Today, Status = WorkOrderStatus.Released }.CommitChanges();
        WorkOrder second = new WorkOrder { Code = "B", ItemId = 5, Quantity = 1, DueDate = DateTime.Today.AddDays(9), Status = WorkOrderStatus.Released }.CommitChanges();
        foreach (var (order, hours) in new[] { (first, 10.0), (second, 4.0) })
            provider.ExecuteNonQuery("INSERT INTO mfg_work_order_operations (WorkOrderId, Sequence, WorkCenterId, CostPerHour, Name, PlannedHours) VALUES (@order, 1, @centre, 40, 'Press', @hours)",
                new DbParam("order", order.Id), new DbParam("centre", press.Id), new DbParam("hours", hours));
        long operation = WorkOrderOperation.GetForOrder(first.Id)[0].Id;
        DateTime monday = new DateTime(2030, 1, 7);

        var shop = new ShopFloorService();
        shop.Start(operation, 3, monday.AddHours(8));
        shop.Stop(3, monday.AddHours(11), 0, null);
        Assert.Equal(120, Assert.Single(new WorkOrderCostingService().Calculate(first).Labour).Cost);

        var schedule = new CapacityScheduler().Schedule(monday);
        Assert.Equal(new[] { "A", "B" }, schedule.Select(s => s.WorkOrderCode));
        Assert.Equal(monday.AddHours(7), schedule[1].Operations[0].Start);
    });
}
