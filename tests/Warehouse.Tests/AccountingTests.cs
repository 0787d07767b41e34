using System;
using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Accounting;
using Warehouse.Data;
using Xunit;

/// <summary>The general ledger's data on both providers: numbering, periods, posting once, and what stays open.</summary>
[Collection("ModulesDatabase")]
public class AccountingTests
{
    private static Account NewAccount(string code, AccountType type) => new Account { Code = code, Name = code, AccountType = type }.CommitChanges();

    private static void Rule(int operType, PostingLeg leg, Account account) =>
        new PostingRule { OperType = operType, Leg = leg, AccountId = account.Id, AmountKind = AmountKind.Gross }.CommitChanges();

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void EntriesAreNumberedByYearAndAManualOneIsReversedOnce(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            Account cash = NewAccount("101", AccountType.Asset), income = NewAccount("900", AccountType.Income);
            var period = new AccountingPeriod { Code = "2026-03", DateFrom = new DateTime(2026, 3, 1), DateTo = new DateTime(2026, 3, 31) }.CommitChanges();
            Assert.Equal(period.Id, provider.GetPeriodForDate(new DateTime(2026, 3, 31, 18, 0, 0)).Value1);
            Assert.Null(provider.GetPeriodForDate(new DateTime(2026, 4, 1)));

            var draft = new ManualJournalDraft { Date = new DateTime(2026, 3, 10), Description = "Sale" };
            draft.Lines.Add(new ManualJournalLine { AccountId = cash.Id, Debit = 100 });
            draft.Lines.Add(new ManualJournalLine { AccountId = income.Id, Credit = 100 });
            Assert.Equal(1, ManualJournalService.Save(draft, 1));
            long entry = provider.GetPostedDocumentEntries(PostingSourceTypes.Manual, period.DateFrom, period.DateTo).Single().Value2;
            Assert.Equal(1, provider.GetNextJournalEntryNumber(new DateTime(2027, 1, 1)));

            Assert.Equal(2, ManualJournalService.Reverse(entry, 1));
            Assert.Equal(2, provider.GetManualReversalNumber(entry));
            Assert.Throws<InvalidOperationException>(() => ManualJournalService.Reverse(entry, 1));
            TrialBalance month = TrialBalance.ForMonth(2026, 3);
            Assert.True(month.IsBalanced);
            Assert.Equal(2, month.Rows.Count);
            Assert.Equal(0, provider.GetAccountBalanceBefore(cash.Id, new DateTime(2026, 4, 1), 0));

            // A foreign-currency line is written as the posting engine writes it: currency, rate, amount in it.
            long foreign = provider.InsertJournalEntry(3, new DateTime(2026, 3, 20), period.Id, "Dollars", PostingSourceTypes.Manual, 0, string.Empty, null, 1);
            provider.InsertJournalLine(foreign, 1, cash.Id, 60, 0, 0, 0, 0, 0, string.Empty, 2, 1.5, 40);
            var holding = provider.GetCurrencyHoldings(new DateTime(2026, 3, 31)).Single();
            Assert.Equal(40, holding.Value3);
            Assert.Equal(60, holding.Value4);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AManualEntryIsReversedOnItsElementAndCostCenter(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            Account rent = NewAccount("602", AccountType.Expense), cash = NewAccount("501", AccountType.Asset);
            var draft = new ManualJournalDraft { Date = new DateTime(2026, 3, 10), Description = "Rent" };
            draft.Lines.Add(new ManualJournalLine { AccountId = rent.Id, Debit = 100, ElementCode = "E1", CostCenterId = 4 });
            draft.Lines.Add(new ManualJournalLine { AccountId = cash.Id, Credit = 100 });
            ManualJournalService.Save(draft, 1);
            ManualJournalService.Reverse(provider.GetPostedDocumentEntries(PostingSourceTypes.Manual, draft.Date, draft.Date).Single().Value2, 1);

            ExpenseLineSum cost = Assert.Single(provider.GetExpenseLineSums(draft.Date, draft.Date, new[] { (600, 699) }));
            Assert.Equal("E1", cost.ElementCode);
            Assert.Equal(100, cost.Credit);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void ARevaluationRunAgainAfterTheRateChangedBooksTheWholeDifference(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            Account cash = NewAccount("102", AccountType.Asset);
            NewAccount("839", AccountType.Expense);
            NewAccount("924", AccountType.Income);
            var dollar = new Warehouse.Business.Entities.Currency { Code = "USD", Name = "Dollar", ExchangeRate = 2 }.CommitChanges();
            DateTime day = new DateTime(2026, 3, 31);
            long bought = provider.InsertJournalEntry(1, day, null, "Dollars", PostingSourceTypes.Manual, 0, string.Empty, null, 1);
            provider.InsertJournalLine(bought, 1, cash.Id, 60, 0, 0, 0, 0, 0, string.Empty, dollar.Id, 1.5, 40);
            Assert.Equal(20, CurrencyRevaluationService.Post(day, 1).Net);

            dollar.ExchangeRate = 2.5;
            dollar.CommitChanges();
            CurrencyRevaluationService.Post(day, 1);
            Assert.Equal(100, provider.GetCurrencyHoldings(day).Single().Value4);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void SalesArePostedOnceAndTheUnpaidOneStaysOpen(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        try {
            Account receivable = NewAccount("135", AccountType.Asset), cash = NewAccount("101", AccountType.Asset), sales = NewAccount("900", AccountType.Income);
            Rule(2, PostingLeg.Debit, receivable);
            Rule(2, PostingLeg.Credit, sales);
            Rule(PostingSourceTypes.SaleSettlement, PostingLeg.Debit, cash);
            Rule(PostingSourceTypes.SaleSettlement, PostingLeg.Credit, receivable);
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('Acme')");
            long partner = provider.GetLastAutoId();
            DateTime day = DateTime.Today.AddDays(-40);
            foreach (int acct in new[] { 7, 8 })
                provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, PartnerID, Qtty, PriceOut, Date) VALUES (2, @acct, 1, @partner, 1, 100, @day)",
                    new DbParam("acct", acct), new DbParam("partner", partner), new DbParam("day", day));
            provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, PartnerID, Qtty, Type, Date) VALUES (2, 7, @partner, 100, 1, @day)",
                new DbParam("partner", partner), new DbParam("day", day.AddDays(1)));

            var engine = new PostingEngine();
            var first = engine.Post(day, DateTime.Today, 1);
            Assert.True(first.Success, first.Error);
            Assert.Equal(3, first.Created);
            Assert.Equal(3, engine.Post(day, DateTime.Today, 1).Skipped);

            var valuation = ReceivablesValuation.For(ReceivablesValuation.Side.Receivable, DateTime.Today);
            Assert.Equal(8, valuation.Items.Single().Document);
            Assert.Equal("Acme", valuation.Items.Single().PartnerName);
            Assert.Equal(100, valuation.Total);
            Assert.Equal(100, valuation.Overdue);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AReceiptPaidByCardInsteadOfCashIsPostedAgain(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        try {
            Account cash = NewAccount("101", AccountType.Asset), card = NewAccount("102", AccountType.Asset), receivable = NewAccount("135", AccountType.Asset);
            Rule(PostingSourceTypes.SaleSettlement, PostingLeg.Debit, cash);
            Rule(PostingSourceTypes.SaleSettlement, PostingLeg.Credit, receivable);
            provider.ExecuteNonQuery("INSERT INTO paymenttypes (ID, Name, PaymentMethod) VALUES (11, 'Cash', 1), (12, 'Card', 3)");
            provider.ExecuteNonQuery("INSERT INTO acc_payment_type_accounts (PaymentTypeID, AccountID) VALUES (12, @card)", new DbParam("card", card.Id));
            DateTime day = DateTime.Today.AddDays(-1);
            provider.ExecuteNonQuery("INSERT INTO payments (OperType, Acct, Qtty, Type, Date) VALUES (2, 7, 100, 11, @day)", new DbParam("day", day));

            var engine = new PostingEngine();
            Assert.Equal(1, engine.Post(day, DateTime.Today, 1).Created);
            provider.ExecuteNonQuery("UPDATE payments SET Type = 12");
            Assert.Equal(1, engine.Post(day, DateTime.Today, 1).Updated);
            Assert.Equal(0, provider.GetAccountBalanceBefore(cash.Id, DateTime.Today.AddDays(1), 0));
            Assert.Equal(100, provider.GetAccountBalanceBefore(card.Id, DateTime.Today.AddDays(1), 0));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
