/*
 * JSON shape of a company folio; ToString gives "North - Main" for CompanyName "North", FolioName
 * "Main", and just "North" when FolioName is blank.
 */
using Newtonsoft.Json;

internal sealed class CompanyFolio
{
    [JsonProperty("company_name")]
    public string CompanyName { get; set; }

    [JsonProperty("folio_id")]
    public string FolioId { get; set; }

    [JsonProperty("folio_name")]
    public string FolioName { get; set; }

    public override string ToString() => CompanyName + (string.IsNullOrWhiteSpace(FolioName) ? string.Empty : $" - {FolioName}");
}
