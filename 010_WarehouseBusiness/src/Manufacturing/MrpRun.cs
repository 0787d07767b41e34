using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Data;

namespace Warehouse.Business.Manufacturing;

/// <summary>
/// A persisted MRP plan: a recorded run header over a planning horizon, with
/// every shortage line kept so the rows can be walked again later.
/// </summary>
public class MrpRun {
    /// <summary>
    /// Minus one marks a run that has not been stored yet; Save relies on CommitChanges setting the
    /// real id before the lines are written.
    /// </summary>
    private long id = -1;

    /// <summary>The run's own identity (PKEY) — run lines reference it.</summary>
    [DbColumn(DataField.ManufacturingMrpRunId)]
    public long Id { get => id; set => id = value; }

    /// <summary>End of the horizon the plan covers.</summary>
    [DbColumn(DataField.ManufacturingMrpHorizon)]
    public DateTime Horizon { get; set; }

    /// <summary>Bucket width in days.</summary>
    [DbColumn(DataField.ManufacturingMrpBucketDays)]
    public int BucketDays { get; set; }

    /// <summary>When the plan was run.</summary>
    [DbColumn(DataField.ManufacturingMrpCreatedAt)]
    public DateTime CreatedAt { get; set; } = DateTime.Now;

    /// <summary>How many shortage lines the run recorded.</summary>
    [DbColumn(DataField.ManufacturingMrpShortages)]
    public int Shortages { get; set; }

    /// <summary>Who ran the plan.</summary>
    [DbColumn(DataField.ManufacturingMrpCreatedBy)]
    public long CreatedBy { get; set; }

    public MrpRun CommitChanges() {
        BusinessDomain.DataAccessProvider.AddUpdateMfgMrpRun(this);
        return this;
    }

    /// <summary>Every saved run.</summary>
    public static List<MrpRun> GetAll() {
        return BusinessDomain.DataAccessProvider.GetAllMfgMrpRuns<MrpRun>().ToList();
    }

    public static MrpRun GetById(long id) {
        return BusinessDomain.DataAccessProvider.GetMfgMrpRunById<MrpRun>(id);
    }

    public static void Delete(long id) {
        BusinessDomain.DataAccessProvider.DeleteMfgMrpRun(id);
    }

    /// <summary>
    /// Persists a computed plan and all its shortage lines as one run — run
    /// header first, then every line under it — in a single transaction.
    /// </summary>
    public static MrpRun Save(MrpResult result, long userId) {
        if (result == null)
            throw new ArgumentNullException(nameof(result));

        MrpRun run = new MrpRun();
        run.Horizon = result.Horizon;
        run.BucketDays = result.BucketDays;
        // Counted from the same sequence the loop below writes, so the header count matches the
        // number of lines.
        run.Shortages = result.Shortages.Count();
        run.CreatedAt = DateTime.Now;
        run.CreatedBy = userId;

        // Header and lines are written in one transaction. If an exception is thrown before
        // Complete, the transaction is disposed without completing, so no run is left with only
        // some of its lines.
        using (DbTransaction transaction = new DbTransaction(BusinessDomain.DataAccessProvider)) {
            run.CommitChanges();
            foreach (MrpRequirement requirement in result.Shortages) {
                MrpRunLine line = new MrpRunLine();
                // Read after the header's CommitChanges, because lines must carry the run's stored
                // id.
                line.RunId = run.Id;
                line.ItemId = requirement.ItemId;
                line.BucketStart = requirement.BucketStart;
                line.GrossRequirement = requirement.GrossRequirement;
                line.OnHand = requirement.OnHand;
                line.OnOrder = requirement.OnOrder;
                line.InProduction = requirement.InProduction;
                line.NetRequirement = requirement.NetRequirement;
                line.SuggestedQuantity = requirement.SuggestedQuantity;
                line.Action = requirement.Suggestion;
                // A null release date is kept as null and makes the line never Late.
                line.ReleaseDate = requirement.ReleaseDate;
                line.SupplierId = requirement.SupplierId;
                line.CommitChanges();
            }
            transaction.Complete();
        }

        return run;
    }
}

