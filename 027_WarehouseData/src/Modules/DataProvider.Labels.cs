using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The label templates and symbols (Warehouse.Business.Labels).</summary>
public abstract partial class DataProvider
{
    public void AddUpdateLabelTemplate<T>(T template) => SaveEntity("label_templates", template);

    /// <summary>The templates by name; the inactive ones only when asked for.</summary>
    public LazyListModel<T> GetAllLabelTemplates<T>(bool includeInactive) =>
        GetEntities<T>("label_templates", "@inactive = 1 OR IsActive = 1", "Name, ID", new DbParam("inactive", includeInactive ? 1 : 0));

    public T GetLabelTemplateById<T>(long id) => GetEntityById<T>("label_templates", id);

    public void DeleteLabelTemplate(long id) => DeleteEntity("label_templates", id);

    public void AddUpdateLabelSymbol<T>(T symbol) => SaveEntity("label_symbols", symbol);

    public LazyListModel<T> GetAllLabelSymbols<T>() => GetEntities<T>("label_symbols", null, "Name, ID");

    public T GetLabelSymbol<T>(long id) => GetEntityById<T>("label_symbols", id);

    public void DeleteLabelSymbol(long id) => DeleteEntity("label_symbols", id);
}
