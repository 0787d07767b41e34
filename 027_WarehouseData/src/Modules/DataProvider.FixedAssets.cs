namespace Warehouse.Data;

/// <summary>The monthly depreciation runs of the fixed assets.</summary>
public abstract partial class DataProvider
{
    /// <summary>The assets depreciated for the month.</summary>
    public List<long> GetDepreciatedAssetIds(int year, int month) =>
        ExecuteList<long>("SELECT AssetID FROM fixed_asset_depreciation WHERE Year = @year AND Month = @month",
            new DbParam("year", year), new DbParam("month", month));

    /// <summary>Records an asset's depreciation of the month and what it has accumulated after it.</summary>
    public void SaveDepreciation(long assetId, int year, int month, DateTime date, double amount, double accumulatedAfter, long userId) =>
        ExecuteNonQuery(@"INSERT INTO fixed_asset_depreciation (AssetID, Year, Month, Date, Amount, AccumulatedAfter, UserID)
            VALUES (@assetId, @year, @month, @date, @amount, @accumulated, @userId)", new DbParam("assetId", assetId), new DbParam("year", year),
            new DbParam("month", month), new DbParam("date", date), new DbParam("amount", amount), new DbParam("accumulated", accumulatedAfter),
            new DbParam("userId", userId));

    /// <summary>The journal entry the month's depreciation was posted with, or 0 when it was not.</summary>
    public long GetDepreciationEntryId(int year, int month) => ExecuteScalar<long>(
        "SELECT COALESCE(MAX(ID), 0) FROM acc_journal_entries WHERE SourceOperType = @type AND SourceAcct = @month",
        new DbParam("type", PostingSourceTypes.Depreciation), new DbParam("month", year * 100 + month));

    /// <summary>Removes the month's depreciation of every asset and returns how many assets had one.</summary>
    public int DeleteDepreciation(int year, int month) =>
        ExecuteNonQuery("DELETE FROM fixed_asset_depreciation WHERE Year = @year AND Month = @month",
            new DbParam("year", year), new DbParam("month", month));
}
