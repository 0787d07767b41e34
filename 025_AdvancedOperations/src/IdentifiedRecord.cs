/*
 * JSON record carrying an identifier, a name and an active flag, each bound to its same-named key.
 */
using Newtonsoft.Json;
internal sealed class IdentifiedRecord
{
    [JsonProperty("Id")] public string Id { get; set; }
    [JsonProperty("Name")] public string Name { get; set; }
    [JsonProperty("IsActive")] public bool IsActive { get; set; }

    public IdentifiedRecord()
    {
    }

}
