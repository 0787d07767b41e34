using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Biometrics;
using Warehouse.Business.Checkpoint;
using Warehouse.Business.Display;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Business.Restaurant;
using Warehouse.Business.Restaurant.Combo;
using Warehouse.Business.Restaurant.Guest;
using Warehouse.Business.Resv;
using BookingStatus = Warehouse.Business.Resv.BookingStatus;
using Warehouse.Business.RsGe;
using Warehouse.Data;
using Xunit;
using Warehouse.Business.Capture;
using Warehouse.Business.PriceCheck;
using Warehouse.Business.Restaurant.Waiter;

/// <summary>The device, guest and reservation services on each provider.</summary>
[Collection("ModulesDatabase")]
public class GuestServicesTests
{
    private static void Run(string kind, Action<DataProvider> test)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        Item.Cache.Clear();
        Partner.Cache.Clear();
        User.Cache.Clear();
        Location.Cache.Clear();
        VATGroup.Cache.Clear();
        try {
            test(provider);
        } finally {
            ComboDefinition.Cache.Clear();
            SoldOutList.Invalidate();
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    /// <summary>With the first partner, location, user and VAT group (20%) that the operations default to.</summary>
    private static void RunWithDefaults(string kind, Action<DataProvider> test) => Run(kind, provider => {
        new Partner { Name = "Customer" }.CommitChanges();
        new Location { Name = "Table 1" }.CommitChanges();
        new User { Name = "Waiter" }.CommitChanges();
        new VATGroup { Name = "VAT", VatValue = 20 }.CommitChanges();
        test(provider);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ComboLineCarriesItsChoicesAndFollowsItsQuantity(string kind) => Run(kind, provider => {
        Item menu = new Item { Name = "Menu", RetailPrice = 10 }.CommitChanges();
        Item cola = new Item { Name = "Cola", RetailPrice = 3 }.CommitChanges();
        var combo = new ComboDefinition { ItemId = menu.Id };
        var drinks = new ComboGroup { Name = "Drink", MinSelect = 1, MaxSelect = 1 };
        drinks.Options.Add(new ComboOption { ItemId = cola.Id, IsDefault = true, Quantity = 1, PriceMode = ComboPriceMode.Surcharge, Surcharge = 0.5 });
        combo.Groups.Add(drinks);
        combo.Save();
        combo = ComboDefinition.Load(menu.Id);

        var sale = new Sale();
        SaleDetail parent = ComboService.Build(sale, menu, combo, ComboSelection.FromOptionIds(menu.Id, new[] { combo.Groups[0].Options[0].Id }),
            PriceGroup.RetailPrice, 1, -2, "no ice");
        SaleDetail child = Assert.Single(ComboService.Children(sale.Details, parent));
        Assert.Equal(2, parent.Quantity);
        Assert.Equal(10, parent.PriceOut);
        Assert.Equal("Cola", child.ItemName);
        Assert.Equal(0.5, child.PriceOut);
        Assert.Same(parent, ComboService.ParentOf(sale.Details, child));

        ComboService.SetParentQuantity(sale, parent, 3);
        Assert.Equal(3, child.Quantity);

        // Saved twice, the choice still points at its combo line when the sale is read again.
        sale.Commit();
        sale.Commit();
        Sale loaded = Sale.GetById(sale.Id);
        SaleDetail loadedChild = loaded.Details.Single(d => d.IsComboChild);
        Assert.Equal("Menu", ComboService.ParentOf(loaded.Details, loadedChild).ItemName);
        Assert.Equal(combo.Groups[0].Options[0].Id, loadedChild.ComboOptionId);

        ComboService.Remove(loaded, ComboService.ParentOf(loaded.Details, loadedChild));
        Assert.All(loaded.Details, d => Assert.Equal(0, d.Quantity));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void OnlineCustomerIsMadeOnceAndFoundAgainByPhone(string kind) => Run(kind, provider => {
        new Partner { Name = "Default", Telephone = "5351234567" }.CommitChanges();
        var customer = new OnlineOrderCustomer { Name = "Ana", Phone = "+53 5 123-4567", Address = "Calle 5" };
        Partner made = OnlineCustomers.FindOrCreate(customer, false);
        Partner stored = Partner.GetById(made.Id);
        Assert.Equal("Ana", stored.Name2);
        Assert.Equal(stored.Address, stored.Address2);
        Assert.Equal("SelveTor", stored.Note);

        Partner again = OnlineCustomers.FindOrCreate(new OnlineOrderCustomer { Name = "Ana M.", Phone = "5351234567", Email = "ana@example.com" }, false);
        Assert.Equal(made.Id, again.Id);
        Assert.Equal("ana@example.com", Partner.GetById(made.Id).Email);
        Assert.Equal(ItemType.Service, OnlineCustomers.DeliveryItem().Type);
        Assert.Equal(OnlineCustomers.DeliveryItem().Id, Item.GetByCode(OnlineCustomers.DeliveryItemCode, false).Id);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void MemberCardTakesTheNextNumberNoCardHolds(string kind) => Run(kind, provider => {
        new Partner { Name = "Old", CardNumber = "gym0007" }.CommitChanges();
        Partner member = new Partner { Name = "New" }.CommitChanges();

        string number = GymMemberCards.EnsureCardNumber(member.Id, "GYM");
        Assert.Equal("GYM", number.Substring(0, 3));
        Assert.NotEqual("GYM0007", number.ToUpperInvariant());
        Assert.Equal(member.Id, Partner.GetByCard(number.ToLowerInvariant()).Id);
        Assert.Equal(number, GymMemberCards.EnsureCardNumber(member.Id, "OTHER"));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void RetriedGymReadingsOfAnEarlierDayAreJudgedByThatDay(string kind) => Run(kind, provider => {
        Partner member = new Partner { Name = "Member" }.CommitChanges();
        BiometricDevice door = BiometricDevice.Touch("GYM-1", "127.0.0.1", BiometricDeviceKind.ZkAdms);
        door.Purpose = BiometricPurpose.Gym;
        door.Enabled = true;
        door.Save();
        BiometricIdentity.Assign("7", BiometricPersonKind.Partner, member.Id);
        DateTime morning = DateTime.Today.AddDays(-1).AddHours(10);
        foreach (int seconds in new[] { 0, 20, 3600 })
            new BiometricEvent { DeviceId = door.Id, DeviceUserId = "7", At = morning.AddSeconds(seconds) }.Insert();

        Assert.Equal(2, BiometricRouter.Retry(1));
        Assert.Equal(new[] { false, true }, CheckIn.GetInRange(morning.Date, DateTime.Today).Select(GymService.IsCheckOut));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void SaleLeavesThroughTheCheckpointOnce(string kind) => Run(kind, provider => {
        User guard = new User { Name = "Guard" }.CommitChanges();
        Item soap = new Item { Name = "Soap", RetailPrice = 4 }.CommitChanges();
        var sale = new Sale { LocationId = 1, PartnerId = 1, UserId = guard.Id };
        SaleDetail line = sale.AddNewDetail();
        line.ItemEvaluate(soap, PriceGroup.RetailPrice);
        line.Quantity = 2;
        sale.Commit();

        CheckpointDocument marked = CheckpointService.Mark(guard.Id, new CheckpointMarkRequest { Acct = sale.Id, Status = "exited", Note = "ok" });
        Assert.Equal("exited", marked.Status);
        Assert.Equal("Guard", marked.MarkedBy);
        Assert.Equal(8, CheckpointService.Detail(guard.Id, 0, sale.Id).Document.Total);
        Assert.Throws<CheckpointException>(() => CheckpointService.Mark(guard.Id, new CheckpointMarkRequest { Acct = sale.Id, Status = "exited" }));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void CustomerScreenShowsTheLinesAndTheirDiscount(string kind) => Run(kind, provider => {
        Item pack = new Item { Name = "Water", Name2 = "Agua", RetailPrice = 10 }.CommitChanges();
        var sale = new Sale();
        SaleDetail line = sale.AddNewDetail();
        line.ItemEvaluate(pack, PriceGroup.RetailPrice);
        line.Quantity = 3;
        line.Discount = 20;
        line.PriceOutEvaluate();
        line.TotalEvaluate();

        CustomerScreen.Activate();
        CustomerScreen.ShowOperation(sale);
        CustomerScreenState state = CustomerScreen.Current;
        CustomerScreen.Deactivate();
        Assert.Equal("Agua", Assert.Single(state.Lines).Name);
        Assert.Equal(30, state.Subtotal);
        Assert.Equal(6, state.Discount);
        Assert.Equal(24, state.Total);
    });

    private static void RunWithWaybillService(string kind, Action<DataProvider, RsGeStub> test) => Run(kind, provider => {
        using (var stub = new RsGeStub("seller", "secret", 777)) {
            BusinessDomain.AppConfiguration.RsGeServiceUrl = stub.Url;
            RsGeConfig.Reset();
            try {
                test(provider, stub);
            } finally {
                RsGeConfig.Reset();
            }
        }
    });

    private static void PackingSlip(DataProvider provider, string password)
    {
        var config = new RsGeConfig { ServiceUser = "seller" };
        config.SetPassword(password);
        config.CommitChanges();
        RsGeConfig.Reset();
        Partner buyer = new Partner { Name = "Buyer", Bulstat = "123456789", Address = "Tbilisi" }.CommitChanges();
        Item soap = new Item { Name = "Soap", MUnit = "pcs", RetailPrice = 5 }.CommitChanges();
        provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, PartnerID, ObjectID, Qtty, Sign, PriceOut, Date) VALUES (@type, 12, @item, @partner, 1, 3, -1, 5, @date)",
            new DbParam("type", OperationType.PackingSlip), new DbParam("item", soap.Id), new DbParam("partner", buyer.Id), new DbParam("date", DateTime.Today));
        RsGeWaybill.Request(OperationType.PackingSlip, 12, 1, RsGeAction.Send);
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void PackingSlipGetsItsWaybillAndCancelsIt(string kind) => RunWithWaybillService(kind, (provider, stub) => {
        PackingSlip(provider, "secret");
        Assert.Equal("secret", RsGeConfig.Current.GetPassword());

        Assert.Equal(1, RsGeService.ProcessDueAsync().Result.Sent);
        RsGeWaybill row = RsGeWaybill.Get(OperationType.PackingSlip, 12);
        Assert.Equal(RsGeState.Closed, row.State);
        Assert.Equal(777, RsGeConfig.Current.SellerUnId);
        RsGeStub.Waybill sent = stub.Waybills[row.WaybillId];
        Assert.Equal(new[] { "closed", row.WaybillNumber }, new[] { sent.State, sent.Number });
        Assert.Equal("123456789", (string) sent.Data.Element("BUYER_TIN"));
        Assert.Equal(15, (double) sent.Data.Element("GOODS_LIST").Element("GOODS").Element("AMOUNT"));

        RsGeWaybill.Request(OperationType.PackingSlip, 12, 1, RsGeAction.Cancel);
        Assert.Equal(1, RsGeService.ProcessDueAsync().Result.Cancelled);
        Assert.Equal(RsGeState.Cancelled, RsGeWaybill.Get(OperationType.PackingSlip, 12).State);
        Assert.Equal("cancelled", sent.State);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void RefusedWaybillWaitsForItsNextAttempt(string kind) => RunWithWaybillService(kind, (provider, stub) => {
        PackingSlip(provider, "wrong");

        Assert.Empty(RsGeService.ProcessDueAsync().Result.Errors);
        RsGeWaybill row = RsGeWaybill.Get(OperationType.PackingSlip, 12);
        Assert.Equal(1, row.Attempts);
        Assert.NotEmpty(row.LastError);
        Assert.True(row.NextAttempt > DateTime.Now);
        Assert.Empty(stub.Waybills);
        Assert.Equal(0, RsGeService.ProcessDueAsync().Result.Sent);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AppointmentReminderGoesToMembersWithAnAddress(string kind) => Run(kind, provider => {
        Item massage = new Item { Name = "Massage" }.CommitChanges();
        DateTime day = new DateTime(2026, 12, 14);
        foreach (string email in new[] { "ana@example.com", "not an address" }) {
            Partner member = new Partner { Name = email.Substring(0, 3), Email = email }.CommitChanges();
            Booking booking = new Booking { PartnerId = member.Id, Status = BookingStatus.Confirmed, StartDate = day.AddHours(9), EndDate = day.AddHours(10) }.CommitChanges();
            new BookingLine { BookingId = booking.Id, ItemId = massage.Id, StartDate = day.AddHours(9), EndDate = day.AddHours(10) }.CommitChanges();
        }

        GymReminderMail mail = Assert.Single(GymReminders.ComposeAppointments(day, "{Name}: {Service}", "{When}"));
        Assert.Equal("ana@example.com", mail.To);
        Assert.Equal("ana: Massage", mail.Subject);
        Assert.StartsWith("Monday ", mail.Body);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void MemberPhotoTravelsWithTheSyncPackage(string kind) => Run(kind, provider => {
        Partner member = new Partner { Code = "M1", Name = "Member" }.CommitChanges();
        new Item { Code = "GYM", Name = "Monthly" }.CommitChanges();
        new Membership { PartnerId = member.Id, ItemId = Item.GetByCode("GYM").Id, StartDate = DateTime.Today, PaidThrough = DateTime.Today.AddDays(30) }.CommitChanges();
        new PartnerImage { ItemId = member.Id, IsThumbnail = false, Format = "image/png", Data = new byte[] { 1, 2, 3 } }.CommitChanges();

        ResvSyncPackage package = ResvSync.Export(DateTime.Now);
        ResvMemberPhotoSync photo = Assert.Single(package.MemberPhotos);
        Assert.Equal("M1", photo.PartnerCode);
        Assert.NotEmpty(photo.PhotoHash);

        photo.Photo = new byte[] { 4, 5 };
        photo.PhotoType = "image/jpeg";
        ResvSync.Import(package);
        Assert.Null(PartnerImage.Get(member.Id, 0, true));
        PartnerImage stored = PartnerImage.Get(member.Id, 0, false);
        Assert.Equal(new byte[] { 4, 5 }, stored.Data);
        Assert.Equal("image/jpeg", stored.Format);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void BookingTakesAnAdvanceAndATip(string kind) => RunWithDefaults(kind, provider => {
        Booking booking = new Booking { PartnerId = 1, Code = "B1", Status = BookingStatus.Confirmed, StartDate = DateTime.Today, EndDate = DateTime.Today.AddDays(1) }.CommitChanges();

        Payment advance = ResvBookingService.RegisterAdvance(booking, 40, 1, 1, 1);
        Assert.Equal(40, Booking.GetById(booking.Id).AdvanceAmount);
        ResvBookingService.RegisterTip(booking, 5, 1, 1);

        Assert.Equal(new[] { 40.0, 5, 5 }, provider.ExecuteList<double>("SELECT Qtty FROM payments ORDER BY ID"));
        Assert.Equal(new[] { 40.0, 5 }, provider.ExecuteList<double>("SELECT Amount FROM cashbook ORDER BY ID"));
        Assert.Equal(new[] { advance.OperationId.ToString() }, provider.ExecuteList<string>("SELECT SrcDoc FROM cashbook WHERE Amount = 40"));
        Assert.Single(provider.ExecuteList<long>("SELECT DISTINCT Acct FROM payments WHERE OperType = @tip", new DbParam("tip", OperationType.SaleTip)));
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void HotelStayIsCheckedInAndCharged(string kind) => RunWithDefaults(kind, provider => {
        Item night = new Item { Name = "Night", RetailPrice = 50 }.CommitChanges();
        Item breakfast = new Item { Name = "Breakfast", RetailPrice = 8 }.CommitChanges();
        Resource room = new Resource { Code = "H1", Name = "Room 1", Kind = ResourceKind.HotelRoom, IsActive = true }.CommitChanges();
        Booking stay = ResvBookingService.CreateStay(1, DateTime.Today, 2, new[] { (room, night.Id, 50.0) }, 2, null, true, 1);

        StayInfo info = HotelService.Load(stay.Id);
        HotelService.CheckIn(info);
        Assert.Equal(BookingStatus.CheckedIn, Booking.GetById(stay.Id).Status);
        Assert.Equal(stay.Id, HotelService.InHouseAt(room.Id).Id);

        HotelService.AddCharge(Booking.GetById(stay.Id), breakfast.Id, 2, 0, 1);
        FolioCharge charge = HotelService.LoadFolio(HotelService.Load(stay.Id)).Charges.Single(c => c.ItemId == breakfast.Id);
        Assert.Equal(8, charge.Price);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AppointmentIsBookedOnceAndInvoiced(string kind) => RunWithDefaults(kind, provider => {
        Item haircut = new Item { Name = "Haircut", RetailPrice = 15 }.CommitChanges();
        BookableService service = new BookableService { ItemId = haircut.Id, DurationMinutes = 30 }.CommitChanges();
        Resource chair = new Resource { Code = "C1", Name = "Chair", Kind = ResourceKind.Staff }.CommitChanges();
        DateTime start = DateTime.Today.AddHours(10);

        Booking booking = ResvBookingService.SaveAppointment(null, 1, service, chair, start, "short", 1);
        Assert.Equal(start.AddMinutes(30), Booking.GetById(booking.Id).EndDate);
        Assert.Throws<InvalidOperationException>(() => ResvBookingService.SaveAppointment(null, 1, service, chair, start.AddMinutes(15), null, 1));

        long saleId = ResvBookingService.Checkout(booking, BookingLine.GetForBooking(booking.Id).ToList(), 1, 1);
        Assert.Equal(15, Sale.GetById(saleId).Details.Single().PriceOut);
        Assert.Equal(BookingStatus.Completed, Booking.GetById(booking.Id).Status);
    });

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnAppointmentDoesNotStartInTheBufferThePreviousOneLeaves(string kind) => RunWithDefaults(kind, provider => {
        Item haircut = new Item { Name = "Haircut", RetailPrice = 15 }.CommitChanges();
        BookableService service = new BookableService { ItemId = haircut.Id, DurationMinutes = 30, BufferMinutes = 15 }.CommitChanges();
        Resource chair = new Resource { Code = "C1", Name = "Chair", Kind = ResourceKind.Staff }.CommitChanges();
        DateTime start = DateTime.Today.AddHours(10);

        ResvBookingService.SaveAppointment(null, 1, service, chair, start, null, 1);
        Assert.Throws<InvalidOperationException>(() => ResvBookingService.SaveAppointment(null, 1, service, chair, start.AddMinutes(30), null, 1));
    });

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
