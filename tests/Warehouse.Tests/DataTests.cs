using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Warehouse.Data;
using Xunit;

/// <summary>
/// The rules the data layer rests on, for each provider: a new database gets the schema, values
/// go in and come back as parameters, and a transaction either stands whole or leaves nothing.
/// The MariaDB cases run when WAREHOUSE_TEST_MYSQL ("server;port;user;password", set by .ci/run) is set.
/// </summary>
public class DataTests
{
    public static IEnumerable<object[]> Providers => new[] { new object[] { "SQLite" }, new object[] { "MySQL" } };

    private class PartnerRow
    {
        [DbColumn("Company")]
        public string Name { get; set; }
        public long ID { get; set; }
        public int PriceGroup { get; set; }
    }

    private static string NewName(string kind)
    {
        string name = "warehouse_test_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        return kind == "SQLite" ? Path.Combine(Path.GetTempPath(), name + ".db3") : name;
    }

    private static DataProvider NewDatabase(string kind)
    {
        string name = NewName(kind);
        DataProvider provider;
        if (kind == "SQLite") {
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.SQLite.DataProvider).FullName, null, string.Empty, 0, string.Empty, string.Empty);
        } else {
            string[] server = Environment.GetEnvironmentVariable("WAREHOUSE_TEST_MYSQL")?.Split(';');
            if (server == null)
                return null;
            provider = DataProvider.CreateProvider(typeof(Warehouse.Data.MySQL.DataProvider).FullName, null, server[0], uint.Parse(server[1]), server[2], server[3]);
        }

        Assert.False(provider.CheckDatabaseExists(name));
        provider.CreateDatabase(name);
        return provider;
    }

    private static void Drop(DataProvider provider)
    {
        string name = provider.Database;
        provider.DropDatabase(name);
        Assert.False(provider.CheckDatabaseExists(name));
        provider.Dispose();
    }

    [Theory, MemberData(nameof(Providers))]
    public void NewDatabaseHasTheSchema(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            Assert.True(provider.CheckDatabaseExists(provider.Database));
            Assert.True(provider.IsDatabaseConnected);
            Assert.Equal(provider.ProviderVersion, provider.ExecuteScalar<string>("SELECT Version FROM system"));
            foreach (string table in new[] { "configuration", "objects", "partners", "goods", "users", "operations", "operationstemp", "payments", "kds_lines" })
                Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM " + table));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ValuesRoundTripAsParameters(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            const string name = "O'Brien; DROP TABLE partners; --";
            provider.ExecuteNonQuery("INSERT INTO partners (Company, PriceGroup) VALUES (@name, @group)",
                new DbParam("name", name), new DbParam("@group", OperationTypeOf(3)));
            long id = provider.GetLastAutoId();
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES (@name)", new DbParam("name", "other"));

            PartnerRow row = provider.ExecuteObject<PartnerRow>("SELECT ID, Company, PriceGroup FROM partners WHERE Company = @name", new DbParam("name", name));
            Assert.Equal(id, row.ID);
            Assert.Equal(name, row.Name);
            Assert.Equal(3, row.PriceGroup);
            Assert.Null(provider.ExecuteObject<PartnerRow>("SELECT ID, Company FROM partners WHERE ID = @id", new DbParam("id", -5)));

            List<ObjectsContainer<long, string>> all = provider.ExecuteList<ObjectsContainer<long, string>>("SELECT ID, Company FROM partners ORDER BY ID");
            Assert.Equal(new[] { name, "other" }, all.ConvertAll(p => p.Value2));
            Assert.Equal(2, provider.ExecuteScalar<long>("SELECT COUNT(*) FROM partners WHERE ID >= @id", new DbParam("id", id)));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ConfigurationIsStoredOncePerKeyAndUser(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            Assert.Null(provider.GetConfigurationByKey("Setting"));
            provider.SetConfiguration("Setting", null, "first");
            provider.SetConfiguration("Setting", null, "second");
            provider.SetConfiguration("Setting", 7, "user's");
            Assert.Equal("second", provider.GetConfigurationByKey("Setting"));
            Assert.Equal(2, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM configuration"));
        } finally {
            Drop(provider);
        }
    }

    private static OperationType OperationTypeOf(int value) => (OperationType) value;

    private class Document
    {
        public double Total;
        public List<Document> Details = new List<Document>();
    }

    [Theory, MemberData(nameof(Providers))]
    public void TransactionCommitsWholeOrRestoresEverything(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            var detail = new Document { Total = 1 };
            var document = new Document { Total = 10, Details = { detail } };
            using (var outer = new DbTransaction(provider)) {
                outer.SnapshotObject(document);
                document.Total = 20;
                detail.Total = 2;
                provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "kept?"));
                using (var inner = new DbTransaction(provider))
                    provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "inner"));
                // The inner one was not completed, so completing the outer one rolls both back.
                outer.Complete();
            }
            Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM goods"));
            Assert.Equal(10, document.Total);
            Assert.Equal(1, detail.Total);

            using (var transaction = new DbTransaction(provider)) {
                provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES (@name)", new DbParam("name", "kept"));
                transaction.Complete();
            }
            Assert.Equal("kept", provider.ExecuteScalar<string>("SELECT Name FROM goods"));
        } finally {
            Drop(provider);
        }
    }

    // A save and a lazy commit on another thread (which reads, then writes) at once: each waits for the other, and both stand.
    [Theory, MemberData(nameof(Providers))]
    public void TransactionsOfTwoThreadsWaitForEachOtherAndBothStand(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        provider.CommandTimeout = 5;
        try {
            Exception error = null;
            var other = new Thread(() => {
                try {
                    using var commit = new DbTransaction(provider);
                    provider.ExecuteScalar<int>("SELECT COUNT(*) FROM goods");
                    provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('committed')");
                    commit.Complete();
                } catch (Exception ex) {
                    error = ex;
                }
            });
            using (var save = new DbTransaction(provider)) {
                provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('saved')");
                other.Start();
                Thread.Sleep(500);
                save.Complete();
            }
            other.Join();
            Assert.Null(error);
            Assert.Equal(2, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM goods"));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void KitchenSeesOpenOrdersAndRecentSalesAndMarksThem(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goodsgroups (Name, Code) VALUES ('Grill', '710')");
            provider.ExecuteNonQuery("INSERT INTO goods (Name, GroupID) VALUES ('Steak', @group)", new DbParam("group", provider.GetLastAutoId()));
            long item = provider.GetLastAutoId();
            const string line = "INSERT INTO {0} (OperType, Acct, GoodID, Qtty, Date, UserRealTime) VALUES (@type, @acct, @item, 1, @at, @at)";
            provider.ExecuteNonQuery(string.Format(line, "operationstemp"), new DbParam("type", 33), new DbParam("acct", 0), new DbParam("item", item), new DbParam("at", DateTime.Now.AddMinutes(-3)));
            long order = provider.GetLastAutoId();
            provider.ExecuteNonQuery(string.Format(line, "operationstemp"), new DbParam("type", 33), new DbParam("acct", 7), new DbParam("item", item), new DbParam("at", DateTime.Now));
            provider.ExecuteNonQuery(string.Format(line, "operations"), new DbParam("type", 2), new DbParam("acct", 12), new DbParam("item", item), new DbParam("at", DateTime.Now));
            provider.ExecuteNonQuery(string.Format(line, "operations"), new DbParam("type", 2), new DbParam("acct", 11), new DbParam("item", item), new DbParam("at", DateTime.Now.AddHours(-9)));

            List<KdsRow> rows = provider.GetKdsRows(true, true, 8, 0);
            Assert.Equal(new long[] { 0, 12 }, rows.ConvertAll(r => r.Acct));
            Assert.All(rows, r => { Assert.Equal("710", r.GroupCode); Assert.False(r.Prepared); });
            Assert.InRange(rows[0].AgeSeconds, 170, 400);
            Assert.Empty(provider.GetKdsRows(true, false, 8, 99));

            KdsMarkResult marked = provider.MarkKdsLines(33, new[] { order, order + 1000 }, true, 5);
            Assert.Equal(1, marked.Updated);
            Assert.Equal(1, marked.Refused);
            Assert.Equal("-1", provider.ExecuteScalar<string>("SELECT Lot FROM operationstemp WHERE ID = @id", new DbParam("id", order)));
            Assert.True(provider.GetKdsRows(true, false, 8, 0).Single().Prepared);
            Assert.Equal(1, provider.MarkKdsLines(33, new[] { order }, true, 5).Refused);

            provider.ExecuteNonQuery("UPDATE kds_lines SET State = @served", new DbParam("served", KdsRow.StateServed));
            Assert.Empty(provider.GetKdsRows(true, false, 8, 0));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void FixedAssetKeepsItsRegisterDepreciationAndMovements(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('Supplier')");
            var asset = new FixedAsset {
                Code = "FA1", Name = "Van", AcquisitionDate = new DateTime(2026, 1, 5), AcquisitionCost = 1200, UsefulLifeMonths = 12,
                Method = DepreciationMethod.DecliningBalance, DecliningFactor = 2, PartnerId = provider.GetLastAutoId()
            };
            provider.SaveFixedAsset(asset, 3);
            Assert.True(asset.Id > 0);
            asset.Status = FixedAssetStatus.InService;
            asset.InServiceDate = new DateTime(2026, 2, 1);
            provider.SaveFixedAsset(asset, 3);
            provider.ExecuteNonQuery("INSERT INTO fixed_asset_depreciation (AssetID, Year, Month, Amount) VALUES (@id, 2026, 2, 100)", new DbParam("id", asset.Id));

            FixedAsset read = provider.GetAllFixedAssets().Single();
            Assert.Equal(new DateTime(2026, 2, 1), read.InServiceDate);
            Assert.Equal(FixedAssetStatus.InService, read.Status);
            Assert.Equal(DepreciationMethod.DecliningBalance, read.Method);
            Assert.Null(read.DisposalDate);
            Assert.Equal("Supplier", read.PartnerName);
            Assert.Equal(1100, read.BookValue);
            Assert.Equal(1, provider.GetDepreciationCount(asset.Id));

            var movement = new AssetMovementRow { AssetId = asset.Id, Kind = AssetMovementKind.Transfer, Date = new DateTime(2026, 3, 1), ToArea = "Depot", Status = AssetMovementStatus.Waiting };
            provider.InsertAssetMovement(movement);
            provider.SetAssetMovementStatus(movement.Id, AssetMovementStatus.Applied, 4, new DateTime(2026, 3, 2));
            AssetMovementRow stored = provider.GetAssetMovement(movement.Id);
            Assert.Equal(AssetMovementKind.InternalTransfer, stored.Kind);
            Assert.Equal("Depot", stored.ToArea);
            Assert.Equal(AssetMovementStatus.Approved, stored.Status);
            Assert.Equal(4, stored.ApprovedBy);
            Assert.Equal(new DateTime(2026, 3, 2), stored.AppliedAt);

            provider.DeleteFixedAsset(asset.Id);
            Assert.Null(provider.GetFixedAssetById(asset.Id));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void BackupSnapshotRestoresIntoANewDatabase(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        string source = provider.Database, restored = NewName(kind);
        try {
            foreach (string name in new[] { "first", "second", "third" })
                provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES (@name)", new DbParam("name", name));
            provider.ExecuteNonQuery("DELETE FROM partners WHERE Company = 'third'");

            var rows = new List<object[]>();
            IList<string> columns;
            using (Warehouse.Data.Backup.BackupSnapshot snapshot = provider.OpenBackupSnapshot()) {
                Assert.Contains("partners", snapshot.GetTables());
                Assert.Equal(2, snapshot.CountRows("partners"));
                Assert.Equal(3, snapshot.GetLastIds()["partners"]);
                Assert.NotEmpty(snapshot.GetCreateStatements("partners"));
                Assert.Equal(provider.ProviderVersion, snapshot.GetSchemaVersion());
                Assert.Equal(kind == "SQLite", snapshot.NativeFile != null && File.Exists(snapshot.NativeFile));
                using (var reader = snapshot.ReadRows("partners")) {
                    columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToList();
                    while (reader.Read()) {
                        var values = new object[reader.FieldCount];
                        reader.GetValues(values);
                        rows.Add(values);
                    }
                }
            }

            provider.CreateDatabaseForRestore(restored, 0, null, false);
            using (Warehouse.Data.Backup.BackupRestoreTarget target = provider.OpenRestoreTarget(restored)) {
                Assert.Contains("partners", target.GetTables());
                target.Begin();
                target.BeginTable("partners", columns);
                rows.ForEach(target.AddRow);
                target.Commit();
                target.SetLastId("partners", 3);
                Assert.Equal(2, target.CountRows("partners"));
                Assert.Null(target.CheckIntegrity());
            }

            provider.Database = restored;
            provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES ('fourth')");
            Assert.Equal(new[] { "first", "second", "fourth" }, provider.ExecuteList<string>("SELECT Company FROM partners ORDER BY ID"));
            Assert.Equal(4, provider.GetLastAutoId());
            provider.ExecuteNonQuery("DROP TABLE kds_lines");
            provider.UpgradeRestoredDatabase(restored);
            Assert.Equal(0, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM kds_lines"));

            provider.ClearDatabase(restored);
            using (Warehouse.Data.Backup.BackupRestoreTarget target = provider.OpenRestoreTarget(restored))
                Assert.Empty(target.GetTables());
        } finally {
            provider.Database = source;
            if (provider.CheckDatabaseExists(restored))
                provider.DropDatabase(restored);
            Drop(provider);
        }
    }

    private class GroupRow
    {
        public long Id { get; set; }
        public string Code { get; set; }
        public string ParentCode { get; set; }
        public string Guid { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ExchangeListsHoldGroupsAndTheRowsNotDeleted(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO partnersgroups (Code, Name, ParentCode, Guid) VALUES ('02', 'Child', '01', 'g2'), ('01', 'Top', '', 'g1')");
            foreach (string table in new[] { "goods", "partners", "objects" })
                provider.ExecuteNonQuery($"INSERT INTO {table} (Code, Deleted) VALUES ('a', 0), ('b', 1), ('c', 0)");

            List<GroupRow> groups = provider.GetAllPartnersGroups<GroupRow>();
            Assert.Equal(new[] { "01", "02" }, groups.ConvertAll(g => g.Code));
            Assert.Equal("01", groups[1].ParentCode);
            Assert.Equal("g2", groups[1].Guid);
            Assert.Empty(provider.GetAllGoodsGroups<GroupRow>());

            Assert.Equal(new[] { 1, 3 }, provider.GetAllPointsOfSaleIDs());
            DataQueryResult goods = provider.IdGoods(new DataQuery(), 0, "");
            Assert.Equal(new[] { 1, 3 }, goods.Result.Select(row => (int) row[0]));
            Assert.Equal(2, provider.IdPartners(new DataQuery(), 0u).Result.Count);
        } finally {
            Drop(provider);
        }
    }

    private class HrDepartment
    {
        [DbColumn(DataField.DepartmentId)] public long Id { get; set; } = -1;
        [DbColumn(DataField.DepartmentCode, 50)] public string Code { get; set; }
        [DbColumn(DataField.DepartmentIsActive)] public bool IsActive { get; set; }
    }

    private class HrContract
    {
        [DbColumn(DataField.Contract1ID)] public long Id { get; set; } = -1;
        [DbColumn(DataField.Contract2EmployeeID)] public long EmployeeId { get; set; }
        [DbColumn(DataField.Contract6DateFrom)] public DateTime DateFrom { get; set; }
        [DbColumn(DataField.Contract7DateTo)] public DateTime? DateTo { get; set; }
        [DbColumn(DataField.Contract12IsActive)] public bool IsActive { get; set; } = true;
    }

    [Theory, MemberData(nameof(Providers))]
    public void HrEntitiesAreSavedReadAndGuardedByTheirReferences(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            var department = new HrDepartment { Code = "HR", IsActive = true };
            provider.AddUpdateHrDepartment(department);
            department.Code = "FIN";
            provider.AddUpdateHrDepartment(department);
            HrDepartment stored = provider.GetAllHrDepartments<HrDepartment>().Single();
            Assert.Equal((department.Id, "FIN", true), (stored.Id, stored.Code, stored.IsActive));

            Assert.Equal(DeletePermission.Allowed, provider.CanDeleteHrDepartment(department.Id));
            provider.ExecuteNonQuery("INSERT INTO hr_employees (Code, DepartmentId) VALUES ('E1', @department)", new DbParam("department", department.Id));
            Assert.Equal(DeletePermission.InUse, provider.CanDeleteHrDepartment(department.Id));

            foreach (var contract in new[] {
                new HrContract { EmployeeId = 1, DateFrom = new DateTime(2025, 1, 1), DateTo = new DateTime(2025, 12, 31) },
                new HrContract { EmployeeId = 1, DateFrom = new DateTime(2026, 1, 1) },
                new HrContract { EmployeeId = 1, DateFrom = new DateTime(2026, 3, 1), IsActive = false } })
                provider.AddUpdateHrContract(contract);
            Assert.Equal(new DateTime(2025, 1, 1), provider.GetHrContractForDate<HrContract>(1, new DateTime(2025, 12, 31, 18, 0, 0)).DateFrom);
            Assert.Equal(new DateTime(2026, 1, 1), provider.GetHrContractForDate<HrContract>(1, new DateTime(2026, 6, 1)).DateFrom);
            Assert.Null(provider.GetHrContractForDate<HrContract>(1, new DateTime(2024, 6, 1)));

            const string day = "INSERT INTO hr_attendance (EmployeeId, `Date`, Hours, OvertimeHours) VALUES (@employee, @date, 8, @overtime)";
            provider.ExecuteNonQuery(day, new DbParam("employee", 1), new DbParam("date", new DateTime(2026, 2, 2)), new DbParam("overtime", 1));
            provider.ExecuteNonQuery(day, new DbParam("employee", 1), new DbParam("date", new DateTime(2026, 2, 3)), new DbParam("overtime", 2));
            provider.ExecuteNonQuery(day, new DbParam("employee", 1), new DbParam("date", new DateTime(2026, 2, 4)), new DbParam("overtime", 4));
            ObjectsContainer<long, double, double> totals = provider.GetHrAttendanceTotals(new DateTime(2026, 2, 2), new DateTime(2026, 2, 3)).Single();
            Assert.Equal((1L, 16.0, 3.0), (totals.Value1, totals.Value2, totals.Value3));
        } finally {
            Drop(provider);
        }
    }

    private class CrmOpportunity
    {
        [DbColumn((DataField) 710)] public long Id { get; set; } = -1;
        [DbColumn((DataField) 715)] public long PipelineId { get; set; }
        [DbColumn((DataField) 720)] public long? OwnerUserId { get; set; }
        [DbColumn((DataField) 721)] public int Status { get; set; }
        [DbColumn((DataField) 725)] public DateTime CreatedAt { get; set; }
    }

    private class CrmStageChange
    {
        [DbColumn((DataField) 738)] public long Id { get; set; } = -1;
        [DbColumn((DataField) 739)] public long OpportunityId { get; set; }
        [DbColumn((DataField) 741)] public long ToStageId { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void CrmOpportunitiesAreFoundByOwnerPipelineDaysAndStatus(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            var open = new CrmOpportunity { PipelineId = 1, OwnerUserId = 5, CreatedAt = new DateTime(2026, 3, 10, 17, 0, 0) };
            foreach (var opportunity in new[] { open,
                new CrmOpportunity { PipelineId = 1, OwnerUserId = 5, CreatedAt = new DateTime(2026, 3, 11), Status = 1 },
                new CrmOpportunity { PipelineId = 2, OwnerUserId = 5, CreatedAt = new DateTime(2026, 3, 10) },
                new CrmOpportunity { PipelineId = 1, OwnerUserId = 6, CreatedAt = new DateTime(2026, 3, 10) } })
                provider.AddUpdateCrmOpportunity(opportunity);

            Assert.Equal(new[] { open.Id }, provider.FindCrmOpportunities<CrmOpportunity>(5, 1, new DateTime(2026, 3, 10), new DateTime(2026, 3, 10), false).Select(o => o.Id));
            Assert.Equal(2, provider.FindCrmOpportunities<CrmOpportunity>(5, 1, null, null, true).Count);
            Assert.Equal(3, provider.FindCrmOpportunities<CrmOpportunity>(0, 0, null, new DateTime(2026, 3, 10), true).Count);

            foreach (long stage in new long[] { 1, 2, 3 })
                provider.AddCrmStageChange(new CrmStageChange { OpportunityId = open.Id, ToStageId = stage });
            provider.AddCrmStageChange(new CrmStageChange { OpportunityId = open.Id + 1, ToStageId = 7 });
            Assert.Equal(new long[] { 3, 7 }, provider.GetLatestCrmStageChanges<CrmStageChange>().Select(c => c.ToStageId));

            provider.DeleteCrmOpportunity(open.Id);
            Assert.Null(provider.GetCrmOpportunityById<CrmOpportunity>(open.Id));
            Assert.Empty(provider.GetCrmStageChanges<CrmStageChange>(open.Id));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ApprovalRequestsKeepTheirRuleStepsAndDecisions(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO users (Name) VALUES ('Boss')");
            provider.ExecuteNonQuery("INSERT INTO approval_definitions (Name, TargetType, Threshold) VALUES ('Big purchases', 'Purchase', 1000)");
            provider.ExecuteNonQuery("INSERT INTO approval_steps (DefinitionID, Sequence, Name, MinAccessLevel) VALUES (1, 20, 'Owner', 3), (1, 10, 'Manager', 2)");
            ApprovalDefinition rule = provider.GetApprovalDefinitions("Purchase").Single();
            Assert.Equal(new[] { 10, 20 }, rule.Steps.Select(s => s.Sequence));
            Assert.Empty(provider.GetApprovalDefinitions("Sale"));

            var first = new ApprovalInstance { DefinitionId = rule.Id, TargetType = "Purchase", TargetId = 7, Amount = 1500, CurrentStep = 10, StartedAt = new DateTime(2026, 3, 1, 9, 0, 0) };
            provider.SaveApprovalInstance(first);
            provider.SaveApprovalAction(new ApprovalActionRecord { InstanceId = first.Id, StepSequence = 10, Action = ApprovalAction.Reject, UserId = 1, ActedAt = new DateTime(2026, 3, 1, 10, 0, 0) });
            first.Status = ApprovalStatus.Rejected;
            provider.SaveApprovalInstance(first);
            var second = new ApprovalInstance { DefinitionId = rule.Id, TargetType = "Purchase", TargetId = 7, CurrentStep = 10, StartedAt = new DateTime(2026, 3, 2) };
            provider.SaveApprovalInstance(second);

            ApprovalInstance latest = provider.GetApprovalInstance("Purchase", 7);
            Assert.Equal((second.Id, ApprovalStatus.Pending, "Big purchases"), (latest.Id, latest.Status, latest.DefinitionName));
            ApprovalActionRecord decision = provider.GetApprovalInstanceById(first.Id).Actions.Single();
            Assert.Equal((ApprovalAction.Rejected, "Boss"), (decision.Action, decision.UserName));
            Assert.Equal(new[] { second.Id }, provider.GetPendingApprovals(null).Select(i => i.Id));
            Assert.Equal(ApprovalStatus.Pending, provider.GetApprovalStatuses("Purchase")[7]);
            Assert.Equal(new[] { first.Id }, provider.GetApprovals(new DateTime(2026, 3, 1), new DateTime(2026, 3, 1), (int) ApprovalStatus.Rejected, "Purchase").Select(i => i.Id));
        } finally {
            Drop(provider);
        }
    }

    [Fact]
    public void RunApplicationReturnsTheLastLineAndKeepsTheOutput()
    {
        var output = new System.Text.StringBuilder();
        Assert.Equal("second", PlatformHelper.RunApplication("/bin/sh", "-c \"echo first; echo second\"", false, null, output, true));
        Assert.Equal("first\nsecond\n", output.ToString());
        Assert.Null(PlatformHelper.RunApplication("/bin/sh", "-c true", false, string.Empty, null, false));
        Assert.Equal(PlatformTypes.Linux, PlatformHelper.Platform);
    }

    private class TerminalPrices
    {
        [DbColumn(DataField.CenaGoodsId)] public int Id { get; set; }
        [DbColumn(DataField.tradePrice)] public double TradePrice { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void TerminalRecordsKeepTheIdsTheyAreGivenAndRegistersInUseStay(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.UpdateCenaGoods(new TerminalPrices { Id = 42, TradePrice = 1 });
            Assert.Null(provider.GetCenaGoodsById<TerminalPrices>(42));
            provider.AddUpdateCenaGoods(new TerminalPrices { Id = 42, TradePrice = 2 });
            provider.AddUpdateCenaGoods(new TerminalPrices { Id = 42, TradePrice = 3 });
            Assert.Equal(3, provider.GetCenaGoodsById<TerminalPrices>(42).TradePrice);
            Assert.Equal(1, provider.ExecuteScalar<int>("SELECT COUNT(*) FROM cenagoods"));

            provider.ExecuteNonQuery("INSERT INTO kassa (Code) VALUES ('K1'), ('K2')");
            provider.ExecuteNonQuery("INSERT INTO posterm (IdPOS, IdFkassa) VALUES ('T1', 2)");
            Assert.Equal(DeletePermission.Allowed, provider.CanDeleteKassa(1));
            Assert.Equal(DeletePermission.InUse, provider.CanDeleteKassa(2));
        } finally {
            Drop(provider);
        }
    }

    private class CashbookKind
    {
        [DbColumn(DataField.CashbookTypeId)] public long Id { get; set; } = -1;
        [DbColumn(DataField.CashbookTypeName, 255)] public string Name { get; set; }
        [DbColumn(DataField.CashbookTypeName, 255)] public string Name2 { get; set; }
        [DbColumn(DataField.CashbookTypeBaseType)] public int BaseType { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void CashbookTypesKeepBothNamesBoundToOneField(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.AddUpdateCashbookType(new CashbookKind { Name = "Rent", Name2 = "Наем", BaseType = 4 });
            provider.AddUpdateCashbookType(new CashbookKind { Name = "Sale", Name2 = "Продажба", BaseType = 7 });
            CashbookKind rent = provider.GetCashbookTypesByName<CashbookKind>("Наем");
            Assert.Equal(("Rent", "Наем"), (rent.Name, rent.Name2));
            Assert.Equal(new[] { "Sale" }, provider.GetAllCashbookTypesByParentType<CashbookKind>(7).Select(t => t.Name));
            Assert.Equal(new[] { "Rent" }, provider.GetAllCashbookTypes<CashbookKind>().FindAll(t => t.BaseType == 4).Select(t => t.Name));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void FieldHandlersReplaceValuesOnTheirWayToAndFromTheDatabase(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        EventHandler<DbFieldEventArgs> encrypt = (sender, e) => {
            if (e.Field == DataField.CashbookTypeName && e.Value is string text && text.StartsWith("secret "))
                e.Value = "ENC[" + text + "]";
        };
        EventHandler<DbFieldEventArgs> decrypt = (sender, e) => {
            if (e.Field == DataField.CashbookTypeName && e.Value is string text && text.StartsWith("ENC["))
                e.Value = text.Substring(4, text.Length - 5);
        };
        DataHelper.SettingValueToDb += encrypt;
        DataHelper.GettingValueFromDb += decrypt;
        try {
            provider.AddUpdateCashbookType(new CashbookKind { Name = "secret rent", Name2 = "secret rent", BaseType = 4 });
            Assert.Equal("ENC[secret rent]", provider.ExecuteScalar<string>("SELECT Name FROM cashbooktypes WHERE BaseType = @type", new DbParam("type", 4)));
            Assert.Equal("secret rent", provider.GetAllCashbookTypes<CashbookKind>().Single(t => t.BaseType == 4).Name);
        } finally {
            DataHelper.SettingValueToDb -= encrypt;
            DataHelper.GettingValueFromDb -= decrypt;
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void DataQueriesFilterOrderAndLimitTheStatementsRows(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            foreach (string name in new[] { "Ann", "Bob", "Cid", "Dan" })
                provider.ExecuteNonQuery("INSERT INTO partners (Company) VALUES (@name)", new DbParam("name", name));
            string sql = "SELECT Company AS PartnerName, ID AS PartnerId FROM partners WHERE Company <> @skip";
            var query = new DataQuery(new DataFilter(DataFilterLogic.Between, DataField.PartnerId) { Values = new object[] { 2, null }, IsValid = true },
                new DataFilter(DataFilterLogic.Equals, DataField.PartnerName) { Values = new object[] { "x' OR 1=1 --" } }) {
                OrderBy = DataField.PartnerName, OrderDirection = SortDirection.Descending, RowsLimit = 2
            };
            DataQueryResult result = provider.ExecuteDataQuery(query, sql, new DbParam("skip", "Cid"));
            Assert.Equal(new DbField[] { DataField.PartnerName, DataField.PartnerId }, result.Columns.Select(c => c.Field));
            Assert.Equal(new[] { "Dan", "Bob" }, result.Result.Select(r => (string) r[0]));

            query.Filters[1].IsValid = true;
            Assert.Empty(provider.ExecuteDataQuery(query, sql, new DbParam("skip", "Cid")).Result);
        } finally {
            Drop(provider);
        }
    }

    private class SlipLine
    {
        [DbColumn(DataField.PartnerName)] public string Partner { get; set; }
        [DbColumn(DataField.PartnerCode)] public int Group { get; set; }
    }

    [Fact]
    public void SqlHelperReadsTheFieldsOfItsObjectsInOrder()
    {
        SqlHelper helper = new Warehouse.Data.SQLite.DataProvider(null, string.Empty, 0, string.Empty, string.Empty).GetSqlHelper();
        helper.AddObject(new SlipLine { Partner = "Ann", Group = 2 });
        helper.AddObject(new PartnerRowWithGroup { Group = 7 });
        Assert.Equal(2, helper.GetObjectValue(DataField.PartnerCode));
        Assert.Equal(new[] { ("PartnerName", (object) "Ann"), ("PartnerCode", 2) }, helper.Parameters.Select(p => (p.ParameterName, p.Value)));
        helper.ChangeObject(new PartnerRowWithGroup { Group = 7 });
        Assert.Equal(7, helper.GetObjectValue(DataField.PartnerCode));
        Assert.Null(helper.GetObjectValue(DataField.PartnerName));
        Assert.Equal("date('now', 'localtime')", helper.CurrentDateValue);
    }

    private class PartnerRowWithGroup
    {
        [DbColumn(DataField.PartnerCode)] public int Group { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void AProductionsLotIsTheOneItGaveTheProduct(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO lots (Name) VALUES (@a)", new DbParam("a", "L-1"));
            provider.ExecuteNonQuery("INSERT INTO lots (Name) VALUES (@a)", new DbParam("a", "L-2"));
            Assert.Equal(new[] { "L-1", "L-2" }, provider.GetLotNames().Select(l => l.Value2));
            foreach (var (acct, sign, lot) in new[] { (4L, -1, "M1"), (4L, 1, "P7"), (5L, 1, "P8") })
                provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, GoodID, Sign, Lot) VALUES (@type, @acct, 9, @sign, @lot)",
                    new DbParam("type", sign < 0 ? 24 : 25), new DbParam("acct", acct), new DbParam("sign", sign), new DbParam("lot", lot));
            Assert.Equal("P7", provider.GetProducedLot(4, 9));
            Assert.Null(provider.GetProducedLot(4, 10));
        } finally {
            Drop(provider);
        }
    }

    [Fact]
    public void BindManagerReadsAndWritesADataSetsTableAndPassesItsChangesOn()
    {
        var set = new System.Data.DataSet();
        System.Data.DataTable table = set.Tables.Add("goods");
        table.Columns.Add("Name", typeof(string));
        table.Columns.Add("Price", typeof(double));
        table.Rows.Add("tea", 2.5);
        var manager = new Warehouse.Data.DataBinding.BindManager(set, "goods");
        var changes = new List<System.ComponentModel.ListChangedType>();
        manager.ListChanged += (sender, e) => changes.Add(e.ListChangedType);

        Assert.Equal(1, manager.Columns["Price"].Index);
        Assert.Equal(new object[] { "tea", 2.5 }, manager.Rows[0].ToArray());
        manager.Rows[0][1] = 3.0;
        Assert.Equal(3.0, table.Rows[0]["Price"]);
        table.Rows.Add("coffee", 4.0);
        Assert.Equal(2, manager.Rows.Count);
        Assert.Contains(System.ComponentModel.ListChangedType.ItemAdded, changes);
    }

    [Fact]
    public void NumbersAreEditedAndTypedAsExpressionsInTheUsersCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try {
            Assert.Equal("1234,5", Number.ToEditString(1234.5));
            Assert.Equal(8.0, Number.ParseExpression("2 * (3 + 1,5) - 1"), 6);
            Assert.Equal(-0.75, Number.ParseExpression("-1.5/2"), 6);
            Assert.True(Number.IsValidExpression("(1+2)*3"));
            Assert.False(Number.IsValidExpression("2+"));
            Assert.False(Number.IsValidExpression("1/0"));
            Assert.Equal(0, Number.ParseExpression("(2"));
        } finally {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    private class LabelLayout
    {
        [DbColumn(DataField.LabelTemplate__Id)] public long Id { get; set; } = -1;
        [DbColumn(DataField.LabelTemplate__Name, 255)] public string Name { get; set; }
        [DbColumn(DataField.LabelTemplate__IsActive)] public bool IsActive { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void InactiveLabelTemplatesAreListedOnlyWhenAskedFor(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.AddUpdateLabelTemplate(new LabelLayout { Name = "Shelf", IsActive = true });
            provider.AddUpdateLabelTemplate(new LabelLayout { Name = "Old", IsActive = false });
            Assert.Equal(new[] { "Shelf" }, provider.GetAllLabelTemplates<LabelLayout>(false).Select(t => t.Name));
            Assert.Equal(new[] { "Old", "Shelf" }, provider.GetAllLabelTemplates<LabelLayout>(true).Select(t => t.Name));
        } finally {
            Drop(provider);
        }
    }

    [Theory, MemberData(nameof(Providers))]
    public void RestaurantSlipsAreNumberedOnceAndFoundForTheOpenOrder(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            Assert.Equal(new[] { "1", "2", "3" }, new[] { provider.GenerateNewRestaurantOrderId(), provider.GenerateNewRestaurantOrderId(), provider.GenerateNewRestaurantOrderId() });
            const string line = "INSERT INTO operationstemp (OperType, Acct, PartnerID, ObjectID, OperatorID, OrderId) VALUES (33, @acct, 1, 2, 3, @order)";
            provider.ExecuteNonQuery(line, new DbParam("acct", 9), new DbParam("order", "1"));
            Assert.Null(provider.GetFirstRestaurantOrderId(1, 2, 3));
            provider.ExecuteNonQuery(line, new DbParam("acct", 0), new DbParam("order", "3"));
            Assert.Equal("3", provider.GetFirstRestaurantOrderId(1, 2, 3));
            Assert.Null(provider.GetFirstRestaurantOrderId(1, 2, 4));
        } finally {
            Drop(provider);
        }
    }

    private class ShiftItem
    {
        public long Id { get; set; }
        public string Name { get; set; }
        public string Name2 { get; set; }
        public double Quantity { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ShiftReportsCountStockConsumptionAndPaymentsOfTheShift(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goodsgroups (Name) VALUES ('Drinks')");
            provider.ExecuteNonQuery("INSERT INTO goods (Name, GroupID) VALUES ('Water', 1), ('Bread', 0)");
            provider.ExecuteNonQuery("INSERT INTO paymenttypes (Name) VALUES ('Cash'), ('Card')");
            const string line = "INSERT INTO operations (OperType, Acct, ObjectID, GoodID, Qtty, Sign, Date, ShiftID) VALUES (@type, @acct, 1, @item, @qtty, @sign, @date, @shift)";
            void Line(int type, long acct, long item, double qtty, int sign, int hour, long shift) =>
                provider.ExecuteNonQuery(line, new DbParam("type", type), new DbParam("acct", acct), new DbParam("item", item), new DbParam("qtty", qtty),
                    new DbParam("sign", sign), new DbParam("date", new DateTime(2026, 3, 2, hour, 0, 0)), new DbParam("shift", shift));
            Line(1, 1, 1, 10, 1, 8, 0);
            Line(1, 1, 2, 5, 1, 8, 0);
            Line(2, 2, 1, 3, -1, 10, 7);
            Line(2, 3, 2, 1, -1, 20, 8);
            const string payment = "INSERT INTO payments (OperType, Acct, Qtty, Mode, Sign, Type) VALUES (2, @acct, @amount, 1, 1, @type)";
            provider.ExecuteNonQuery(payment, new DbParam("acct", 2), new DbParam("amount", 6), new DbParam("type", 1));
            provider.ExecuteNonQuery(payment, new DbParam("acct", 2), new DbParam("amount", 4), new DbParam("type", 2));
            provider.ExecuteNonQuery(payment, new DbParam("acct", 3), new DbParam("amount", 9), new DbParam("type", 1));

            List<ShiftItem> stock = provider.GetInventoryGroups<ShiftItem>(new DateTime(2026, 3, 2, 12, 0, 0), 1);
            Assert.Equal(new[] { ("Bread", "", 5.0), ("Water", "Drinks", 7.0) }, stock.Select(i => (i.Name, i.Name2, i.Quantity)));
            ShiftItem consumed = provider.GetConsumedItems<ShiftItem>(new DateTime(2026, 3, 2, 9, 0, 0), new DateTime(2026, 3, 2, 12, 0, 0), 1).Single();
            Assert.Equal(("Water", 3.0), (consumed.Name, consumed.Quantity));
            Assert.Equal(new[] { ("Card", 4.0), ("Cash", 6.0) }, provider.GetSalesByPaymentsShift(7).Select(p => (p.Value1, p.Value2)));
        } finally {
            Drop(provider);
        }
    }

    private class GoodsItem
    {
        public long Id { get; set; }
        public string BarCode { get; set; }
        public double RetailPrice { get; set; }
        public bool Deleted { get; set; }
    }

    [Theory, MemberData(nameof(Providers))]
    public void ItemIsReadUnderItsPropertyNames(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO goods (Name, BarCode1, PriceOut2, Deleted) VALUES ('Tea', '380', 2.5, 1)");
            GoodsItem item = provider.GetItemById<GoodsItem>(1);
            Assert.Equal((1L, "380", 2.5, true), (item.Id, item.BarCode, item.RetailPrice, item.Deleted));
            Assert.Null(provider.GetItemById<GoodsItem>(2));
        } finally {
            Drop(provider);
        }
    }

    private class Fruit
    {
        public string Name { get; set; }
        public int Code { get; set; }
    }

    [Fact]
    public void BindingListModelShowsTheItemsMatchingEveryWordInTheOrderAsked()
    {
        var source = new List<Fruit> { new Fruit { Name = "Red apple", Code = 1 }, new Fruit { Name = "Green apple", Code = 2 }, new Fruit { Name = "Red plum", Code = 3 } };
        var model = new Warehouse.Data.Model.BindingListModel<Fruit>(source, true);
        model.FilterProperties.Add("Name");
        model.SetFilter("apple RED");
        Assert.Equal(new[] { 1 }, model.Select(f => f.Code));

        model.SetFilter("red");
        model.Sort("Code", SortDirection.Descending);
        Assert.Equal(new[] { 3, 1 }, model.Select(f => f.Code));

        model.Add(new Fruit { Name = "Red currant", Code = 4 });
        Assert.Equal(4, source.Count);
        Assert.Equal(new[] { 4, 3, 1 }, model.Select(f => f.Code));

        model.CustomFilterMatch = (fruit, words, properties) => fruit.Code % 2 == 0;
        model.SetFilter("red");
        Assert.Equal(new[] { 4, 2 }, model.Select(f => f.Code));
    }

    [Theory, MemberData(nameof(Providers))]
    public void SummaryAddsUpSalesPaymentsReturnsAndStockPerLocation(string kind)
    {
        DataProvider provider = NewDatabase(kind);
        if (provider == null) return;
        try {
            provider.ExecuteNonQuery("INSERT INTO objects (Name, GroupID) VALUES ('Shop', 5), ('Bar', 6)");
            provider.ExecuteNonQuery("INSERT INTO goods (Name) VALUES ('Tea'), ('Cake')");
            provider.ExecuteNonQuery("INSERT INTO paymenttypes (Name, PaymentMethod) VALUES ('Cash', @cash), ('Card', @card)",
                new DbParam("cash", BasePaymentType.Cash), new DbParam("card", BasePaymentType.Card));
            provider.ExecuteNonQuery("INSERT INTO operations (OperType, Acct, ObjectID, GoodID, Qtty, Sign, Date) VALUES (1, 9, 1, 1, 30, 1, @date), (1, 9, 2, 1, 100, 1, @date)",
                new DbParam("date", new DateTime(2026, 1, 1)));
            const string line = "INSERT INTO operations (OperType, Acct, ObjectID, GoodID, Qtty, PriceIn, PriceOut, VATOut, Discount, Date, UserRealTime) VALUES (@type, @acct, @location, @item, @qtty, 2, 8, 2, @discount, @date, @date)";
            void Line(OperationType type, long acct, long location, long item, double qtty, double discount, DateTime date) =>
                provider.ExecuteNonQuery(line, new DbParam("type", type), new DbParam("acct", acct), new DbParam("location", location),
                    new DbParam("item", item), new DbParam("qtty", qtty), new DbParam("discount", discount), new DbParam("date", date));
            var sunday = new DateTime(2026, 3, 1, 9, 30, 0);
            Line(OperationType.Sale, 1, 1, 1, 3, 0, sunday);
            Line(OperationType.Sale, 1, 1, 2, 1, 50, sunday);
            Line(OperationType.Sale, 2, 2, 1, 1, 0, sunday.AddDays(1));
            Line(OperationType.Return, 3, 1, 1, 1, 0, sunday);
            Line(OperationType.WriteOff, 4, 1, 2, 2, 0, sunday);
            Line(OperationType.Sale, 5, 1, 1, 9, 0, sunday.AddDays(-1));
            const string payment = "INSERT INTO payments (OperType, Acct, Qtty, Mode, Sign, Type) VALUES (2, @acct, @amount, @mode, 1, @type)";
            provider.ExecuteNonQuery(payment, new DbParam("acct", 1), new DbParam("amount", 25), new DbParam("mode", 1), new DbParam("type", 1));
            provider.ExecuteNonQuery(payment, new DbParam("acct", 1), new DbParam("amount", 10), new DbParam("mode", 1), new DbParam("type", 2));
            provider.ExecuteNonQuery(payment, new DbParam("acct", 1), new DbParam("amount", 5), new DbParam("mode", 0), new DbParam("type", 1));

            SummaryData data = provider.GetSummaryData(sunday.Date, sunday.Date.AddDays(2).AddSeconds(-1), 0, null, false);
            double[] shop = data.Entities[0];
            Assert.Equal(new double[] { 1, 40, 25, 0, 10, 0, 35, 10, 8, 1, 10, 2, 4 }, shop);
            Assert.Equal(2, data.Entities[1][SummaryColumns.EntityId]);
            Assert.Equal(new[] { "Tea", "Cake" }, data.GoodsRanking.Select(g => g.Name));
            Assert.Equal((4.0, 40.0), (data.TopGoods[0].Quantity, data.TopGoods[0].Amount));
            Assert.Equal(50, data.GoodsTotalAmount);
            Assert.Equal((1, 9, 40.0), (data.ByHour[0].Dow, data.ByHour[0].Hour, data.ByHour[0].Amount));
            Assert.Equal(new[] { "Cash", "Card" }, data.PaymentMix.Select(p => p.Name));
            Assert.Equal((130.0, 4.0), data.StockCover.Where(s => s.Name == "Tea").Select(s => (s.Stock, s.Sold)).Single());

            SummaryData bar = provider.GetSummaryData(sunday.Date, sunday.Date.AddDays(2), 0, new List<long> { 6 }, true);
            Assert.Equal(2, bar.Entities.Single()[SummaryColumns.EntityId]);
            Assert.Empty(bar.GoodsRanking);
        } finally {
            Drop(provider);
        }
    }
}
