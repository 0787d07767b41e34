/*
 * Mutable holder for a payment amount made of a type, a currency code and an integer amount, each
 * serialized by Newtonsoft.Json under a lower-case JSON property name.
 */
using Newtonsoft.Json;

internal sealed class PaymentAmount
{
    private string type;
    private string currencyCode;
    private int amount;

    [JsonProperty("type")]
    public string Type
    {
        get{ return type; }
        set{ type = value; }
    }
    
    [JsonProperty("currencyCode")]
    public string CurrencyCode
    {
        get{ return currencyCode; }
        set{ currencyCode = value; }
    }
    
    [JsonProperty("amount")]
    public int Amount 
    {
        get{ return amount; }
        set{ amount = value; }
    }
}
