using System.Reflection;

namespace Warehouse.Data;

/// <summary>The name of the column a field is shown under in a table of rows (a change history's).</summary>
[AttributeUsage(AttributeTargets.Field)]
public class ColumnNameAttribute : Attribute
{
    public ColumnNameAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}

public static class EnumAttributeExtensions
{
    /// <summary>The attribute of the type the enum's member is marked with, or null.</summary>
    public static T GetAttribute<T>(this Enum value) where T : Attribute =>
        value.GetType().GetField(value.ToString())?.GetCustomAttribute<T>();
}
