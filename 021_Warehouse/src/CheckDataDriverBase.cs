using System.Collections.Generic;

/// <summary>
/// A request sent to an online fiscal service: each carries its kind and check values in CheckData.
/// </summary>
internal abstract class CheckDataDriverBase
{
    public Dictionary<string, object> CheckData { get; set; }
}
