using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Labels;
using Warehouse.Business.Manufacturing;
using Warehouse.Data;
using Xunit;

[Collection("ModulesDatabase")]
public class Biz1Tests
{
    private static void Run(string kind, Action<DataProvider> test)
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
    public void LabelPriceTakesTheRulesThatHoldOutsideASale(string kind) => Run(kind, provider => {
        Item item = new Item { Name = "Soap", RetailPrice = 10 }.CommitChanges();
        Assert.Equal(10, new LabelPricing().Discounted(item));

        Rule(provider, 1, (int) PriceRule.ActionType.Discount, 20);
        // A rule that needs the sale's partner is left out of labels.
        Rule(provider, 2, (int) PriceRule.ActionType.Price, 1, (int) PriceRule.ConditionType.Partner, 1);
        Assert.Equal(8, new LabelPricing().Discounted(item));

        // The price rule comes first, then the discount; a sum outside its range keeps a rule off.
        Rule(provider, 3, (int) PriceRule.ActionType.Price, 50, (int) PriceRule.ConditionType.DocumentSum, 0, 100);
        Rule(provider, 4, (int) PriceRule.ActionType.Price, 70, (int) PriceRule.ConditionType.DocumentSum, 200, 300);
        var sale = new Warehouse.Business.Operations.Sale { PartnerId = 1 };
        var detail = sale.AddNewDetail();
        detail.Quantity = 1;
        detail.ItemEvaluate(item, PriceGroup.RetailPrice);
        detail.ApplyPriceRules(PriceRule.GetAll(), sale, PriceGroup.RetailPrice, PriceGroup.RetailPrice);
        Assert.Equal(0.8, detail.PriceOut, 6);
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

        // The last unit needs 2 of flour; with less than that the run stops and nothing moves.
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign) VALUES (20, 501, @item, 1, 3, -1)", new DbParam("item", flour.Id));
        Assert.Throws<InvalidOperationException>(() => service.Produce(saved, 0, 1));
        Assert.Equal(1, Item.GetAvailability(flour.Id, 1));
        Assert.Equal(3, Item.GetAvailability(bread.Id, 1));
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
        Assert.Equal(3, Assert.Single(MrpRunLine.GetForRun(run.Id)).NetRequirement);
    });
}
