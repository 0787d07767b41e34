/*
 * Stores a printable document template: its kind, definition, HTML, page setup and the scope it
 * applies to. Templates are saved, listed, fetched and deleted through
 * BusinessDomain.DataAccessProvider. GetActive picks the template to print, trying a partner-group
 * match first, then a location match, then the first tenant-wide one.
 */
namespace Warehouse.Business.Documents;

using Warehouse.Business.Documenting;


using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

public class DocTemplate
{
    /// <summary>
    /// Starts at -1 until an id is assigned through Id.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.Id)]
    public long Id { get => this.id; set => this.id = value; }

    [DbColumn(DataField.Kind)]
    public DocumentKind Kind { get; set; } = DocumentKind.SaleReceipt;

    [DbColumn(DataField.Name, 255)]
    public string Name { get; set; } = string.Empty;

    [DbColumn(DataField.Mode)]
    public DocTemplateMode Mode { get; set; }

    [DbColumn(DataField.DataAsXML)]
    public string Definition { get; set; } = string.Empty;

    [DbColumn(DataField.Html)]
    public string Html { get; set; } = string.Empty;

    [DbColumn(DataField.PageSize, 16)]
    public string PageSize { get; set; } = "A4";

    [DbColumn(DataField.Orientation, 16)]
    public string Orientation { get; set; } = "portrait";

    [DbColumn(DataField.Scope)]
    public DocTemplateScope Scope { get; set; }

    [DbColumn(DataField.ScopeId)]
    public long ScopeId { get; set; }

    [DbColumn(DataField.IsActive)]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Stored in the DataAsJSON column, while Definition goes to DataAsXML.
    /// </summary>
    [DbColumn(DataField.DataAsJSON)]
    public string PreviousDefinition { get; set; } = string.Empty;

    [DbColumn(DataField.LastUpdateDate)]
    public DateTime UpdatedAt { get; set; } = DateTime.Now;

    [DbColumn(DataField.UserId)]
    public long UserId { get; set; }

    /// <summary>
    /// Stamps the current time before saving, so UpdatedAt records the commit rather than when the
    /// object was created.
    /// </summary>
    public DocTemplate CommitChanges()
    {
        this.UpdatedAt = DateTime.Now;
        BusinessDomain.DataAccessProvider.AddUpdateDocTemplate(this);
        return this;
    }

    /// <summary>Gets the templates, optionally narrowed to one kind; inactive ones only when asked for.</summary>
    public static LazyListModel<DocTemplate> GetAll(DocumentKind? kind = null, bool includeInactive = false)
    {
        // A missing kind is passed to the provider as -1.
        return BusinessDomain.DataAccessProvider.GetAllDocTemplates<DocTemplate>(kind.HasValue ? (int)kind.Value : -1, includeInactive);
    }

    public static DocTemplate GetById(long templateId)
    {
        return BusinessDomain.DataAccessProvider.GetDocTemplateById<DocTemplate>(templateId);
    }

    /// <summary>
    /// The template to print for a kind where no particular one is asked for — the active one, most specific
    /// scope first.
    /// </summary>
    public static DocTemplate GetActive(DocumentKind kind)
    {
        // Zero ids skip the group and location lookups, so only a tenant-scoped template can be
        // returned.
        return GetActive(kind, 0, 0);
    }

    /// <summary>Same, resolved for one location and the partner's group.</summary>
    public static DocTemplate GetActive(DocumentKind kind, long locationId, long partnerGroupId)
    {
        // Only active templates of this kind are loaded. Example: group 4 and location 2 try a
        // PartnerGroup template with ScopeId 4, then a Location template with ScopeId 2, then the
        // first Tenant template; with none of these, the result is null.
        List<DocTemplate> active = GetAll(kind).ToList();
        DocTemplate template = partnerGroupId > 0 ? active.FirstOrDefault(t => t.Scope == DocTemplateScope.PartnerGroup && t.ScopeId == partnerGroupId) : null;
        if (template == null)
        {
            template = locationId > 0 ? active.FirstOrDefault(t => t.Scope == DocTemplateScope.Location && t.ScopeId == locationId) : null;
            if (template == null)
            {
                template = active.FirstOrDefault(t => t.Scope == DocTemplateScope.Tenant);
            }
        }

        return template;
    }

    /// <summary>
    /// Removes the template by id directly; no permission is asked for first.
    /// </summary>
    public static void Delete(long templateId)
    {
        BusinessDomain.DataAccessProvider.DeleteDocTemplate(templateId);
    }
}
