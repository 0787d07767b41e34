/*
 * JSON-mapped pair of a numeric identifier and a currency string, serialized under the keys id and
 * currency.
 */
using Newtonsoft.Json;

internal sealed class CurrencyInfo
{
    [JsonProperty("id")]
    public long Id
    {
        get { return id; }
        set { id = value; }
    }

    [JsonProperty("currency")]
    public string Currency
    {
        get { return currency; }
        set { currency = value; }
    }

    private long id;
    private string currency;
}
