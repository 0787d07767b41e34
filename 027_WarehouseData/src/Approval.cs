namespace Warehouse.Data {
    /// <summary>
    /// ApprovalAction has no Pending because it records a decision. ApprovalStatus starts at
    /// Pending (0).
    /// </summary>
    public enum ApprovalAction { Approved, Rejected, Cancelled, Approve = Approved, Reject = Rejected, Cancel = Cancelled }
    public enum ApprovalStatus { Pending, Approved, Rejected, Cancelled, Accepted = Approved, Voided = Cancelled }
    public enum AssetMovementStatus { Pending, Approved, Rejected, Waiting = Pending, Applied = Approved }

    /// <summary>
    /// A rule that documents of a type worth at least the threshold need approving, through its steps.
    /// </summary>
    public class ApprovalDefinition
    {
        public long Id { get; set; } = -1;
        public string Name { get; set; } = string.Empty;
        public string TargetType { get; set; } = string.Empty;
        public double Threshold { get; set; }
        public bool IsActive { get; set; } = true;
        public List<ApprovalStep> Steps { get; set; } = new List<ApprovalStep>();
    }

    /// <summary>One step of a rule: who may decide it, by user or by access level.</summary>
    public class ApprovalStep
    {
        public long Id { get; set; } = -1;
        public long DefinitionId { get; set; }
        public int Sequence { get; set; }
        public string Name { get; set; } = string.Empty;
        /// <summary>The one user who decides the step, or 0 for anyone of the level.</summary>
        public long SpecificUserId { get; set; }
        public int MinAccessLevel { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>A request for approval of one document, and the step it waits on.</summary>
    public class ApprovalInstance
    {
        public long Id { get; set; } = -1;
        public long DefinitionId { get; set; }
        /// <summary>The rule's name; read, never saved.</summary>
        public string DefinitionName { get; set; } = string.Empty;
        public string TargetType { get; set; } = string.Empty;
        public long TargetId { get; set; }
        public string TargetDescription { get; set; } = string.Empty;
        public double Amount { get; set; }
        public ApprovalStatus Status { get; set; }
        /// <summary>The sequence of the step it waits on; 0 once decided.</summary>
        public int CurrentStep { get; set; }
        public DateTime StartedAt { get; set; }
        public long StartedBy { get; set; }
        public DateTime? CompletedAt { get; set; }
        public List<ApprovalActionRecord> Actions { get; set; } = new List<ApprovalActionRecord>();
    }

    /// <summary>One decision taken on a request.</summary>
    public class ApprovalActionRecord
    {
        public long Id { get; set; } = -1;
        public long InstanceId { get; set; }
        public int StepSequence { get; set; }
        public string StepName { get; set; } = string.Empty;
        public ApprovalAction Action { get; set; }
        public long UserId { get; set; }
        /// <summary>The name of the user who acted; read, never saved.</summary>
        public string UserName { get; set; } = string.Empty;
        public DateTime ActedAt { get; set; }
        public string Note { get; set; } = string.Empty;
    }

    /// <summary>The approval rules, the requests raised under them and the decisions taken on them.</summary>
    public abstract partial class DataProvider
    {
        private const string ApprovalInstanceSelect = @"SELECT i.ID AS Id, i.DefinitionID AS DefinitionId, COALESCE(d.Name, '') AS DefinitionName,
            i.TargetType AS TargetType, i.TargetID AS TargetId, i.TargetDescription AS TargetDescription, i.Amount AS Amount, i.Status AS Status,
            i.CurrentStep AS CurrentStep, i.StartedAt AS StartedAt, i.StartedBy AS StartedBy, i.CompletedAt AS CompletedAt
            FROM approval_instances i LEFT JOIN approval_definitions d ON d.ID = i.DefinitionID";

        private List<ApprovalInstance> GetApprovalInstances(string where, string orderBy, params DbParam[] parameters)
        {
            List<ApprovalInstance> instances = ExecuteList<ApprovalInstance>(ApprovalInstanceSelect + " WHERE " + where + " ORDER BY " + orderBy, parameters);
            foreach (ApprovalInstance instance in instances)
                instance.Actions = GetApprovalActions(instance.Id);
            return instances;
        }

        /// <summary>The latest request raised for the document, or null.</summary>
        public ApprovalInstance GetApprovalInstance(string targetType, long targetId) =>
            GetApprovalInstances("i.TargetType = @type AND i.TargetID = @id", "i.ID DESC", new DbParam("type", targetType), new DbParam("id", targetId)).FirstOrDefault();

        public ApprovalInstance GetApprovalInstanceById(long id) => GetApprovalInstances("i.ID = @id", "i.ID", new DbParam("id", id)).FirstOrDefault();

        /// <summary>The requests waiting on a decision, of one type or of all.</summary>
        public List<ApprovalInstance> GetPendingApprovals(string targetType) =>
            GetApprovalInstances("i.Status = @pending AND (@type IS NULL OR i.TargetType = @type)", "i.StartedAt, i.ID",
                new DbParam("pending", ApprovalStatus.Pending), new DbParam("type", targetType));

        /// <summary>The requests raised in the inclusive range of days, of one status and one type when given.</summary>
        public List<ApprovalInstance> GetApprovals(DateTime from, DateTime to, int? status, string targetType) =>
            GetApprovalInstances("i.StartedAt >= @from AND i.StartedAt < @next AND (@status IS NULL OR i.Status = @status) AND (@type IS NULL OR i.TargetType = @type)",
                "i.StartedAt DESC, i.ID DESC", new DbParam("from", from.Date), new DbParam("next", to.Date.AddDays(1)),
                new DbParam("status", status), new DbParam("type", targetType));

        /// <summary>The status of the latest request of each document of the type.</summary>
        public Dictionary<long, ApprovalStatus> GetApprovalStatuses(string targetType) =>
            ExecuteList<ObjectsContainer<long, ApprovalStatus>>(
                "SELECT TargetID, Status FROM approval_instances WHERE ID IN (SELECT MAX(ID) FROM approval_instances WHERE TargetType = @type GROUP BY TargetID)",
                new DbParam("type", targetType)).ToDictionary(s => s.Value1, s => s.Value2);

        /// <summary>Inserts a new request and gives it its id, or updates a stored one.</summary>
        public void SaveApprovalInstance(ApprovalInstance instance)
        {
            var parameters = new[] {
                new DbParam("id", instance.Id), new DbParam("definition", instance.DefinitionId), new DbParam("type", instance.TargetType),
                new DbParam("target", instance.TargetId), new DbParam("description", instance.TargetDescription), new DbParam("amount", instance.Amount),
                new DbParam("status", instance.Status), new DbParam("step", instance.CurrentStep), new DbParam("startedAt", instance.StartedAt),
                new DbParam("startedBy", instance.StartedBy), new DbParam("completedAt", instance.CompletedAt)
            };
            if (instance.Id > 0) {
                ExecuteNonQuery(@"UPDATE approval_instances SET DefinitionID = @definition, TargetType = @type, TargetID = @target, TargetDescription = @description,
                    Amount = @amount, Status = @status, CurrentStep = @step, StartedAt = @startedAt, StartedBy = @startedBy, CompletedAt = @completedAt WHERE ID = @id", parameters);
                return;
            }

            using var transaction = new DbTransaction(this);
            ExecuteNonQuery(@"INSERT INTO approval_instances (DefinitionID, TargetType, TargetID, TargetDescription, Amount, Status, CurrentStep, StartedAt, StartedBy, CompletedAt)
                VALUES (@definition, @type, @target, @description, @amount, @status, @step, @startedAt, @startedBy, @completedAt)", parameters);
            instance.Id = GetLastAutoId();
            transaction.Complete();
        }

        private List<ApprovalDefinition> GetApprovalDefinitions(string where, params DbParam[] parameters)
        {
            List<ApprovalDefinition> definitions = ExecuteList<ApprovalDefinition>(
                "SELECT ID AS Id, Name, TargetType, Threshold, IsActive FROM approval_definitions WHERE " + where + " ORDER BY ID", parameters);
            foreach (ApprovalDefinition definition in definitions)
                definition.Steps = ExecuteList<ApprovalStep>(
                    "SELECT ID AS Id, DefinitionID AS DefinitionId, Sequence, Name, SpecificUserID AS SpecificUserId, MinAccessLevel, IsActive FROM approval_steps WHERE DefinitionID = @id ORDER BY Sequence, ID",
                    new DbParam("id", definition.Id));
            return definitions;
        }

        /// <summary>The rules of the document type, with their steps.</summary>
        public List<ApprovalDefinition> GetApprovalDefinitions(string targetType) => GetApprovalDefinitions("TargetType = @type", new DbParam("type", targetType));

        public ApprovalDefinition GetApprovalDefinitionById(long id) => GetApprovalDefinitions("ID = @id", new DbParam("id", id)).FirstOrDefault();

        public void SaveApprovalAction(ApprovalActionRecord record)
        {
            using var transaction = new DbTransaction(this);
            ExecuteNonQuery(@"INSERT INTO approval_actions (InstanceID, StepSequence, StepName, Action, UserID, ActedAt, Note)
                VALUES (@instance, @sequence, @name, @action, @user, @at, @note)",
                new DbParam("instance", record.InstanceId), new DbParam("sequence", record.StepSequence), new DbParam("name", record.StepName),
                new DbParam("action", record.Action), new DbParam("user", record.UserId), new DbParam("at", record.ActedAt), new DbParam("note", record.Note));
            record.Id = GetLastAutoId();
            transaction.Complete();
        }

        /// <summary>The decisions taken on the request, in order, with the names of the users who took them.</summary>
        public List<ApprovalActionRecord> GetApprovalActions(long instanceId) =>
            ExecuteList<ApprovalActionRecord>(@"SELECT a.ID AS Id, a.InstanceID AS InstanceId, a.StepSequence AS StepSequence, a.StepName AS StepName, a.Action AS Action,
                a.UserID AS UserId, COALESCE(u.Name, '') AS UserName, a.ActedAt AS ActedAt, COALESCE(a.Note, '') AS Note
                FROM approval_actions a LEFT JOIN users u ON u.ID = a.UserID WHERE a.InstanceID = @id ORDER BY a.ActedAt, a.ID", new DbParam("id", instanceId));
    }
}
