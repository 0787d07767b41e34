/*
 * Stores fixed assets and their movements in the database. It reads assets with their supplier
 * name and a book value worked out from the depreciation recorded for them. It saves assets by
 * update or insert depending on the id, and it counts their depreciation entries. Movements are
 * inserted with a status, read back by id, and later receive a decision through
 * SetAssetMovementStatus, which also stamps the approver and the time. A new asset or movement
 * gets its id inside a transaction that covers both the insert and the read of the generated id.
 */
namespace Warehouse.Data;

/// <summary>
/// Acquired and Active are aliases: they store the same numbers as Draft and InService.
/// </summary>
public enum FixedAssetStatus { Draft = 0, InService = 1, Disposed = 2, Acquired = Draft, Active = InService }
public enum DepreciationMethod { StraightLine = 0, DecliningBalance = 1 }
/// <summary>
/// Transfer is the same value as InternalTransfer.
/// </summary>
public enum AssetMovementKind { Commissioning = 1, Disposal = 2, InternalTransfer = 3, SentForRepair = 4, ReturnedFromRepair = 5, Sale = 6, Transfer = InternalTransfer }

/// <summary>
/// An asset of the register: what it cost, how it wears down, where it is and who keeps it.
/// </summary>
public class FixedAsset
{
    /// <summary>
    /// -1 until SaveFixedAsset inserts the asset. Any id of 0 or less is saved by insert.
    /// </summary>
    public long Id { get; set; } = -1;
    public string Code { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public DateTime AcquisitionDate { get; set; }
    public double AcquisitionCost { get; set; }
    public double SalvageValue { get; set; }
    public int UsefulLifeMonths { get; set; }
    public DepreciationMethod Method { get; set; }
    public double DecliningFactor { get; set; }
    public DateTime? InServiceDate { get; set; }
    public FixedAssetStatus Status { get; set; }
    public DateTime? DisposalDate { get; set; }
    public double DisposalAmount { get; set; }
    public long LocationId { get; set; }
    /// <summary>
    /// Saved as an empty string when null; the same holds for CustodianName.
    /// </summary>
    public string AreaName { get; set; } = string.Empty;
    public string CustodianName { get; set; } = string.Empty;
    /// <summary>The supplier it was bought from.</summary>
    public long PartnerId { get; set; }
    /// <summary>
    /// Read from the supplier's Company through a left join. It is empty when no supplier matches,
    /// and it is never saved.
    /// </summary>
    public string PartnerName { get; set; } = string.Empty;
    /// <summary>The cost less the depreciation recorded so far; read, never saved.</summary>
    public double BookValue { get; set; }
}

/// <summary>
/// One movement of an asset: where it went from and to, what it was worth and how far its
/// review got.
/// </summary>
public class AssetMovementRow
{
    /// <summary>
    /// Stays -1 until InsertAssetMovement sets it from the generated id.
    /// </summary>
    public long Id { get; set; } = -1;
    public long AssetId { get; set; }
    public AssetMovementKind Kind { get; set; }
    public DateTime Date { get; set; }
    public long FromLocationId { get; set; }
    public string FromArea { get; set; } = string.Empty;
    public string FromCustodian { get; set; } = string.Empty;
    public long ToLocationId { get; set; }
    public string ToArea { get; set; } = string.Empty;
    public string ToCustodian { get; set; } = string.Empty;
    public double Amount { get; set; }
    public string Reason { get; set; } = string.Empty;
    public AssetMovementStatus Status { get; set; }
    public long UserId { get; set; }
    /// <summary>
    /// Stored as given on insert, then overwritten when SetAssetMovementStatus records the
    /// decision, together with ApprovedAt and AppliedAt.
    /// </summary>
    public long ApprovedBy { get; set; }
    public DateTime? ApprovedAt { get; set; }
    public DateTime? AppliedAt { get; set; }
}

public abstract partial class DataProvider
{
    /// <summary>
    /// BookValue is cost less the sum of the depreciation rows. A cost of 1200 with two rows of 100
    /// gives 1000; with no rows COALESCE yields 0 and the value is 1200. The left join keeps assets
    /// whose supplier does not match.
    /// </summary>
    private const string FixedAssetSelect = @"
        SELECT a.ID AS Id, a.Code AS Code, a.Name AS Name, a.AcquisitionDate AS AcquisitionDate, a.AcquisitionCost AS AcquisitionCost,
               a.SalvageValue AS SalvageValue, a.UsefulLifeMonths AS UsefulLifeMonths, a.Method AS Method, a.DecliningFactor AS DecliningFactor,
               a.InServiceDate AS InServiceDate, a.Status AS Status, a.DisposalDate AS DisposalDate, a.DisposalAmount AS DisposalAmount,
               a.LocationID AS LocationId, a.AreaName AS AreaName, a.CustodianName AS CustodianName, a.PartnerID AS PartnerId,
               COALESCE(p.Company, '') AS PartnerName,
               a.AcquisitionCost - COALESCE((SELECT SUM(d.Amount) FROM fixed_asset_depreciation d WHERE d.AssetID = a.ID), 0) AS BookValue
          FROM fixed_assets a
          LEFT JOIN partners p ON p.ID = a.PartnerID";

