using System.Linq;
using Warehouse.Business.Journal;
using Warehouse.Data;
using Xunit;

/// <summary>The Journal's data on both providers: a finished task's account, what is paid on it, and the wallets.</summary>
[Collection("ModulesDatabase")]
public class JournalTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AFinishedTaskIsChargedAndStaysPendingUntilPaid(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            var task = new JournalTask { Name = "Pump", PartnerId = 5, Comments = "Replaced the broken pump and tested it for an hour", ExecutionDate = System.DateTime.Today };
            task.CommitChanges();
            new JournalTaskPart { TaskId = task.Id, GoodId = 1, Quantity = 2, ItemBasePrice = 10, TotalCostBase = 20 }.CommitChanges();
            new JournalTaskPart { TaskId = task.Id, GoodId = 2, Quantity = 1, TotalCostBase = 7, IsActive = false }.CommitChanges();
            JournalAccount account = JournalTaskService.Finalize(task.Id, 1, false);
            Assert.Equal(20m, account.Total);

            JournalSettlementService.CollectAccount(account.Id, new[] { new JournalSettlementLine { AmountReal = 15, CurrencyId = 1, PaymentTypeId = 1 } }, 3);
            provider.GetJournalAccountPaid(account.Id, out decimal paid, out decimal approved, out int approvedCount);
            Assert.Equal(15m, paid);
            Assert.Equal(account.Id, JournalAccount.GetPendingByPartner(5).Single().Id);
            Assert.Equal(DeletePermission.Restricted, provider.CanDeleteJournalAccount(account.Id));
            Assert.Equal(JournalWallet.EnsureForBusiness().Id, JournalWallet.EnsureForBusiness().Id);
            Assert.NotEqual(JournalWallet.EnsureForUser(3).Id, JournalWallet.EnsureForPartner(3).Id);

            // a part added to the finished task is charged to the client too
            decimal owed = JournalWallet.GetBalance(JournalWallet.EnsureForPartner(5).Id);
            new JournalTaskPart { TaskId = task.Id, GoodId = 3, Quantity = 1, ItemBasePrice = 7, TotalCostBase = 7 }.CommitChanges();
            JournalTaskService.RefreshAccountTotal(account.Id);
            Assert.Equal(27m, JournalAccount.GetById(account.Id).Total);
            Assert.Equal(owed + 7m, JournalWallet.GetBalance(JournalWallet.EnsureForPartner(5).Id));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void APartnerPayingInCashAndByCardKeepsEachLinesMethodAndCurrency(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            new JournalAccount { Name = "Repair", PartnerId = 5, Total = 100 }.CommitChanges();
            JournalSettlementService.SettlePartner(5, new[] {
                new JournalSettlementLine { AmountReal = 60, CurrencyId = 1, PaymentTypeId = 1 },
                new JournalSettlementLine { AmountReal = 40, CurrencyId = 2, PaymentTypeId = 3 } }, 3);

            Assert.Equal(new[] { 1L, 3 }, provider.ExecuteList<long>("SELECT PaymentTypeID FROM jr_payments ORDER BY ID"));
            Assert.Equal(new[] { 1L, 2 }, provider.ExecuteList<long>("SELECT CurrencyID FROM jr_payments ORDER BY ID"));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
