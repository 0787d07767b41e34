using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Approvals;

/// <summary>
/// The names the targets are raised under, one per kind of document.
/// </summary>
public static class ApprovalTargets
{
    /// <summary>The type key for a purchase order.</summary>
    public const string PurchaseOrder = "PurchaseOrder";

    /// <summary>The type key for a payroll run.</summary>
    public const string PayrollRun = "PayrollRun";

    /// <summary>The type key for overtime.</summary>
    public const string Overtime = "Overtime";

    /// <summary>The type key for an asset disposal.</summary>
    public const string AssetDisposal = "AssetDisposal";

    /// <summary>The type key for a credit note.</summary>
    public const string CreditNote = "CreditNote";

    /// <summary>The type key for a sales order.</summary>
    public const string SalesOrder = "SalesOrder";

    /// <summary>The type key for a transfer order.</summary>
    public const string TransferOrder = "TransferOrder";

    /// <summary>The type key for a waste deduction.</summary>
    public const string Waste = "Waste";

    /// <summary>The type key for a write-off.</summary>
    public const string WriteOff = "WriteOff";

    /// <summary>The type key for a stock taking.</summary>
    public const string StockTaking = "StockTaking";

    /// <summary>The type key for a work order.</summary>
    public const string WorkOrder = "WorkOrder";

    /// <summary>The type key for a contract.</summary>
    public const string Contract = "Contract";

    /// <summary>The type key for a contract amendment.</summary>
    public const string ContractAmendment = "ContractAmendment";

    /// <summary>The type key for an asset stock flow.</summary>
    public const string AssetMovement = "AssetMovement";

    /// <summary>The type key for an adjustment decision.</summary>
    public const string AdjustmentFile = "AdjustmentFile";

    /// <summary>Every target the subsystem seeds a blank structure for.</summary>
    public static readonly string[] All =
    {
        PurchaseOrder,
        SalesOrder,
        TransferOrder,
        PayrollRun,
        AssetDisposal,
        CreditNote,
        Overtime,
        Waste,
        WriteOff,
        StockTaking,
        WorkOrder,
        Contract,
        ContractAmendment,
        AssetMovement,
        AdjustmentFile
    };
}

/// <summary>
/// The outcome of requesting, deciding on, or withdrawing an approval.
/// </summary>
public class ApprovalResult
{
    /// <summary>True when the action was carried out.</summary>
    public bool Success { get; set; }

    /// <summary>The reason the action failed, when it did.</summary>
    public string Error { get; set; }

    /// <summary>The instance the action concerned.</summary>
    public ApprovalInstance Instance { get; set; }
}

/// <summary>
/// Raises approval requests, decides them one step at a time, and reports the
/// standing of a document's request.
/// </summary>
public class ApprovalService
{
    /// <param name="targetType">The name the target is known by.</param>
    /// <param name="targetId">The row's own account.</param>
    /// <param name="description">Who it concerns, for the person deciding.</param>
    /// <param name="amount">What it is worth.</param>
    /// <param name="userId">The user raising the request.</param>
    public ApprovalInstance Request(
        string      targetType,
        long        targetId,
        string      description,
        double      amount,
        long        userId)
    {
        return Request(
            targetType,
            targetId,
            description,
            amount,
            userId,
            null);
    }

    /// <param name="fallbackTargetType">
    /// Tried when the row's own type has no rule configured.
    /// </param>
    public ApprovalInstance Request(
        string      targetType,
        long        targetId,
        string      description,
        double      amount,
        long        userId,
        string      fallbackTargetType)
    {
        // A blank target type or a zero row id raises nothing and returns null.
        if (string.IsNullOrWhiteSpace(targetType) || targetId == 0)
            return null;

        var provider =
            BusinessDomain.DataAccessProvider;

        var existing =
            provider.GetApprovalInstance(
                targetType,
                targetId);

        // A request still pending is returned as it is, so the same row never has two open
        // requests. A decided request does not block raising a new one.
        if (existing != null
            && existing.Status == ApprovalStatus.Pending)
            return existing;

        List<ApprovalStep> steps;

        var definition =
            ResolveDefinition(
                targetType,
                amount,
                out steps);

        // The fallback type is tried only when the row's own type resolves to no rule. The
        // instance is still recorded under the row's own type.
        if (definition == null
            && !string.IsNullOrWhiteSpace(fallbackTargetType))
            definition =
                ResolveDefinition(
                    fallbackTargetType,
                    amount,
                    out steps);

        if (definition == null)
            return null;

        // Starts at the lowest active step. ResolveDefinition returns a definition only when it
        // has at least one active step, so steps[0] always exists here.
        var instance =
            new ApprovalInstance
            {
                DefinitionId      = definition.Id,
                TargetType        = targetType,
                TargetId          = targetId,
                TargetDescription = description ?? string.Empty,
                Amount            = amount,
                Status            = ApprovalStatus.Pending,
                CurrentStep       = steps[0].Sequence,
                StartedAt         = DateTime.Now,
                StartedBy         = userId
            };

        using (var transaction = new Data.DbTransaction(provider))
        {
            provider.SaveApprovalInstance(instance);
            transaction.Complete();
        }

        return instance;
    }

