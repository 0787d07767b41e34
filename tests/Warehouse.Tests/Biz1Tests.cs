using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Labels;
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
}
