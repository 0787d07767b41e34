using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;
using Xunit;

/// <summary>Combo menus kept in the database, on each provider.</summary>
[Collection("ModulesDatabase")]
public class RestaurantTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ComboDefinitionIsSavedWholeAndReplacedOnTheNextSave(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            var combo = new ComboDefinition { ItemId = 9 };
            var drinks = new ComboGroup { Name = "Drink", MinSelect = 1 };
            drinks.Options.Add(new ComboOption { ItemId = 3, IsDefault = true });
            drinks.Options.Add(new ComboOption { ItemId = 4, PriceMode = ComboPriceMode.Surcharge, Surcharge = 0.5 });
            combo.Groups.Add(drinks);
            combo.Groups.Add(new ComboGroup { Name = "Side", Hidden = true });
            combo.Save();

            ComboDefinition loaded = ComboDefinition.Load(9);
            Assert.Equal(new[] { "Drink", "Side" }, loaded.Groups.Select(g => g.Name));
            Assert.Equal(new long[] { 3, 4 }, loaded.Groups[0].Options.Select(o => o.ItemId));
            Assert.Equal(3, loaded.Groups[0].DefaultOption.ItemId);
            Assert.Equal(0.5, loaded.Groups[0].Options[1].PriceFor(PriceGroup.RetailPrice));
            Assert.True(loaded.Groups[1].Hidden);
            Assert.True(ComboDefinition.Cache.IsCombo(9));

            // A copy for editing keeps the options, and so does the definition it was made from.
            ComboDefinition copy = loaded.Clone();
            Assert.Equal(new long[] { 3, 4 }, copy.Groups[0].Options.Select(o => o.ItemId));
            Assert.Equal(new long[] { 3, 4 }, loaded.Groups[0].Options.Select(o => o.ItemId));

            // Saving again replaces the groups and options instead of adding to them.
            loaded.Groups.RemoveAt(1);
            loaded.Save();
            Assert.Single(ComboDefinition.Load(9).Groups);
            Assert.Null(ComboDefinition.Load(10));

            ComboDefinition.Delete(9);
            Assert.Null(ComboDefinition.Load(9));
            Assert.False(ComboDefinition.Cache.IsCombo(9));
        } finally {
            ComboDefinition.Cache.Clear();
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
