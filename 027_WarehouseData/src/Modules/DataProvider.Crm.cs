using Warehouse.Data.Model;

namespace Warehouse.Data;

/// <summary>The CRM's pipelines, stages, lost reasons, contacts, opportunities, their stage history and activities.</summary>
public abstract partial class DataProvider
{
    private static readonly ModuleRowTable crmPipelines = new("crm_pipelines", "Code", "Name", "IsActive");
    private static readonly ModuleRowTable crmStages = new("crm_stages", "PipelineID=PipelineId", "Name", "Ordinal", "Probability", "IsWon", "IsLost");
    private static readonly ModuleRowTable crmLostReasons = new("crm_lost_reasons", "Name", "IsActive");
    private static readonly ModuleRowTable crmContacts = new("crm_contacts", "PartnerID=PartnerId", "Name", "Role=Position", "Email", "Phone",
        "IsPrimary", "Note", "IsActive");
    private static readonly ModuleRowTable crmOpportunities = new("crm_opportunities", "Code", "Title", "PartnerID=PartnerId", "ContactID=ContactId",
        "PipelineID=PipelineId", "StageID=StageId", "Amount", "Probability", "ExpectedClose", "OwnerUserID=OwnerUserId", "Status", "Source",
        "OfferAcct", "SalesOrderAcct", "SaleAcct", "LeadCompany", "LeadName", "LeadPhone", "LeadEmail", "Note", "LostReason",
        "LostReasonID=LostReasonId", "CreatedAt", "ClosedAt");
    private static readonly ModuleRowTable crmStageChanges = new("crm_stage_changes", "OpportunityID=OpportunityId", "FromStageID=FromStageId",
        "ToStageID=ToStageId", "Status", "ChangedAt", "ChangedBy");
    private static readonly ModuleRowTable crmActivities = new("crm_activities", "OpportunityID=OpportunityId", "PartnerID=PartnerId", "Type",
        "Subject", "DueDate", "CompletedAt", "OwnerUserID=OwnerUserId", "Note");

    public void AddUpdateCrmPipeline(object pipeline) => crmPipelines.Save(this, pipeline);
    public LazyListModel<T> GetAllCrmPipelines<T>() => LazyList<T>(crmPipelines.Select(orderBy: "Code, ID"));
    /// <summary>A pipeline with stages or opportunities stays.</summary>
    public DeletePermission CanDeleteCrmPipeline(long id) => RestrictedWhenUsed(
        "SELECT (SELECT COUNT(*) FROM crm_stages WHERE PipelineID = @id) + (SELECT COUNT(*) FROM crm_opportunities WHERE PipelineID = @id)", id);
    public void DeleteCrmPipeline(long id) => crmPipelines.Delete(this, id);

    public void AddUpdateCrmStage(object stage) => crmStages.Save(this, stage);
    public LazyListModel<T> GetAllCrmStages<T>() => LazyList<T>(crmStages.Select(orderBy: "PipelineID, Ordinal, ID"));
    public DeletePermission CanDeleteCrmStage(long id) => RestrictedWhenUsed(
        "SELECT COUNT(*) FROM crm_opportunities WHERE StageID = @id", id);
    public void DeleteCrmStage(long id) => crmStages.Delete(this, id);

    public void AddUpdateCrmLostReason(object reason) => crmLostReasons.Save(this, reason);
    public LazyListModel<T> GetAllCrmLostReasons<T>() => LazyList<T>(crmLostReasons.Select(orderBy: "Name, ID"));
    public DeletePermission CanDeleteCrmLostReason(long id) => RestrictedWhenUsed(
        "SELECT COUNT(*) FROM crm_opportunities WHERE LostReasonID = @id", id);
    public void DeleteCrmLostReason(long id) => crmLostReasons.Delete(this, id);

