/*
 * Carries an array of IdentifiedRecord values that Newtonsoft.Json maps to and from the JSON key
 * "Outlets", storing whatever array is assigned, null included.
 */
using Newtonsoft.Json;

using BusinessDomain9=Warehouse.Business.BusinessDomain;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Business;

internal sealed class OutletsHolder
{
    private IdentifiedRecord[] outlets;

    public OutletsHolder()
    {
    }

    [JsonProperty("Outlets")]
    public IdentifiedRecord[] Outlets
    {
        get
        {
            return outlets;
        }
        set
        {
            outlets = value;
        }
    }
}
