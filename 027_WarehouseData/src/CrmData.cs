using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>
/// Customer relations: pipelines with their stages, lost reasons, partners' contacts,
/// opportunities with the history of their stages, and activities.
/// </summary>
public abstract partial class DataProvider
{
    public void AddUpdateCrmPipeline(object pipeline) => SaveEntity("crm_pipelines", pipeline);
    public LazyListModel<T> GetAllCrmPipelines<T>() => GetEntities<T>("crm_pipelines", orderBy: "Code, ID");
    public DeletePermission CanDeleteCrmPipeline(long id) => DeletePermissionByReferences(id, "crm_stages.PipelineId", "crm_opportunities.PipelineId");
    public void DeleteCrmPipeline(long id) => DeleteEntity("crm_pipelines", id);

    public void AddUpdateCrmStage(object stage) => SaveEntity("crm_stages", stage);
    public LazyListModel<T> GetAllCrmStages<T>() => GetEntities<T>("crm_stages", orderBy: "PipelineId, Ordinal, ID");
    public DeletePermission CanDeleteCrmStage(long id) =>
        DeletePermissionByReferences(id, "crm_opportunities.StageId", "crm_stage_changes.FromStageId", "crm_stage_changes.ToStageId");
    public void DeleteCrmStage(long id) => DeleteEntity("crm_stages", id);

    public void AddUpdateCrmLostReason(object reason) => SaveEntity("crm_lost_reasons", reason);
    public LazyListModel<T> GetAllCrmLostReasons<T>() => GetEntities<T>("crm_lost_reasons", orderBy: "Name, ID");
    public DeletePermission CanDeleteCrmLostReason(long id) => DeletePermissionByReferences(id, "crm_opportunities.LostReasonId");
    public void DeleteCrmLostReason(long id) => DeleteEntity("crm_lost_reasons", id);

    public void AddUpdateCrmContact(object contact) => SaveEntity("crm_contacts", contact);
    public LazyListModel<T> GetAllCrmContacts<T>() => GetEntities<T>("crm_contacts", orderBy: "Name, ID");
    public DeletePermission CanDeleteCrmContact(long id) => DeletePermissionByReferences(id, "crm_opportunities.ContactId");
    public void DeleteCrmContact(long id) => DeleteEntity("crm_contacts", id);

    public void AddUpdateCrmOpportunity(object opportunity) => SaveEntity("crm_opportunities", opportunity);
    public LazyListModel<T> GetAllCrmOpportunities<T>() => GetEntities<T>("crm_opportunities", orderBy: "CreatedAt DESC, ID DESC");

    /// <summary>
    /// The opportunities of the owner and the pipeline (each when above 0) created in the inclusive
    /// range of days (each end when given); the closed ones only with <paramref name="includeClosed"/>.
    /// </summary>
    public LazyListModel<T> FindCrmOpportunities<T>(long ownerUserId, long pipelineId, DateTime? from, DateTime? to, bool includeClosed) =>
        GetEntities<T>("crm_opportunities",
            "(@owner <= 0 OR OwnerUserId = @owner) AND (@pipeline <= 0 OR PipelineId = @pipeline) AND (@from IS NULL OR CreatedAt >= @from)" +
            " AND (@next IS NULL OR CreatedAt < @next) AND (@closed = 1 OR Status = 0)", "CreatedAt DESC, ID DESC",
            new DbParam("owner", ownerUserId), new DbParam("pipeline", pipelineId), new DbParam("from", from?.Date),
            new DbParam("next", to?.Date.AddDays(1)), new DbParam("closed", includeClosed ? 1 : 0));

    public T GetCrmOpportunityById<T>(long id) => GetEntityById<T>("crm_opportunities", id);
    public T GetCrmOpportunityByOfferAcct<T>(long offerAcct) => GetEntity<T>("crm_opportunities", "OfferAcct = @acct", new DbParam("acct", offerAcct));
    public T GetCrmOpportunityBySalesOrderAcct<T>(long salesOrderAcct) =>
        GetEntity<T>("crm_opportunities", "SalesOrderAcct = @acct", new DbParam("acct", salesOrderAcct));
    public DeletePermission CanDeleteCrmOpportunity(long id) => DeletePermissionByReferences(id, "crm_activities.OpportunityId");

    /// <summary>Deletes the opportunity with the history of its stages.</summary>
    public void DeleteCrmOpportunity(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM crm_stage_changes WHERE OpportunityId = @id", new DbParam("id", id));
        DeleteEntity("crm_opportunities", id);
        transaction.Complete();
    }

    public void AddCrmStageChange(object change) => InsertEntity("crm_stage_changes", change);
    public LazyListModel<T> GetCrmStageChanges<T>(long opportunityId) =>
        GetEntities<T>("crm_stage_changes", "OpportunityId = @opportunity", "ChangedAt, ID", new DbParam("opportunity", opportunityId));

    /// <summary>The last stage change of each opportunity.</summary>
    public LazyListModel<T> GetLatestCrmStageChanges<T>() =>
        GetEntities<T>("crm_stage_changes", "ID IN (SELECT MAX(ID) FROM crm_stage_changes GROUP BY OpportunityId)", "OpportunityId");

    public void AddUpdateCrmActivity(object activity) => SaveEntity("crm_activities", activity);
    public LazyListModel<T> GetAllCrmActivities<T>() => GetEntities<T>("crm_activities", orderBy: "DueDate, ID");
    public LazyListModel<T> GetOpenCrmActivities<T>() => GetEntities<T>("crm_activities", "CompletedAt IS NULL", "DueDate, ID");
    public void DeleteCrmActivity(long id) => DeleteEntity("crm_activities", id);
}
