using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.FixedAssets;
using Warehouse.Business.Operations;
using Warehouse.Data;

namespace Warehouse.Business.Approvals;

/// <summary>
/// Decides approvals and, once a stock adjustment is approved, creates it.
/// </summary>
public static class ApprovalDecisions
{
    /// <summary>
    /// Applies an approved adjustment. Returns null on success, otherwise a message
    /// fit to show to the user.
    /// </summary>
    /// <param name="acct">The row the decision was made against.</param>
    /// <param name="userId">The user whose decision it is.</param>
    public delegate string Applier(long acct, long userId);

    /// <summary>
    /// Maps a target type to the applier run once a request for it is approved. It starts with only
    /// Waste and StockTaking. The map is shared by every caller, so each read and write locks on
    /// the dictionary itself.
    /// </summary>
    private static readonly Dictionary<string, Applier> appliers =
        new Dictionary<string, Applier>
        {
            { ApprovalTargets.Waste, ApplyWaste },
            { ApprovalTargets.StockTaking, ApplyStockTaking }
        };

    /// <summary>
    /// Registers the applier run when a request of this kind of row is approved,
    /// replacing any applier registered for it before.
    /// </summary>
    public static void RegisterApplier(
        string    targetType,
        Applier   applier)
    {
        // Registration can run while decisions are being made, so it takes the same lock as the
        // lookups.
        lock (appliers)
            appliers[targetType] = applier;
    }

    /// <summary>True when the kind of row has a decision route to take.</summary>
    public static bool IsAdjustment(
        string    targetType)
    {
        lock (appliers)
            return targetType != null
                && appliers.ContainsKey(targetType);
    }

    /// <param name="instanceId">The instance.</param>
    /// <param name="userId">The deciding user.</param>
    /// <param name="note">An optional note.</param>
    /// <returns>The outcome of the decision.</returns>
    public static ApprovalDecisionResult Approve(
        long    instanceId,
        long    userId,
        string  note)
    {
        return Decide(
            new ApprovalService().Approve(instanceId, userId, note),
            userId);
    }

    /// <param name="instanceId">The instance.</param>
    /// <param name="userId">The deciding user.</param>
    /// <param name="note">The reason.</param>
    /// <returns>The outcome of the decision.</returns>
    public static ApprovalDecisionResult Reject(
        long    instanceId,
        long    userId,
        string  note)
    {
        // A blank reason is refused before the service is called, so no rejection is ever recorded
        // without one.
        if (string.IsNullOrWhiteSpace(note))
            return new ApprovalDecisionResult
            {
                Error = Translator.GetString(
                    "A rejection needs a reason.")
            };

        return Decide(
            new ApprovalService().Reject(instanceId, userId, note),
            userId);
    }

    /// <param name="instanceId">The instance.</param>
    /// <param name="userId">The deciding user.</param>
    /// <param name="note">An optional note.</param>
    /// <returns>The outcome of the decision.</returns>
    public static ApprovalDecisionResult Cancel(
        long    instanceId,
        long    userId,
        string  note)
    {
        return Decide(
            new ApprovalService().Cancel(instanceId, userId, note),
            userId);
    }

    /// <summary>
    /// Turns a service result into the caller's outcome. On failure nothing below runs, so no
    /// applier or listener sees a decision that was not recorded.
    /// </summary>
    static ApprovalDecisionResult Decide(
        ApprovalResult  result,
        long            userId)
    {
        var decision =
            new ApprovalDecisionResult
            {
                Success  = result.Success,
                Error    = result.Error,
                Instance = result.Instance
            };

        if (!result.Success)
            return decision;

        // The decision is already saved at this point. A failed adjustment therefore comes back as
        // a warning, not an error, and the approval still stands.
        decision.Warning =
            ApplyIfAdjustment(result.Instance, userId);

        // Contracts, asset movements and investigations are told about every successful decision,
        // whether it was an approval, a rejection or a cancellation. Each decides for itself what
        // to do with it.
        var contracts = new Contracts.ContractService();

        contracts.OnApprovalDecided(
            result.Instance,
            userId);

        new AssetMovementService().OnApprovalDecided(
            result.Instance,
            userId);

        new Accounting.InvestigationService()
            .OnApprovalDecided(result.Instance);

        return decision;
    }

