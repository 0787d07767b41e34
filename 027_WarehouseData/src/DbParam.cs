using System.Data;

namespace Warehouse.Data;

/// <summary>
/// One named value handed to a command; the providers turn it into a command parameter.
/// </summary>
public class DbParam
{
    public string ParameterName { get; set; }
    public object Value { get; set; }
    public ParameterDirection Direction { get; set; } = ParameterDirection.Input;

    public DbParam(string parameterName, object value)
    {
        ParameterName = parameterName;
        Value = value;
    }
}