    public void AddUpdateCrmContact(object contact) => crmContacts.Save(this, contact);
    public LazyListModel<T> GetAllCrmContacts<T>() => LazyList<T>(crmContacts.Select(orderBy: "Name, ID"));
    public DeletePermission CanDeleteCrmContact(long id) => RestrictedWhenUsed(
        "SELECT COUNT(*) FROM crm_opportunities WHERE ContactID = @id", id);
    public void DeleteCrmContact(long id) => crmContacts.Delete(this, id);

    public void AddUpdateCrmOpportunity(object opportunity) => crmOpportunities.Save(this, opportunity);
    public LazyListModel<T> GetAllCrmOpportunities<T>() => LazyList<T>(crmOpportunities.Select());

    /// <summary>
    /// The opportunities of an owner and a pipeline (any, when not positive) created within the
    /// dates (open ends when null); closed ones only when asked for.
    /// </summary>
    public LazyListModel<T> FindCrmOpportunities<T>(long ownerUserId, long pipelineId, DateTime? from, DateTime? to, bool includeClosed) =>
        LazyList<T>(crmOpportunities.Select("(@owner <= 0 OR OwnerUserID = @owner) AND (@pipeline <= 0 OR PipelineID = @pipeline)" +
                " AND (@from IS NULL OR CreatedAt >= @from) AND (@to IS NULL OR CreatedAt <= @to) AND (@closed = 1 OR Status = 0)"),
            new DbParam("owner", ownerUserId), new DbParam("pipeline", pipelineId), new DbParam("from", from), new DbParam("to", to),
            new DbParam("closed", includeClosed ? 1 : 0));

    public T GetCrmOpportunityById<T>(long id) => ExecuteObject<T>(crmOpportunities.Select("ID = @id"), new DbParam("id", id));
    public T GetCrmOpportunityByOfferAcct<T>(long offerAcct) =>
        ExecuteObject<T>(crmOpportunities.Select("OfferAcct = @acct"), new DbParam("acct", offerAcct));
    public T GetCrmOpportunityBySalesOrderAcct<T>(long salesOrderAcct) =>
        ExecuteObject<T>(crmOpportunities.Select("SalesOrderAcct = @acct"), new DbParam("acct", salesOrderAcct));
    /// <summary>An opportunity with activities stays.</summary>
    public DeletePermission CanDeleteCrmOpportunity(long id) => RestrictedWhenUsed(
        "SELECT COUNT(*) FROM crm_activities WHERE OpportunityID = @id", id);

    /// <summary>Deletes the opportunity with its stage history.</summary>
    public void DeleteCrmOpportunity(long id)
    {
        using var transaction = new DbTransaction(this);
        ExecuteNonQuery("DELETE FROM crm_stage_changes WHERE OpportunityID = @id", new DbParam("id", id));
        crmOpportunities.Delete(this, id);
        transaction.Complete();
    }

    /// <summary>Appends the record to the history, as a new row each time.</summary>
    public void AddCrmStageChange(object change) => crmStageChanges.Save(this, change, true);
    public LazyListModel<T> GetCrmStageChanges<T>(long opportunityId) =>
        LazyList<T>(crmStageChanges.Select("OpportunityID = @id", "ChangedAt, ID"), new DbParam("id", opportunityId));
    /// <summary>The most recent stage change of each opportunity.</summary>
    public LazyListModel<T> GetLatestCrmStageChanges<T>() => LazyList<T>(crmStageChanges.Select(
        "ID IN (SELECT MAX(ID) FROM crm_stage_changes GROUP BY OpportunityID)", "OpportunityID"));

    public void AddUpdateCrmActivity(object activity) => crmActivities.Save(this, activity);
    public LazyListModel<T> GetAllCrmActivities<T>() => LazyList<T>(crmActivities.Select(orderBy: "DueDate, ID"));
    public LazyListModel<T> GetOpenCrmActivities<T>() => LazyList<T>(crmActivities.Select("CompletedAt IS NULL", "DueDate, ID"));
    public void DeleteCrmActivity(long id) => crmActivities.Delete(this, id);
}