    /// <summary>
    /// Applies the adjustment the decision was about, once it is approved. The
    /// instance arrives already recorded as approved. Each route is wrapped in its
    /// own transaction, since it simply commits to the operation it built rather than
    /// to anything this path has open.
    /// </summary>
    static string ApplyIfAdjustment(
        ApprovalInstance    instance,
        long                userId)
    {
        // Rejected or cancelled instances, and approvals still waiting on a later step, have
        // nothing to apply.
        if (instance == null
            || instance.Status != ApprovalStatus.Approved)
            return null;

        Applier applier;

        // The lock covers only the lookup. The applier runs outside it, so a slow booking does not
        // hold up registration.
        lock (appliers)
        {
            // A target type with no applier, such as a purchase order, is a plain approval with
            // nothing to book.
            if (!appliers.TryGetValue(
                instance.TargetType, out applier))
                return null;
        }

        return ApplyApprovedAdjustment(
            applier,
            instance.TargetId,
            userId);
    }

    /// <summary>
    /// Applies an approved adjustment, each route being wrapped in its own
    /// transaction since it commits to an operation it built rather than to anything
    /// this path has open.
    /// </summary>
    public static string ApplyApprovedAdjustment(
        Applier     applier,
        long        acct,
        long        userId)
    {
        // A negative row id or a missing applier does nothing and reports success, because null
        // means no failure.
        if (acct < 0 || applier == null)
            return null;

        try
        {
            // The transaction is completed only when the applier returns null. A returned failure
            // leaves it uncompleted on disposal.
            using (var t = new DbTransaction(
                    BusinessDomain.DataAccessProvider))
            {
                var failure = applier(acct, userId);

                if (failure != null)
                    return failure;

                t.Complete();
            }
        }
        catch (InsufficientItemAvailabilityException insufficient)
        {
            return string.Format(
                Translator.GetString(
                    "There is not enough stock of \"{0}\" at this location."),
                insufficient.ItemName);
        }

        return null;
    }

    /// <summary>
    /// Takes a full waste draft through to an operation of its own. The draft is
    /// voided first: waste edits its own operation, so leaving it would have two
    /// records both charging the same stock out.
    /// </summary>
    static string ApplyWaste(
        long    acct,
        long    userId)
    {
        // A draft that no longer exists is treated as nothing to do and reported as success.
        var draft = Waste.GetById(acct);

        if (draft == null)
            return null;

        var committed =
            new Waste
            {
                LocationId = draft.LocationId,
                PartnerId  = draft.PartnerId,
                UserId     = userId,
                LoggedUserId = userId,
                Date       = BusinessDomain.Now.Date,
                TimeStamp  = BusinessDomain.Now,
                Note       = draft.Note
            };

        // Only lines with a positive quantity and an existing item are carried over. A draft that
        // has already been voided has none, so approving the same draft twice books nothing the
        // second time.
        foreach (var line in draft.Details.Where(d => d.Quantity > 0 && Item.GetById(d.ItemId) != null))
            CopyAdjustmentLine(
                committed.AddNewDetail(),
                line,
                committed.LocationId);

        // When nothing is left to book, the draft is left as it was rather than voided.
        if (committed.Details.Count == 0)
            return null;

        // The draft is voided before the new operation is committed, so the same stock is never
        // charged out by both records at once.
        VoidDraft(draft);

        committed.Commit();
        return null;
    }

