using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The label templates and the symbols (pictures) printed on labels.</summary>
public abstract partial class DataProvider
{
    public void AddUpdateLabelSymbol(object symbol) => SaveEntity("label_symbols", symbol);
    public LazyListModel<T> GetAllLabelSymbols<T>() => GetEntities<T>("label_symbols", orderBy: "Name, ID");
    public T GetLabelSymbol<T>(long id) => GetEntityById<T>("label_symbols", id);
    public void DeleteLabelSymbol(long id) => DeleteEntity("label_symbols", id);

    public void AddUpdateLabelTemplate(object template) => SaveEntity("label_templates", template);
    /// <summary>The active templates, or all of them with <paramref name="includeInactive"/>.</summary>
    public LazyListModel<T> GetAllLabelTemplates<T>(bool includeInactive) =>
        GetEntities<T>("label_templates", includeInactive ? null : "IsActive = 1", "Name, ID");
    public T GetLabelTemplateById<T>(long id) => GetEntityById<T>("label_templates", id);
    public void DeleteLabelTemplate(long id) => DeleteEntity("label_templates", id);
}
