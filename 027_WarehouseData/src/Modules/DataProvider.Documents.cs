using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The printable document templates (Warehouse.Business.Documents.DocTemplate).</summary>
public abstract partial class DataProvider
{
    public void AddUpdateDocTemplate<T>(T template) => SaveEntity("doc_templates", template);

    /// <summary>The templates of one kind, or of every kind with -1; the inactive ones only when asked for.</summary>
    public LazyListModel<T> GetAllDocTemplates<T>(int kind, bool includeInactive) =>
        GetEntities<T>("doc_templates", "(@kind = -1 OR Kind = @kind) AND (@inactive = 1 OR IsActive = 1)", "ID",
            new DbParam("kind", kind), new DbParam("inactive", includeInactive ? 1 : 0));

    public T GetDocTemplateById<T>(long id) => GetEntityById<T>("doc_templates", id);

    public void DeleteDocTemplate(long id) => DeleteEntity("doc_templates", id);
}
