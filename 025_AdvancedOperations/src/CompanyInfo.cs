/*
 * Holds a company's identifier, name, VAT number, registration number and address, which Json.NET
 * maps to the JSON keys named in each attribute.
 */
using Newtonsoft.Json;

internal sealed class CompanyInfo
{
    [JsonProperty("IdCompany")]
    public string IdCompany { get; set; }

    [JsonProperty("Company")]
    public string CompanyName { get; set; }

    [JsonProperty("VATNum")]
    public string VatNumber { get; set; }

    [JsonProperty("EIK")]
    public string CompanyRegistrationNumber { get; set; }

    [JsonProperty("Address")]
    public string Address { get; set; }
}
