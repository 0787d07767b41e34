namespace Warehouse.Data;

/// <summary>The slip numbers that group the open lines of a restaurant order.</summary>
public abstract partial class DataProvider
{
    /// <summary>The slip number of the customer's open order at the table taken by the waiter, or null when there is none.</summary>
    public string GetFirstRestaurantOrderId(int partnerId, int locationId, int operatorId) =>
        ExecuteScalar<string>(@"SELECT OrderId FROM operationstemp
            WHERE OperType = @type AND Acct <= 0 AND PartnerID = @partner AND ObjectID = @location AND OperatorID = @operator
              AND OrderId IS NOT NULL AND OrderId <> '' ORDER BY ID",
            new DbParam("type", OperationType.RestaurantOrder), new DbParam("partner", partnerId), new DbParam("location", locationId),
            new DbParam("operator", operatorId));

    /// <summary>
    /// The next slip number: one more than the last one given, counted in the configuration. The
    /// count moves only from the value read, so two stations never get the same number.
    /// </summary>
    public string GenerateNewRestaurantOrderId()
    {
        const string key = "LastRestaurantOrderId";
        while (true) {
            string last = GetConfigurationByKey(key);
            long.TryParse(last, out long number);
            string next = (number + 1).ToString(System.Globalization.CultureInfo.InvariantCulture);
            if (last == null) {
                SetConfiguration(key, null, next);
                return next;
            }
            if (ExecuteNonQuery("UPDATE configuration SET Value = @next WHERE `Key` = @key AND UserID = -1 AND Value = @last",
                    new DbParam("next", next), new DbParam("key", key), new DbParam("last", last)) > 0)
                return next;
        }
    }
}