    /// <summary>
    /// Brings the pile the stock taking was counted against into line with what it was
    /// counted at, on a stock taking of its own.
    /// </summary>
    static string ApplyStockTaking(
        long    acct,
        long    userId)
    {
        var draft = StockTakingOperation.GetById(acct);

        if (draft == null)
            return null;

        var committed =
            new StockTakingOperation
            {
                LocationId   = draft.LocationId,
                PartnerId    = draft.PartnerId,
                UserId       = userId,
                LoggedUserId = userId,
                Date         = BusinessDomain.Now.Date,
                TimeStamp    = BusinessDomain.Now,
                Note         = draft.Note
            };

        foreach (var line in draft.Details)
        {
            // Lines whose item no longer exists are dropped from the committed count.
            var item = Item.GetById(line.ItemId);

            if (item == null)
                continue;

            var entered = committed.AddNewDetail();

            entered.Item             = item;
            entered.ItemId           = item.Id;
            entered.ItemName         = item.Name;
            entered.VatGroup         = item.GetVATGroup();
            entered.ItemGroupId      = item.GroupId;
            // The expected quantity is taken from availability now, not from the draft. The booked
            // difference then brings stock to the counted figure as it stands at approval.
            entered.ExpectedQuantity =
                Item.GetAvailability(
                    item.Id,
                    committed.LocationId,
                    -1);
            entered.EnteredQuantity  = line.EnteredQuantity;
            entered.PriceOut         =
                item.GetPriceGroupPrice(
                    Warehouse.Business.Operations.Operation.GetPriceGroup(
                        1, committed.LocationId));
            // The cost price flag is set before the cost price is read, so the price is taken on
            // that basis. The old and original prices are then pinned to the same values, so the
            // new line shows no price change.
            entered.SetUsePriceIn(true);
            entered.PriceIn          =
                entered.GetItemPriceIn(item);
            entered.OriginalPriceIn  = entered.PriceIn;
            entered.OldPriceIn       = entered.PriceIn;
            entered.OldPriceOut      = entered.PriceOut;
            entered.VATEvaluate();
            entered.PriceInEvaluate();
        }

        if (committed.Details.Count == 0)
            return null;

        VoidDraft(draft);

        committed.Commit();
        return null;
    }

    /// <summary>
    /// Zeroes every line of a draft. The draft stays behind as the request that was
    /// approved, against a pile it no longer holds anything off.
    /// </summary>
    public static void VoidDraft<T>(Warehouse.Business.Operations.Operation<T> draft)
        where T : Warehouse.Business.Operations.OperationDetail
    {
        // Lines are zeroed, not removed, so the draft keeps its lines and stays on record as the
        // request that was approved.
        foreach (var detail in draft.Details)
            detail.Quantity = 0;

        draft.Commit();
    }

    /// <summary>
    /// Carries one line of a waste or write-off forward, priced at what the item is worth
    /// now rather than at what it was worth when the line was raised.
    /// </summary>
    public static void CopyAdjustmentLine(
        OperationDetail target,
        OperationDetail source,
        long            locationId)
    {
        var item = Item.GetById(source.ItemId);

        if (item == null)
            return;

        target.Item        = item;
        target.ItemId      = item.Id;
        target.ItemName    = item.Name;
        target.VatGroup    = item.GetVATGroup();
        target.ItemGroupId = item.GroupId;
        target.Quantity    = source.Quantity;
        target.PriceOut    =
            item.GetPriceGroupPrice(
                Warehouse.Business.Operations.Operation
                    .GetPriceGroup(1, locationId));
        target.SetUsePriceIn(true);
        target.PriceIn     =
            target.GetItemPriceIn(item);
        target.VATEvaluate();
        target.PriceInEvaluate();
    }

    /// <summary>What a set of operation lines is worth, at cost.</summary>
    public static double AmountAtCost<T>(
        Warehouse.Business.Operations.Operation<T> op)
        where T : Warehouse.Business.Operations.OperationDetail
    {
        // Quantity times cost, summed over the lines. For example, 3 at 2.50 plus 2 at 4.00 gives
        // 15.50.
        return op.Details.Sum(
            detail => detail.Quantity * detail.PriceIn);
    }

    /// <summary>What the counted differences of a stock taking are worth, at cost.</summary>
    /// <param name="op">Op.</param>
    public static double DifferenceAtCost(
        StockTakingOperation    op)
    {
        // The absolute difference is used so that surpluses and shortages add up instead of
        // cancelling. For example, expected 10 and counted 7 at cost 2 gives 6, and expected 5 and
        // counted 8 at cost 1 gives 3, for 9 in total.
        return op.Details.Sum(
            detail =>
                Math.Abs(
                    detail.EnteredQuantity
                        - detail.ExpectedQuantity)
                * detail.PriceIn);
    }

    /// <param name="kind">Waste, write-off or a stock take.</param>
    /// <param name="locationId">Where the stock sits.</param>
    /// <param name="date">When it moved.</param>
    public static string Describe(
        string      kind,
        long        locationId,
        DateTime    date)
    {
        var location = Location.GetById(locationId);

        // A missing location leaves its part empty between the separators. The date is always
        // written year-month-day, whatever the culture.
        return kind + " · " + (location == null ? string.Empty : location.Name)
            + " · " + date.ToString("yyyy-MM-dd");
    }
}
