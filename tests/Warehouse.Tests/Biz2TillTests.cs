using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Capture;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.PriceCheck;
using Warehouse.Business.Restaurant;
using Warehouse.Business.Restaurant.Guest;
using Warehouse.Business.Restaurant.Waiter;
using Warehouse.Business.Resv;
using Warehouse.Data;
using Xunit;

public partial class Biz2Tests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void WaitersOrderIsKeptAndPrintedAsASale(string kind) => RunWithDefaults(kind, provider => {
        Item soup = new Item { Name = "Soup", RetailPrice = 5 }.CommitChanges();
        var request = new WaiterSaveRequest { TableId = 1, PartnerId = 1, Lines = { new WaiterLineInput { ItemId = soup.Id, Quantity = 2, Note = "hot" } } };

        WaiterSaveResult saved = WaiterService.Save(1, request, kitchenTicket: true);
        Assert.Equal(2, saved.Print.KitchenSale.Details.Single().Quantity);
        WaiterService.Save(1, new WaiterSaveRequest { TableId = 1, PartnerId = 1, Lines = { new WaiterLineInput { ItemId = soup.Id, Quantity = 1 } } }, false);

        WaiterOrder order = Assert.Single(WaiterService.Orders(1, mineOnly: true));
        Assert.Equal(3, order.Lines.Sum(l => l.Quantity));
        FinalizeOperationOptions receipt = WaiterService.PrintReceiptOptions(1, 1, 1);
        Assert.Equal(FinalizeAction.PrintCustomerOrder, receipt.Action);
        Assert.Equal(18, receipt.Sale.TotalPlusVAT);

        // A service charge rule adds its item at its percent of the bill; a charge of a missing item adds nothing.
        Item service = new Item { Name = "Service" }.CommitChanges();
        provider.ExecuteNonQuery("INSERT INTO pricerules (Name) VALUES ('Service')");
        provider.ExecuteNonQuery("INSERT INTO pricerule_actions (RuleID, Type, Value, ItemID) VALUES (@rule, @type, 10, @item)",
            new DbParam("rule", provider.GetLastAutoId()), new DbParam("type", (int) PriceRule.ActionType.ServiceCharge), new DbParam("item", service.Id));
        SaleDetail charge = Assert.Single(WaiterService.PrintReceiptOptions(1, 1, 1).Sale.Details, d => d.ItemId == service.Id);
        Assert.Equal(1.5, charge.PriceOut, 6);
        provider.ExecuteNonQuery("UPDATE pricerule_actions SET ItemID = 0");
        Assert.False(PriceRule.TryAddServiceCharge(receipt.Sale));

        SoldOutList.Set(soup.Id, true);
        Assert.Throws<WaiterException>(() => WaiterService.Save(1, request, false));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void CapturedSaleIsSavedWithinTheStock(string kind) => RunWithDefaults(kind, provider => {
        Item soap = new Item { Name = "Soap", BarCode = "4800001", RetailPrice = 2 }.CommitChanges();
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, ObjectID, Qtty, Sign, Date) VALUES (1, 1, @item, 1, 5, 1, @date)",
            new DbParam("item", soap.Id), new DbParam("date", DateTime.Today));
        Assert.Equal(soap.Id, CaptureService.Scan("4800001", 1, 1).Id);

        var request = new CaptureSaveRequest { Kind = "Sale", LocationId = 1, PartnerId = 1, Lines = { new CaptureLineInput { ItemId = soap.Id, Quantity = 3, Price = 2.5 } } };
        CaptureSaveResult result = CaptureService.Save(1, request);
        Sale sale = Sale.GetById(result.Id);
        Assert.Equal(2.5, sale.Details.Single().PriceOut);
        Assert.Equal(2, Item.GetAvailability(soap.Id, 1));
        Assert.Throws<CaptureException>(() => CaptureService.Save(1, request));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void PriceCheckFindsTheItemAndItsPackageByBarcode(string kind) => RunWithDefaults(kind, provider => {
        long vat = VATGroup.GetAll().Single().Id;
        Item water = new Item { Name = "Water", BarCode = "111", MUnit = "btl", RetailPrice = 1, VatGroupId = vat }.CommitChanges();
        new Item { Name = "Water 6-pack", BarCode = "666", MUnit = "pack", ParentId = water.Id, PresentationRatio = 6, RetailPrice = 5 }.CommitChanges();

        PriceCheckResult single = PriceCheckService.Lookup("111", secondUnit: true);
        Assert.True(single.Found);
        Assert.Equal(1.2, single.Price);
        Assert.Equal("Water 6-pack", Assert.Single(single.Presentations).Name);
        PriceCheckResult pack = PriceCheckService.Lookup("666", secondUnit: false);
        Assert.Equal(water.Id, pack.Id);
        Assert.Equal(6, pack.Quantity);
        Assert.False(PriceCheckService.Lookup("999", false).Found);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void GuestMenuListsTheMarkedItemsWithTheirGrossPrice(string kind) => RunWithDefaults(kind, provider => {
        long vat = VATGroup.GetAll().Single().Id;
        Item tea = new Item { Name = "Tea", RetailPrice = 2, VatGroupId = vat }.CommitChanges();
        Item cake = new Item { Name = "Cake", RetailPrice = 3, VatGroupId = vat }.CommitChanges();
        new Item { Name = "Flour", RetailPrice = 1 }.CommitChanges();
        provider.ExecuteNonQuery("UPDATE goods SET IsVeryUsed = -1 WHERE Name <> 'Flour'");
        SoldOutList.Set(cake.Id, true);

        GuestMenu menu = GuestCatalog.Load(new GuestSettings(), false);
        Assert.Equal(new[] { "Cake", "Tea" }, menu.Items.Select(i => i.Name));
        Assert.Equal(2.4, menu.Find(tea.Id).Price);
        Assert.True(menu.Find(cake.Id).SoldOut);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void GuestOrdersFromTheTablesCodeWhatTheMenuOffers(string kind) => RunWithDefaults(kind, provider => {
        Item tea = new Item { Name = "Tea", RetailPrice = 2 }.CommitChanges();
        Item flour = new Item { Name = "Flour", RetailPrice = 3 }.CommitChanges();
        provider.ExecuteNonQuery("UPDATE goods SET IsVeryUsed = -1 WHERE Name = 'Tea'");
        string token = GuestTables.Generate(1, 1, DateTime.Now);
        Assert.Equal("Table 1", GuestTables.Resolve(token).Name);

        GuestMenu menu = GuestCatalog.Load(new GuestSettings(), true);
        GuestOrderPayload order = GuestOrderPayload.Validate(new[] { new GuestOrderLineInput { ItemId = tea.Id, Quantity = 2 } }, menu, out string error);
        Assert.Equal(2, order.Lines.Single().Price);
        Assert.Null(GuestOrderPayload.Validate(new[] { new GuestOrderLineInput { ItemId = flour.Id, Quantity = 1 } }, menu, out error));
        Assert.NotEmpty(error);

        GuestTables.Revoke(1, DateTime.Now);
        Assert.Null(GuestTables.Resolve(token));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ItemIsSavedFromTheWebWithItsCardAndPrices(string kind) => RunWithDefaults(kind, provider => {
        var request = new ItemSaveRequest { Name = "Rice", Barcode1 = "777", Description = "Long grain", Catalog1 = "C-1", MUnit = "kg", MUnit2 = "bag",
            Ratio = 25, MinQuantity = -3, Prices = { ["Retail"] = 2.4 } };
        ItemDetail saved = ItemsService.Save(1, request);

        Item rice = Item.GetById(saved.Id);
        Assert.Equal(new[] { "Long grain", "C-1", "bag" }, new[] { rice.Description, rice.Catalog, rice.MUnit2 });
        Assert.Equal(25, rice.MUnitRatio);
        Assert.Equal(0, rice.MinimalQuantity);
        Assert.Equal(2, rice.RetailPrice);
        Assert.Throws<CaptureException>(() => ItemsService.Save(1, new ItemSaveRequest { Name = "Other", Barcode1 = "777" }));
    });
}
