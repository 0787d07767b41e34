/*
 * Turns a sale into a receipt object for JSON: the constructor reads the sale's id, location and
 * detail timestamps and fills the properties, and Newtonsoft.Json writes them under the names in
 * their JsonProperty attributes. The constructor never sets DiscountCode or Note, so they stay
 * null unless a caller assigns them.
 */
using Newtonsoft.Json;
using System.Globalization;
using System.Linq;
using Warehouse.Business.Entities;

internal sealed class SaleReceiptPayload
{
    private string discountCode;
    private string receiptId;
    private string locationName;
    private string country;
    private string timeSpent;
    private string note;
    private string storeType;
    public SaleReceiptPayload(Warehouse.Business.Operations.Sale sale)
    {
        // Invariant culture keeps the id's digits the same whatever the machine's locale.
        this.ReceiptId = ((Warehouse.Business.Operations.Operation)sale).Id.ToString(CultureInfo.InvariantCulture);
        // If the cache has no location for this id, or its name is null, the field becomes an
        // empty string rather than null.
        this.LocationName = Location.Cache.GetById(((Warehouse.Business.Operations.Operation)sale).LocationId)?.Name ?? string.Empty;
        this.Country = StringDecoder.Decode(-56740969);
        // Takes the latest timestamp across all of the sale's details, formats it, then appends a
        // fixed suffix. A sale with no details makes Max throw, so at least one detail is
        // required.
        this.TimeSpent = (from id in ((Warehouse.Business.Operations.Operation<Warehouse.Business.Operations.SaleDetail>)sale).Details
		select ((Warehouse.Business.Operations.OperationDetail)id).TimeStamp).Max().ToString(StringDecoder.Decode(-56751013)) + StringDecoder.Decode(-56750941);
        this.StoreType = StringDecoder.Decode(-56750454);
    }

    [JsonProperty("discountCode")]
    public string DiscountCode
    {
        get
        {
            return this.discountCode;
        }
        set
        {
            this.discountCode = value;
        }
    }

    [JsonProperty("receiptId")]
    public string ReceiptId
    {
        get
        {
            return this.receiptId;
        }
        set
        {
            this.receiptId = value;
        }
    }

    /// <summary>
    /// The JSON key is "location", not the property name.
    /// </summary>
    [JsonProperty("location")]
    public string LocationName
    {
        get
        {
            return this.locationName;
        }
        set
        {
            this.locationName = value;
        }
    }

    [JsonProperty("country")]
    public string Country
    {
        get
        {
            return this.country;
        }
        set
        {
            this.country = value;
        }
    }

    [JsonProperty("timeSpent")]
    public string TimeSpent
    {
        get
        {
            return this.timeSpent;
        }
        set
        {
            this.timeSpent = value;
        }
    }

    [JsonProperty("note")]
    public string Note
    {
        get
        {
            return this.note;
        }
        set
        {
            this.note = value;
        }
    }

    [JsonProperty("storeType")]
    public string StoreType
    {
        get
        {
            return this.storeType;
        }
        set
        {
            this.storeType = value;
        }
    }
}
