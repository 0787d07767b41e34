/*
 * JSON data contract for a card-data request: six read-write properties serialized under the
 * camel-case names in their JsonProperty attributes. Nothing here validates or defaults a value,
 * so each property returns exactly what was last assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class CardDataRequest
{
    private string _cardDataTech;
    private List<int> _blocks;
    private string _data;
    private string _sector;
    private string _authKey;
    private string _authKeyType;

    [JsonProperty("cardDataTech")]
    public string CardDataTech
    {
        get
        {
            return _cardDataTech;
        }
        set
        {
            _cardDataTech = value;
        }
    }

    /// <summary>
    /// The setter stores the caller's list reference rather than a copy, so later changes to that
    /// list also appear in what gets serialized.
    /// </summary>
    [JsonProperty("blocks")]
    public List<int> Blocks
    {
        get
        {
            return _blocks;
        }
        set
        {
            _blocks = value;
        }
    }

    [JsonProperty("data")]
    public string Data
    {
        get
        {
            return _data;
        }
        set
        {
            _data = value;
        }
    }

    [JsonProperty("sector")]
    public string Sector
    {
        get
        {
            return _sector;
        }
        set
        {
            _sector = value;
        }
    }

    /// <summary>
    /// AuthKey and AuthKeyType are plain strings, and no format or length check is made on them
    /// here.
    /// </summary>
    [JsonProperty("authKey")]
    public string AuthKey
    {
        get
        {
            return _authKey;
        }
        set
        {
            _authKey = value;
        }
    }

    [JsonProperty("authKeyType")]
    public string AuthKeyType
    {
        get
        {
            return _authKeyType;
        }
        set
        {
            _authKeyType = value;
        }
    }

}
