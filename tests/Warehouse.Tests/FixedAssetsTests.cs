using System;
using Warehouse.Business;
using Warehouse.Business.Accounting;
using Warehouse.Business.FixedAssets;
using Warehouse.Data;
using Xunit;

/// <summary>The monthly depreciation's data on both providers.</summary>
[Collection("ModulesDatabase")]
public class FixedAssetsTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AMonthIsDepreciatedOnceAndReopenedWhole(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        BusinessDomain.AppConfiguration ??= new ConfigurationProvider();
        try {
            var expense = new Account { Code = "822", Name = "Depreciation", AccountType = AccountType.Expense }.CommitChanges();
            var accumulated = new Account { Code = "375", Name = "Accumulated", AccountType = AccountType.Asset }.CommitChanges();
            new PostingRule { OperType = PostingSourceTypes.Depreciation, Leg = PostingLeg.Debit, AccountId = expense.Id }.CommitChanges();
            new PostingRule { OperType = PostingSourceTypes.Depreciation, Leg = PostingLeg.Credit, AccountId = accumulated.Id }.CommitChanges();
            var asset = new FixedAsset { Code = "A1", Name = "Van", AcquisitionDate = new DateTime(2026, 1, 10), AcquisitionCost = 1200,
                UsefulLifeMonths = 12, InServiceDate = new DateTime(2026, 1, 10), Status = FixedAssetStatus.InService };
            provider.SaveFixedAsset(asset, 1);

            var service = new DepreciationService();
            DepreciationRunResult run = service.Run(2026, 3, 1);
            Assert.True(run.Success, run.Error);
            Assert.Equal(1, run.Depreciated);
            Assert.Equal(run.JournalEntryId, provider.GetDepreciationEntryId(2026, 3));
            Assert.Equal(1, service.Run(2026, 3, 1).Skipped);

            DepreciationRunResult reopened = service.Reopen(2026, 3);
            Assert.True(reopened.Success, reopened.Error);
            Assert.Equal(1, reopened.Depreciated);
            Assert.Equal(0, provider.GetDepreciationEntryId(2026, 3));
            Assert.Empty(provider.GetDepreciatedAssetIds(2026, 3));
            Assert.Empty(provider.GetJournalLines(run.JournalEntryId));
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