/// <summary>
/// One shortage line of an MRP run — which item and in which bucket the plan
/// found it short and what it suggested, with the figures it was netted from.
/// </summary>
public class MrpRunLine {
    /// <summary>
    /// Minus one marks a line that has not been stored yet.
    /// </summary>
    private long id = -1;

    /// <summary>The row's own identity (PKEY).</summary>
    [DbColumn(DataField.ManufacturingMrpLineId)]
    public long Id { get => id; set => id = value; }

    /// <summary>Owning run.</summary>
    [DbColumn(DataField.ManufacturingMrpRunLineRun)]
    public long RunId { get; set; }

    /// <summary>Item short in this bucket.</summary>
    [DbColumn(DataField.ManufacturingMrpLineItem)]
    public long ItemId { get; set; }

    /// <summary>Bucket the shortage falls in.</summary>
    [DbColumn(DataField.ManufacturingMrpLineBucketStart)]
    public DateTime BucketStart { get; set; }

    /// <summary>Total demand into the bucket.</summary>
    [DbColumn(DataField.ManufacturingMrpLineGross)]
    public double GrossRequirement { get; set; }

    /// <summary>Stock on hand.</summary>
    [DbColumn(DataField.ManufacturingMrpLineOnHand)]
    public double OnHand { get; set; }

    /// <summary>Receipts credited to the bucket.</summary>
    [DbColumn(DataField.ManufacturingMrpLineOnOrder)]
    public double OnOrder { get; set; }

    /// <summary>Production credited to the bucket.</summary>
    [DbColumn(DataField.ManufacturingMrpLineInProduction)]
    public double InProduction { get; set; }

    /// <summary>Shortfall left after netting.</summary>
    [DbColumn(DataField.ManufacturingMrpLineNet)]
    public double NetRequirement { get; set; }

    /// <summary>Quantity the run suggested.</summary>
    [DbColumn(DataField.ManufacturingMrpLineQuantity)]
    public double SuggestedQuantity { get; set; }

    /// <summary>What to do about it.</summary>
    [DbColumn(DataField.ManufacturingMrpLineAction)]
    public MrpAction Action { get; set; }

    /// <summary>The latest start date that still makes the bucket.</summary>
    [DbColumn(DataField.ManufacturingMrpLineReleaseDate)]
    public DateTime? ReleaseDate { get; set; }

    /// <summary>Preferred supplier (zero when none).</summary>
    [DbColumn(DataField.ManufacturingMrpLineSupplier)]
    public long SupplierId { get; set; }

    /// <summary>The order this shortage was converted into (zero until ordered).</summary>
    [DbColumn(DataField.ManufacturingMrpLineOrderedAcct)]
    public long OrderedAcct { get; set; }

    /// <summary>True once the line was converted into an order.</summary>
    public bool Ordered => OrderedAcct > 0;

    /// <summary>True when the release date is before today.</summary>
    public bool Late => ReleaseDate.HasValue && ReleaseDate.Value.Date < DateTime.Today;

    public MrpRunLine CommitChanges() {
        BusinessDomain.DataAccessProvider.AddUpdateMfgMrpLine(this);
        return this;
    }

    /// <summary>The shortage lines recorded for a run.</summary>
    public static List<MrpRunLine> GetForRun(long runId) {
        return BusinessDomain.DataAccessProvider.GetMfgMrpLines<MrpRunLine>(runId).ToList();
    }

    /// <summary>Records the order the line was converted into.</summary>
    public void MarkOrdered(long acct) {
        // The local value is set before the provider call, so if that call throws the object shows
        // as ordered even though the row does not.
        OrderedAcct = acct;
        BusinessDomain.DataAccessProvider.MarkMfgMrpLineOrdered(Id, acct);
    }
}
