/*
 * Defines four stored CRM records: pipelines, the ordered stages of a pipeline, reasons a deal was
 * lost, and contacts at a partner. DbColumn attributes map each record to database columns. Every
 * read and write goes through BusinessDomain.DataAccessProvider. Each class follows one pattern:
 * CommitChanges passes the instance to an add-or-update call and returns it, GetAll returns a lazy
 * list, and RequestDelete asks for a permission before Delete removes a record by id. Stages point
 * to their pipeline by PipelineId and contacts to their partner by PartnerId. Stage alone adds
 * logic of its own, choosing a won stage.
 */
namespace Warehouse.Business.Crm;

using System.Linq;
using Warehouse.Data;
using Warehouse.Data.Model;

/// <summary>
/// The process a deal goes through, made of stages.
/// </summary>
public class Pipeline
{
    /// <summary>
    /// Starts at -1, so a newly constructed pipeline has no positive id until one is assigned
    /// through Id.
    /// </summary>
    private long id = -1;

    [DbColumn(DataField.Id)]
    public long Id { get => this.id; set => this.id = value; }

    [DbColumn(DataField.Code, 50)]
    public string Code { get; set; } = string.Empty;

    [DbColumn(DataField.Name, 255)]
    public string Name { get; set; } = string.Empty;

    [DbColumn(DataField.IsActive)]
    public bool IsActive { get; set; } = true;

    /// <summary>
    /// Hands this pipeline to the provider's add-or-update call and returns the same instance, so
    /// saving can be chained after setting properties.
    /// </summary>
    public Pipeline CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateCrmPipeline(this);
        return this;
    }

    public static LazyListModel<Pipeline> GetAll()
    {
        return BusinessDomain.DataAccessProvider.GetAllCrmPipelines<Pipeline>();
    }

    /// <summary>
    /// Only asks the provider whether this id may be deleted and returns its answer; nothing is
    /// removed until Delete is called.
    /// </summary>
    public static DeletePermission RequestDelete(long id)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteCrmPipeline(id);
    }

    public static void Delete(long id)
    {
        BusinessDomain.DataAccessProvider.DeleteCrmPipeline(id);
    }
}

/// <summary>
/// One step of a pipeline, in order.
/// </summary>
public class Stage
{
    private long id = -1;

    [DbColumn(DataField.Id)]
    public long Id { get => this.id; set => this.id = value; }

    [DbColumn(DataField.PipelineId)]
    public long PipelineId { get; set; }

    [DbColumn(DataField.Name, 255)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Position of the stage within its pipeline; WonStageOf sorts won stages by it in ascending
    /// order, so the lowest ordinal wins.
    /// </summary>
    [DbColumn(DataField.Ordinal)]
    public int Ordinal { get; set; }

    [DbColumn(DataField.Probability)]
    public double Probability { get; set; }

    /// <summary>
    /// WonStageOf picks stages by this flag alone; IsLost plays no part there.
    /// </summary>
    [DbColumn(DataField.IsWon)]
    public bool IsWon { get; set; }

    [DbColumn(DataField.IsLost)]
    public bool IsLost { get; set; }

    public Stage CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateCrmStage(this);
        return this;
    }

    public static LazyListModel<Stage> GetAll()
    {
        return BusinessDomain.DataAccessProvider.GetAllCrmStages<Stage>();
    }

    /// <summary>The first won stage of a pipeline, or of any pipeline when it has none.</summary>
    public static Stage WonStageOf(long pipelineId)
    {
        // Loads every stage of every pipeline, then filters to won stages and sorts by Ordinal in
        // memory, so the pipeline filter below runs on the full won list.
        var won = GetAll().Where(stage => stage.IsWon).OrderBy(stage => stage.Ordinal).ToList();
        // Example: won stages (pipeline 1, ordinal 5) and (pipeline 2, ordinal 3) sort with
        // pipeline 2 first. Asking for pipeline 1 returns its own stage, and asking for pipeline 7
        // falls back to pipeline 2's stage. With no won stages anywhere, the result is null.
        return won.FirstOrDefault(stage => stage.PipelineId == pipelineId) ?? won.FirstOrDefault();
    }

    public static DeletePermission RequestDelete(long id)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteCrmStage(id);
    }

    public static void Delete(long id)
    {
        BusinessDomain.DataAccessProvider.DeleteCrmStage(id);
    }
}

/// <summary>
/// Why a deal was lost.
/// </summary>
public class LostReason
{
    private long id = -1;

    [DbColumn(DataField.Id)]
    public long Id { get => this.id; set => this.id = value; }

    [DbColumn(DataField.Name, 255)]
    public string Name { get; set; } = string.Empty;

    [DbColumn(DataField.IsActive)]
    public bool IsActive { get; set; } = true;

    public LostReason CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateCrmLostReason(this);
        return this;
    }

    public static LazyListModel<LostReason> GetAll()
    {
        return BusinessDomain.DataAccessProvider.GetAllCrmLostReasons<LostReason>();
    }

    public static DeletePermission RequestDelete(long id)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteCrmLostReason(id);
    }

    public static void Delete(long id)
    {
        BusinessDomain.DataAccessProvider.DeleteCrmLostReason(id);
    }
}

/// <summary>
/// A person at a partner.
/// </summary>
public class Contact
{
    private long id = -1;

    [DbColumn(DataField.Id)]
    public long Id { get => this.id; set => this.id = value; }

    [DbColumn(DataField.PartnerId)]
    public long PartnerId { get; set; }

    [DbColumn(DataField.Name, 255)]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// The Position property is stored in the Role column.
    /// </summary>
    [DbColumn(DataField.Role, 255)]
    public string Position { get; set; }

    [DbColumn(DataField.Email, 255)]
    public string Email { get; set; }

    [DbColumn(DataField.Phone1, 50)]
    public string Phone { get; set; }

    [DbColumn(DataField.IsPrimary)]
    public bool IsPrimary { get; set; }

    [DbColumn(DataField.Note, 1000)]
    public string Note { get; set; }

    [DbColumn(DataField.IsActive)]
    public bool IsActive { get; set; } = true;

    public Contact CommitChanges()
    {
        BusinessDomain.DataAccessProvider.AddUpdateCrmContact(this);
        return this;
    }

    public static LazyListModel<Contact> GetAll()
    {
        return BusinessDomain.DataAccessProvider.GetAllCrmContacts<Contact>();
    }

    public static DeletePermission RequestDelete(long id)
    {
        return BusinessDomain.DataAccessProvider.CanDeleteCrmContact(id);
    }

    public static void Delete(long id)
    {
        BusinessDomain.DataAccessProvider.DeleteCrmContact(id);
    }
}
