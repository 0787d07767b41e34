/*
 * Maps a JSON object whose AccountingCategories key holds an array of activatable items.
 */
using Newtonsoft.Json;
internal sealed class AccountingCategoriesRecord
{
    [JsonProperty("AccountingCategories")] public ActivatableItem[] AccountingCategories { get; set; }

    public AccountingCategoriesRecord()
    {
    }
}
