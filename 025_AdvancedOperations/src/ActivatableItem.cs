/*
 * Plain data object that Newtonsoft.Json reads and writes under the keys "Id", "Name" and
 * "IsActive", each public property passing through to a private backing property.
 */
using Newtonsoft.Json;

internal sealed class ActivatableItem
{
    private string _id { get; set; }

    private string _name { get; set; }

    private bool _isActive { get; set; }

    [JsonProperty("Id")]
    public string Id { get => _id; set => _id = value; }

    [JsonProperty("Name")]
    public string Name { get => _name; set => _name = value; }

    [JsonProperty("IsActive")]
    public bool IsActive { get => _isActive; set => _isActive = value; }
}