    private static ApprovalDefinition ResolveDefinition(
        string                  targetType,
        double                  amount,
        out List<ApprovalStep>  steps)
    {
        steps = new List<ApprovalStep>();

        // The active rule with the highest threshold that the amount reaches wins, with the amount
        // compared by size. For example, with thresholds 0, 1000 and 5000, an amount of -2500
        // picks the 1000 rule.
        var definition =
            BusinessDomain.DataAccessProvider
                .GetApprovalDefinitions(targetType)
                .Where(d => d.IsActive
                    && Math.Abs(amount) >= d.Threshold)
                .OrderByDescending(d => d.Threshold)
                .FirstOrDefault();

        if (definition == null)
            return null;

        steps =
            definition.Steps
                .Where(step => step.IsActive)
                .OrderBy(step => step.Sequence)
                .ToList();

        // A rule with no active steps counts as no rule at all, so such a document needs no
        // approval.
        return steps.Count == 0 ? null : definition;
    }

    /// <summary>
    /// Whether an operation worth this much would not proceed until it is
    /// approved.
    /// </summary>
    public bool Requires(
        string  targetType,
        double  amount)
    {
        List<ApprovalStep> steps;

        return !string.IsNullOrWhiteSpace(targetType)
            && ResolveDefinition(
                targetType,
                amount,
                out steps) != null;
    }

    /// <summary>The standing of a document; approved when no request was ever raised for it.</summary>
    /// <param name="targetType">The name the target is known by.</param>
    /// <param name="targetId">The row's own account.</param>
    public ApprovalStatus StatusOf(
        string  targetType,
        long    targetId)
    {
        var instance =
            BusinessDomain.DataAccessProvider
                .GetApprovalInstance(
                    targetType,
                    targetId);

        // A document with no request on record counts as approved, so types that need no approval
        // pass unchanged.
        return instance == null
            ? ApprovalStatus.Approved
            : instance.Status;
    }

    /// <summary>The status of every document of a given type.</summary>
    /// <param name="targetType">Target type.</param>
    public Dictionary<long, ApprovalStatus> StatusesOf(
        string  targetType)
    {
        return BusinessDomain.DataAccessProvider
            .GetApprovalStatuses(targetType);
    }

    /// <summary>Approves the request the instance is waiting on.</summary>
    /// <param name="instanceId">Instance identifier.</param>
    /// <param name="userId">The user's account.</param>
    /// <param name="note">Note.</param>
    public ApprovalResult Approve(
        long    instanceId,
        long    userId,
        string  note)
    {
        return Act(
            instanceId,
            userId,
            note,
            ApprovalAction.Approve);
    }

    /// <summary>Rejects the request the instance is waiting on.</summary>
    /// <param name="instanceId">Instance identifier.</param>
    /// <param name="userId">The user's account.</param>
    /// <param name="note">Note.</param>
    public ApprovalResult Reject(
        long    instanceId,
        long    userId,
        string  note)
    {
        return Act(
            instanceId,
            userId,
            note,
            ApprovalAction.Reject);
    }

    /// <summary>Withdraws a request that has not been acted on yet.</summary>
    /// <param name="instanceId">Instance identifier.</param>
    /// <param name="userId">The user's account.</param>
    /// <param name="note">Note.</param>
    public ApprovalResult Cancel(
        long    instanceId,
        long    userId,
        string  note)
    {
        return Act(
            instanceId,
            userId,
            note,
            ApprovalAction.Cancel);
    }

