/*
 * JSON-mapped lookup entry holding a string id, a display name and an active flag, serialized
 * under the keys Id, Name and IsActive.
 */
using Newtonsoft.Json;

internal sealed class LookupItem
{
    [JsonProperty("Id")]
    public string Id
    {
        get { return id; }
        set { id = value; }
    }

    [JsonProperty("Name")]
    public string Name
    {
        get { return name; }
        set { name = value; }
    }

    [JsonProperty("IsActive")]
    public bool IsActive
    {
        get { return isActive; }
        set { isActive = value; }
    }

    private string id;
    private string name;
    private bool isActive;
}