    /// <summary>
    /// Ordered by code, with the id breaking ties between equal codes.
    /// </summary>
    public List<FixedAsset> GetAllFixedAssets() => ExecuteList<FixedAsset>(FixedAssetSelect + " ORDER BY a.Code, a.ID");

    public FixedAsset GetFixedAssetById(long id) => ExecuteObject<FixedAsset>(FixedAssetSelect + " WHERE a.ID = @id", new DbParam("id", id));

    /// <summary>Inserts a new asset and gives it its id, or updates a saved one; the user is kept as its last editor.</summary>
    public void SaveFixedAsset(FixedAsset asset, long userId)
    {
        // One parameter array serves both the UPDATE and the INSERT; the INSERT leaves @id unused.
        // Names that are null become empty strings, and UpdatedAt takes the local clock.
        var parameters = new[] {
            new DbParam("id", asset.Id), new DbParam("code", asset.Code), new DbParam("name", asset.Name),
            new DbParam("acquisitionDate", asset.AcquisitionDate), new DbParam("cost", asset.AcquisitionCost),
            new DbParam("salvage", asset.SalvageValue), new DbParam("life", asset.UsefulLifeMonths), new DbParam("method", asset.Method),
            new DbParam("factor", asset.DecliningFactor), new DbParam("inService", asset.InServiceDate), new DbParam("status", asset.Status),
            new DbParam("disposalDate", asset.DisposalDate), new DbParam("disposalAmount", asset.DisposalAmount),
            new DbParam("locationId", asset.LocationId), new DbParam("area", asset.AreaName ?? string.Empty),
            new DbParam("custodian", asset.CustodianName ?? string.Empty), new DbParam("partnerId", asset.PartnerId),
            new DbParam("userId", userId), new DbParam("now", DateTime.Now)
        };
        // Only a positive id counts as stored, so the default -1 and 0 both lead to an insert.
        if (asset.Id > 0) {
            ExecuteNonQuery(@"UPDATE fixed_assets SET Code = @code, Name = @name, AcquisitionDate = @acquisitionDate, AcquisitionCost = @cost,
                SalvageValue = @salvage, UsefulLifeMonths = @life, Method = @method, DecliningFactor = @factor, InServiceDate = @inService,
                Status = @status, DisposalDate = @disposalDate, DisposalAmount = @disposalAmount, LocationID = @locationId, AreaName = @area,
                CustodianName = @custodian, PartnerID = @partnerId, UserID = @userId, UpdatedAt = @now WHERE ID = @id", parameters);
            return;
        }

        // Covers the insert and the read of its generated id. Complete is reached only after the
        // id has been read.
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO fixed_assets (Code, Name, AcquisitionDate, AcquisitionCost, SalvageValue, UsefulLifeMonths, Method,
            DecliningFactor, InServiceDate, Status, DisposalDate, DisposalAmount, LocationID, AreaName, CustodianName, PartnerID, UserID, UpdatedAt)
            VALUES (@code, @name, @acquisitionDate, @cost, @salvage, @life, @method, @factor, @inService, @status, @disposalDate,
            @disposalAmount, @locationId, @area, @custodian, @partnerId, @userId, @now)", parameters);
        // Writing the id back means the next save of the same object takes the UPDATE path.
        asset.Id = GetLastAutoId();
        transaction.Complete();
    }

    public void DeleteFixedAsset(long id) => ExecuteNonQuery("DELETE FROM fixed_assets WHERE ID = @id", new DbParam("id", id));

    /// <summary>How many months of depreciation were recorded for the asset.</summary>
    public long GetDepreciationCount(long assetId) =>
        ExecuteScalar<long>("SELECT COUNT(*) FROM fixed_asset_depreciation WHERE AssetID = @id", new DbParam("id", assetId));

    /// <summary>
    /// The aliases match the property names of AssetMovementRow.
    /// </summary>
    private const string AssetMovementColumns = @"ID AS Id, AssetID AS AssetId, Kind, Date, FromLocationID AS FromLocationId, FromArea, FromCustodian,
        ToLocationID AS ToLocationId, ToArea, ToCustodian, Amount, Reason, Status, UserID AS UserId, ApprovedBy, ApprovedAt, AppliedAt";

    /// <summary>Stores a new movement and gives it its id.</summary>
    public void InsertAssetMovement(AssetMovementRow movement)
    {
        // The same pattern as a new asset: insert, then read the generated id, inside one
        // transaction. Null text fields are stored as empty strings.
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery(@"INSERT INTO fixed_asset_movements (AssetID, Kind, Date, FromLocationID, FromArea, FromCustodian, ToLocationID, ToArea,
            ToCustodian, Amount, Reason, Status, UserID, ApprovedBy, ApprovedAt, AppliedAt)
            VALUES (@assetId, @kind, @date, @fromLocation, @fromArea, @fromCustodian, @toLocation, @toArea, @toCustodian, @amount, @reason,
            @status, @userId, @approvedBy, @approvedAt, @appliedAt)",
            new DbParam("assetId", movement.AssetId), new DbParam("kind", movement.Kind), new DbParam("date", movement.Date),
            new DbParam("fromLocation", movement.FromLocationId), new DbParam("fromArea", movement.FromArea ?? string.Empty),
            new DbParam("fromCustodian", movement.FromCustodian ?? string.Empty), new DbParam("toLocation", movement.ToLocationId),
            new DbParam("toArea", movement.ToArea ?? string.Empty), new DbParam("toCustodian", movement.ToCustodian ?? string.Empty),
            new DbParam("amount", movement.Amount), new DbParam("reason", movement.Reason ?? string.Empty), new DbParam("status", movement.Status),
            new DbParam("userId", movement.UserId), new DbParam("approvedBy", movement.ApprovedBy), new DbParam("approvedAt", movement.ApprovedAt),
            new DbParam("appliedAt", movement.AppliedAt));
        movement.Id = GetLastAutoId();
        transaction.Complete();
    }

    /// <summary>
    /// Reads one movement by id with the shared column list.
    /// </summary>
    public AssetMovementRow GetAssetMovement(long id) =>
        ExecuteObject<AssetMovementRow>("SELECT " + AssetMovementColumns + " FROM fixed_asset_movements WHERE ID = @id", new DbParam("id", id));

    /// <summary>Records the decision on a movement: who took it, and when it was applied (null when it was not).</summary>
    public void SetAssetMovementStatus(long id, AssetMovementStatus status, long userId, DateTime? appliedAt) =>
        ExecuteNonQuery("UPDATE fixed_asset_movements SET Status = @status, ApprovedBy = @userId, ApprovedAt = @now, AppliedAt = @appliedAt WHERE ID = @id",
            new DbParam("id", id), new DbParam("status", status), new DbParam("userId", userId), new DbParam("now", DateTime.Now),
            new DbParam("appliedAt", appliedAt));
}
