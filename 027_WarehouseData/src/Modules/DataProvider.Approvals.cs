namespace Warehouse.Data;

/// <summary>
/// A rule that says which documents of a type need approval: those whose amount reaches the
/// threshold, through its steps in order.
/// </summary>
public class ApprovalDefinition
{
    public long Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public string TargetType { get; set; } = string.Empty;
    public double Threshold { get; set; }
    public bool IsActive { get; set; } = true;
    public List<ApprovalStep> Steps { get; set; } = new();
}

/// <summary>One step of a rule: who may decide it, by person or by access level.</summary>
public class ApprovalStep
{
    public long Id { get; set; }
    public long DefinitionId { get; set; }
    public int Sequence { get; set; }
    public string Name { get; set; } = string.Empty;
    public bool IsActive { get; set; } = true;
    /// <summary>The only user who may decide the step; 0 when the access level decides.</summary>
    public long SpecificUserId { get; set; }
    public int MinAccessLevel { get; set; }
}

/// <summary>A request raised for one document, and where it stands.</summary>
public class ApprovalInstance
{
    public long Id { get; set; }
    public long DefinitionId { get; set; }
    /// <summary>The name of the rule the request follows, read with it.</summary>
    public string DefinitionName { get; set; } = string.Empty;
    public string TargetType { get; set; } = string.Empty;
    public long TargetId { get; set; }
    public string TargetDescription { get; set; } = string.Empty;
    public double Amount { get; set; }
    public ApprovalStatus Status { get; set; }
    /// <summary>The sequence of the step being waited on; 0 once decided.</summary>
    public int CurrentStep { get; set; }
    public DateTime StartedAt { get; set; }
    public long StartedBy { get; set; }
    public DateTime? CompletedAt { get; set; }
    /// <summary>The actions taken on the request, oldest first.</summary>
    public List<ApprovalActionRecord> Actions { get; set; } = new();
}

/// <summary>One action taken on a request at one of its steps.</summary>
public class ApprovalActionRecord
{
    public long Id { get; set; }
    public long InstanceId { get; set; }
    public int StepSequence { get; set; }
    public string StepName { get; set; } = string.Empty;
    public ApprovalAction Action { get; set; }
    public long UserId { get; set; }
    /// <summary>The name of the user who acted, read with the record.</summary>
    public string UserName { get; set; } = string.Empty;
    public DateTime ActedAt { get; set; }
    public string Note { get; set; } = string.Empty;
}

/// <summary>The approval rules, the requests raised under them and the actions taken on the requests.</summary>
public abstract partial class DataProvider
{
    private static readonly ModuleRowTable approvalInstances = new("approval_instances", "DefinitionID=DefinitionId", "TargetType",
        "TargetID=TargetId", "TargetDescription", "Amount", "Status", "CurrentStep", "StartedAt", "StartedBy", "CompletedAt");
    private static readonly ModuleRowTable approvalActions = new("approval_actions", "InstanceID=InstanceId", "StepSequence", "StepName",
        "Action", "UserID=UserId", "ActedAt", "Note");

    private const string ApprovalInstanceSelect = @"SELECT i.ID AS Id, i.DefinitionID AS DefinitionId, COALESCE(d.Name, '') AS DefinitionName,
        i.TargetType, i.TargetID AS TargetId, i.TargetDescription, i.Amount, i.Status, i.CurrentStep, i.StartedAt, i.StartedBy, i.CompletedAt
          FROM approval_instances i LEFT JOIN approval_definitions d ON d.ID = i.DefinitionID";

    private List<ApprovalInstance> ReadApprovalInstances(string where, string orderBy, params DbParam[] parameters)
    {
        List<ApprovalInstance> instances = ExecuteList<ApprovalInstance>($"{ApprovalInstanceSelect} WHERE {where} ORDER BY {orderBy}", parameters);
        foreach (ApprovalInstance instance in instances)
            instance.Actions = GetApprovalActions(instance.Id);
        return instances;
    }

    /// <summary>The latest request raised for the document, or null when none was.</summary>
    public ApprovalInstance GetApprovalInstance(string targetType, long targetId) =>
        ReadApprovalInstances("i.TargetType = @type AND i.TargetID = @id", "i.ID DESC", new DbParam("type", targetType), new DbParam("id", targetId))
            .FirstOrDefault();