    /// <summary>
    /// Records one action against the step being waited on and moves the instance on. Every refusal
    /// returns before anything is written.
    /// </summary>
    private ApprovalResult Act(
        long            instanceId,
        long            userId,
        string          note,
        ApprovalAction  action)
    {
        var result = new ApprovalResult();

        var provider =
            BusinessDomain.DataAccessProvider;

        var instance =
            provider.GetApprovalInstanceById(instanceId);

        if (instance == null)
        {
            result.Error = Translator.GetString(
                "The approval request was not found.");
            return result;
        }

        // Only pending requests can be acted on. A decided, rejected or cancelled one stays as it
        // is.
        if (instance.Status != ApprovalStatus.Pending)
        {
            result.Error = Translator.GetString(
                "This request has already been decided.");
            return result;
        }

        var definition =
            provider.GetApprovalDefinitionById(
                instance.DefinitionId);

        if (definition == null)
        {
            result.Error = Translator.GetString(
                "The approval rule no longer exists.");
            return result;
        }

        // Steps are read from the rule as it stands now, so steps switched off or added since the
        // request was raised take effect.
        var steps =
            definition.Steps
                .Where(step => step.IsActive)
                .OrderBy(step => step.Sequence)
                .ToList();

        var current =
            steps.FirstOrDefault(
                step => step.Sequence == instance.CurrentStep);

        // If the step being waited on has since been switched off or removed, nobody can act until
        // the rule is restored.
        if (current == null)
        {
            result.Error = Translator.GetString(
                "The step being waited on no longer exists.");
            return result;
        }

        if (action == ApprovalAction.Cancel)
        {
            // Withdrawal skips the step's permission check. Only the person who raised the request
            // may withdraw it, and only before anyone has acted on it.
            if (instance.StartedBy != userId)
            {
                result.Error = Translator.GetString(
                    "Only whoever raised a request can withdraw it.");
                return result;
            }

            if (instance.Actions.Count > 0)
            {
                result.Error = Translator.GetString(
                    "This request has already been acted on and can no longer be withdrawn.");
                return result;
            }
        }
        else
        {
            var refusal = MayAct(current, userId);

            if (refusal != null)
            {
                result.Error = refusal;
                return result;
            }
        }

        var record =
            new ApprovalActionRecord
            {
                InstanceId   = instance.Id,
                StepSequence = current.Sequence,
                StepName     = current.Name,
                Action       = action,
                UserId       = userId,
                ActedAt      = DateTime.Now,
                Note         = note ?? string.Empty
            };

        if (action == ApprovalAction.Reject)
        {
            instance.Status       = ApprovalStatus.Rejected;
            instance.CurrentStep  = 0;
            instance.CompletedAt  = DateTime.Now;
        }
        else if (action == ApprovalAction.Cancel)
        {
            instance.Status       = ApprovalStatus.Cancelled;
            instance.CurrentStep  = 0;
            instance.CompletedAt  = DateTime.Now;
        }
        else
        {
            // The next active step with a higher sequence becomes current. When there is none,
            // this approval completes the request. For example, with steps 10 and 20, approving at
            // 20 approves the request.
            var next =
                steps.FirstOrDefault(
                    step => step.Sequence > current.Sequence);

            if (next == null)
            {
                instance.Status      = ApprovalStatus.Approved;
                instance.CurrentStep = 0;
                instance.CompletedAt = DateTime.Now;
            }
            else
            {
                instance.CurrentStep = next.Sequence;
            }
        }

        // The action and the instance's new state are saved in one transaction, so history and
        // status are kept together.
        using (var transaction = new Data.DbTransaction(provider))
        {
            provider.SaveApprovalAction(record);
            provider.SaveApprovalInstance(instance);
            transaction.Complete();
        }

        // The record is added to the in-memory list only after the save, so the returned instance
        // reflects what was stored.
        instance.Actions.Add(record);

        result.Instance = instance;
        result.Success  = true;

        return result;
    }

    /// <summary>
    /// Whether this user may carry a step out. A step assigned to a specific
    /// person is for that person only; otherwise the user's access level must
    /// reach the step's floor.
    /// </summary>
    /// <param name="step">Step.</param>
    /// <param name="userId">The user's account.</param>
    public string MayAct(
        ApprovalStep    step,
        long            userId)
    {
        if (step == null)
            return Translator.GetString(
                "The step being waited on no longer exists.");

        // A step tied to one person ignores access levels entirely. Only that user may act,
        // however high anyone else's level is.
        if (step.SpecificUserId > 0)
            return step.SpecificUserId == userId
                ? null
                : Translator.GetString(
                    "This step is assigned to someone else.");

        var user = User.Cache.GetById(userId);

        if (user == null)
            return Translator.GetString(
                "The user was not found.");

        // The user's level is compared as its integer value against the step's minimum, and
        // reaching the minimum is enough.
        if ((int)user.UserLevel < step.MinAccessLevel)
            return Translator.GetString(
                "Your access level is not high enough for this step.");

        return null;
    }

    /// <summary>
    /// The requests still waiting on a decision, for the to-do list.
    /// </summary>
    /// <param name="targetType">Target type.</param>
    public List<ApprovalInstance> Pending(
        string  targetType = null)
    {
        return BusinessDomain.DataAccessProvider
            .GetPendingApprovals(targetType);
    }

    /// <summary>
    /// The requests within a span of dates, optionally narrowed to one status and
    /// one type.
    /// </summary>
    /// <param name="from">From.</param>
    /// <param name="to">To.</param>
    /// <param name="status">Status.</param>
    /// <param name="targetType">Target type.</param>
    public List<ApprovalInstance> Decided(
        DateTime            from,
        DateTime            to,
        ApprovalStatus?     status     = null,
        string              targetType = null)
    {
        return BusinessDomain.DataAccessProvider
            .GetApprovals(
                from,
                to,
                status.HasValue ? (int?)status.Value : null,
                targetType);
    }
}
