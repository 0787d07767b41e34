namespace Warehouse.Data;

/// <summary>
/// Production from work orders: the lots a production gave.
/// </summary>
public abstract partial class DataProvider
{
    /// <summary>Gives the lot the serial, when it has none yet.</summary>
    public void SetLotSerialIfEmpty(long lotId, string serial) =>
        ExecuteNonQuery("UPDATE lots SET SerialNumber = @serial WHERE ID = @id AND (SerialNumber IS NULL OR SerialNumber = '')",
            new DbParam("id", lotId), new DbParam("serial", serial));

    /// <summary>How the goods' stock is valued, as the configuration sets it; by average price when it does not.</summary>
    public ItemsManagementType GetItemsManagementType() =>
        Enum.TryParse(GetConfigurationByKey("ItemsManagementType"), out ItemsManagementType type) ? type : ItemsManagementType.AveragePrice;
}
