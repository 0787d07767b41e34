/*
 * Holds the ItemInfo array read from a JSON object's "Spaces" property.
 */
using Newtonsoft.Json;

class SpaceListHolder
{
    [JsonProperty ("Spaces")]
    public ItemInfo [] Spaces { get;set;}

}
