using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The types of cash book entries.</summary>
public abstract partial class DataProvider
{
    public void AddUpdateCashbookType(object type) => SaveEntity("cashbooktypes", type);
    /// <summary>The cash book keeps no entries of its own in this schema, so every type may go.</summary>
    public DeletePermission CanDeleteCashbookType(long id) => DeletePermission.Allowed;
    public void DeleteCashbookType(long id) => DeleteEntity("cashbooktypes", id);
    public LazyListModel<T> GetAllCashbookTypes<T>() => GetEntities<T>("cashbooktypes", orderBy: "Name, ID");
    /// <summary>The types of the base type.</summary>
    public LazyListModel<T> GetAllCashbookTypesByParentType<T>(long baseType) =>
        GetEntities<T>("cashbooktypes", "BaseType = @type", "Name, ID", new DbParam("type", baseType));
    public T GetCashbookTypesById<T>(long id) => GetEntityById<T>("cashbooktypes", id);
    /// <summary>The type with the name, in either of its languages.</summary>
    public T GetCashbookTypesByName<T>(string name) =>
        GetEntity<T>("cashbooktypes", "Name = @name OR Name2 = @name", new DbParam("name", name));
}
