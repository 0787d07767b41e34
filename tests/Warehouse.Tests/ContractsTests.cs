using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Contracts;
using Warehouse.Data;
using Xunit;

/// <summary>The contracts' data on both providers: the planned schedule and the instalments that come due.</summary>
[Collection("ModulesDatabase")]
public class ContractsTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnActiveContractsPlannedInstalmentsComeDueAndAreReplacedAlone(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            var service = new ContractService();
            var contract = new Contract {
                Title = "Rent", PartnerId = 1, CurrencyId = 1, LocationId = 1, StartDate = DateTime.Today.AddMonths(-2), EndDate = DateTime.Today.AddMonths(10),
                BillingMode = ContractBillingMode.Periodic, PeriodUnit = ContractPeriodUnit.Month, PeriodCount = 1, BillingDay = 1
            };
            var lines = new List<ContractLine> { new ContractLine { Description = "Rent", Quantity = 1, Price = 100, GoodId = 1, Kind = ContractLineKind.Recurring } };
            Assert.Null(service.Save(contract, lines, new List<ContractScheduleEntry>(), 1));
            Assert.Empty(DueInstalment.Through(DateTime.Today));
            Assert.Null(service.Activate(contract, 1, out bool pending));
            Assert.False(pending);

            List<ContractScheduleEntry> schedule = ContractScheduleEntry.GetForContract(contract.Id).ToList();
            List<DueInstalment> due = DueInstalment.Through(DateTime.Today);
            Assert.NotEmpty(due);
            Assert.All(due, d => Assert.True(d.DueDate < DateTime.Today.AddDays(1)));
            Assert.Equal(contract.Code, due[0].ContractCode);

            ContractScheduleEntry generated = schedule[0];
            generated.Status = ContractScheduleStatus.Generated;
            generated.CommitChanges();
            provider.ReplacePlannedContractSchedule(contract.Id, new object[0]);
            Assert.Equal(generated.Id, ContractScheduleEntry.GetForContract(contract.Id).Single().Id);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }

    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void AnAmendmentApprovedAfterItsContractWasSuspendedIsRejectedNotLeftWaiting(string kind)
    {
        DataProvider provider = ModulesDatabaseCollection.Connect(kind);
        if (provider == null) return;
        try {
            var service = new ContractService();
            var contract = new Contract { Title = "Support", PartnerId = 1, CurrencyId = 1, LocationId = 1, StartDate = DateTime.Today, PeriodCount = 1 };
            var lines = new List<ContractLine> { new ContractLine { Description = "Support", Quantity = 1, Price = 100 } };
            Assert.Null(service.Save(contract, lines, new List<ContractScheduleEntry>(), 1));
            Assert.Null(service.Activate(contract, 1, out bool pending));
            var amendment = new ContractAmendment { ContractId = contract.Id, Seq = 1, AmendedAt = DateTime.Now, Description = "More hours",
                After = ContractSnapshot.From(contract, lines).ToJson(), Status = ContractAmendmentStatus.PendingApproval, UserId = 1 }.CommitChanges();
            Assert.Null(service.Suspend(contract, 1, "Unpaid"));

            service.OnApprovalDecided(new ApprovalInstance { TargetType = "ContractAmendment", TargetId = amendment.Id, Status = ApprovalStatus.Approved }, 1);
            Assert.Equal(ContractAmendmentStatus.Rejected, ContractAmendment.GetById(amendment.Id).Status);
            Assert.Equal(ContractStatus.Suspended, Contract.GetById(contract.Id).Status);
        } finally {
            ModulesDatabaseCollection.Drop(provider);
        }
    }
}
