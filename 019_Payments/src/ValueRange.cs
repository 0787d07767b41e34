/*
 * JSON data contract for a range with min and max bounds and an optional list of allowed values.
 * Nothing checks that min is at most max or that the listed values fall inside the range; unset
 * bounds read 0 and the list reads null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

internal sealed class ValueRange
{
    private int _min;
    private int _max;
    private List<int> _listOfPossibleValues;

    [JsonProperty("min")]
    public int Minimum
    {
        get
        {
            return _min;
        }
        set
        {
            _min = value;
        }
    }

    [JsonProperty("max")]
    public int Maximum
    {
        get
        {
            return _max;
        }
        set
        {
            _max = value;
        }
    }

    [JsonProperty("listOfPossibleValues")]
    public List<int> PossibleValues
    {
        get
        {
            return _listOfPossibleValues;
        }
        set
        {
            _listOfPossibleValues = value;
        }
    }
}