    public ApprovalInstance GetApprovalInstanceById(long id) =>
        ReadApprovalInstances("i.ID = @id", "i.ID", new DbParam("id", id)).FirstOrDefault();

    /// <summary>Inserts a new request and gives it its id, or updates a saved one; its actions are saved apart.</summary>
    public void SaveApprovalInstance(ApprovalInstance instance) => approvalInstances.Save(this, instance);

    public void SaveApprovalAction(ApprovalActionRecord record) => approvalActions.Save(this, record);

    /// <summary>The actions taken on the request, oldest first, with the names of the users.</summary>
    public List<ApprovalActionRecord> GetApprovalActions(long instanceId) => ExecuteList<ApprovalActionRecord>(
        @"SELECT a.ID AS Id, a.InstanceID AS InstanceId, a.StepSequence, a.StepName, a.Action, a.UserID AS UserId,
            COALESCE(u.Name, '') AS UserName, a.ActedAt, a.Note
            FROM approval_actions a LEFT JOIN users u ON u.ID = a.UserID WHERE a.InstanceID = @id ORDER BY a.ActedAt, a.ID",
        new DbParam("id", instanceId));

    /// <summary>The rules of the target type, with their steps.</summary>
    public List<ApprovalDefinition> GetApprovalDefinitions(string targetType) =>
        ReadApprovalDefinitions("TargetType = @type", new DbParam("type", targetType));

    public ApprovalDefinition GetApprovalDefinitionById(long id) =>
        ReadApprovalDefinitions("ID = @id", new DbParam("id", id)).FirstOrDefault();

    private List<ApprovalDefinition> ReadApprovalDefinitions(string where, params DbParam[] parameters)
    {
        List<ApprovalDefinition> definitions = ExecuteList<ApprovalDefinition>(
            $"SELECT ID AS Id, Name, TargetType, Threshold, IsActive FROM approval_definitions WHERE {where} ORDER BY Threshold, ID", parameters);
        foreach (ApprovalDefinition definition in definitions)
            definition.Steps = ExecuteList<ApprovalStep>(@"SELECT ID AS Id, DefinitionID AS DefinitionId, Sequence, Name, IsActive,
                SpecificUserID AS SpecificUserId, MinAccessLevel FROM approval_steps WHERE DefinitionID = @id ORDER BY Sequence, ID",
                new DbParam("id", definition.Id));
        return definitions;
    }

    /// <summary>The status of the latest request of each document of the type, by the document's id.</summary>
    public Dictionary<long, ApprovalStatus> GetApprovalStatuses(string targetType) =>
        ExecuteList<ObjectsContainer<long, ApprovalStatus>>(@"SELECT TargetID, Status FROM approval_instances
            WHERE ID IN (SELECT MAX(ID) FROM approval_instances WHERE TargetType = @type GROUP BY TargetID)", new DbParam("type", targetType))
            .ToDictionary(r => r.Value1, r => r.Value2);

    /// <summary>The requests waiting on a decision, of the type or of every type when it is null, oldest first.</summary>
    public List<ApprovalInstance> GetPendingApprovals(string targetType) =>
        ReadApprovalInstances("i.Status = @pending AND (@type IS NULL OR i.TargetType = @type)", "i.StartedAt, i.ID",
            new DbParam("pending", ApprovalStatus.Pending), new DbParam("type", targetType));

    /// <summary>
    /// The requests decided within the dates, of the status and the type when they are given,
    /// latest first.
    /// </summary>
    public List<ApprovalInstance> GetApprovals(DateTime from, DateTime to, int? status, string targetType) =>
        ReadApprovalInstances("i.CompletedAt >= @from AND i.CompletedAt <= @to AND (@status IS NULL OR i.Status = @status)" +
            " AND (@type IS NULL OR i.TargetType = @type)", "i.CompletedAt DESC, i.ID DESC",
            new DbParam("from", from), new DbParam("to", to), new DbParam("status", status), new DbParam("type", targetType));
}
