using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Sync.Common;
using Xunit;

/// <summary>
/// The purchase cost recalculation as a sync command: found by the sync host at
/// /Warehouse/Sync/Common, refused while lots are kept, and bounded to the logged-in user's location.
/// </summary>
[Collection("ModulesDatabase")]
public class RecalculateCostsCommandTests
{
    [Theory, MemberData(nameof(ModulesDatabaseCollection.Providers), MemberType = typeof(ModulesDatabaseCollection))]
    public void TheSyncHostFindsTheCommandWhichRefusesUnderLotsAndStopsAtItsHiddenNames(string kind) => BusinessServicesTests.Run(kind, provider => {
        BusinessDomain.InitAddins(Path.Combine(Path.GetTempPath(), "recalculate-costs-addins"));
        ISyncCommandHandler command = AddinManager.GetExtensionObjects<ISyncCommandHandler>("/Warehouse/Sync/Common")
            .Single(h => h.GetType().Name == "SyncCommandAddin");
        // the host logs a handler whose name is hidden and leaves it out
        Assert.Contains("StringResolver", Record.Exception(() => command.CommandName).StackTrace);

        BusinessDomain.AppConfiguration.ItemsManagementUseLots = true;
        try {
            Assert.Equal("3", command.Execute(new Dictionary<string, object>(), _ => { }));
        } finally {
            BusinessDomain.AppConfiguration.ItemsManagementUseLots = false;
        }
        Assert.Contains("StringResolver", Record.Exception(() => command.Execute(new Dictionary<string, object>(), _ => { })).StackTrace);

        Assert.Empty(BusinessDomain.GetAllLocationsWithOperationsAccess());
        BusinessDomain.LoggedUser = new User { Id = 1, LockedLocationId = 2 };
        try {
            Assert.Equal(new long[] { 2 }, BusinessDomain.GetAllLocationsWithOperationsAccess());
        } finally {
            BusinessDomain.LoggedUser = null;
        }
    });
}
