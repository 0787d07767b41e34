using System;

using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Crm
{
    // A CRM opportunity sits on a sales pipeline stage. It may open as a loose lead with no partner yet -
    // just the lead name/company captured - and is qualified (PartnerId/ContactId resolved) later.
    public class Opportunity
    {
        /// <summary>
        /// Starts at -1 so an unsaved opportunity is told apart from a stored one until the data
        /// access provider assigns a real id.
        /// </summary>
        private long id = -1;

        public Opportunity() {}

        [DbColumn((DataField)710)]
        public long Id { get => id; set { id = value; } }
        [DbColumn((DataField)711, 50)]
        public string Code { get; set; } = string.Empty;
        // null (or 0) while the lead is still loose - see IsLead.
        [DbColumn((DataField)713)]
        public long? PartnerId { get; set; }
        // The contact person inside the partner, or null for a lead captured without a named person.
        [DbColumn((DataField)714)]
        public long? ContactId { get; set; }
        [DbColumn((DataField)712, 255)]
        public string Title { get; set; } = string.Empty;
        [DbColumn((DataField)715)]
        public long PipelineId { get; set; }
        [DbColumn((DataField)716)]
        public long StageId { get; set; }
        [DbColumn((DataField)717)]
        public double Amount { get; set; }
        [DbColumn((DataField)718)]
        public double Probability { get; set; }
        [DbColumn((DataField)719)]
        public DateTime? ExpectedClose { get; set; }
        [DbColumn((DataField)720)]
        public long? OwnerUserId { get; set; }
        [DbColumn((DataField)721)]
        public OpportunityStatus Status { get; set; }
        [DbColumn((DataField)722, 255)]
        public string Source { get; set; }
        [DbColumn((DataField)723)]
        public long? OfferAcct { get; set; }
        [DbColumn((DataField)728)]
        public long? SalesOrderAcct { get; set; }
        [DbColumn((DataField)729)]
        public long? SaleAcct { get; set; }
        [DbColumn((DataField)730, 255)]
        public string LeadCompany { get; set; }
        [DbColumn((DataField)731, 255)]
        public string LeadName { get; set; }
        [DbColumn((DataField)732, 50)]
        public string LeadPhone { get; set; }
        [DbColumn((DataField)733, 255)]
        public string LeadEmail { get; set; }
        [DbColumn((DataField)724, 1000)]
        public string Note { get; set; }
        [DbColumn((DataField)727, 255)]
        public string LostReason { get; set; }
        [DbColumn((DataField)734)]
        public long? LostReasonId { get; set; }
        [DbColumn((DataField)725)]
        public DateTime CreatedAt { get; set; } = DateTime.Now;
        [DbColumn((DataField)726)]
        public DateTime? ClosedAt { get; set; }

        /// <summary>The deal's weighted value (Amount x Probability%); 0 once it's closed as won or lost.</summary>
        public double WeightedAmount => Status == OpportunityStatus.Open ? Amount * Probability / 100.0 : 0.0;

        /// <summary>A loose lead - not yet attached to a partner (PartnerId never resolved).</summary>
        public bool IsLead => !PartnerId.HasValue || PartnerId.Value <= 0;

        /// <summary>Best guess at a partner name for a loose lead - the company name when given, otherwise the person
        /// (or the deal title).</summary>
        public string SuggestedPartnerName()
        {
            // Company comes first, then person, then title; each is trimmed, and a whitespace-only
            // value counts as empty and falls through to the next.
            string company = (LeadCompany ?? string.Empty).Trim();
            if (company.Length > 0)
                return company;

            string person = (LeadName ?? string.Empty).Trim();
            return person.Length > 0 ? person : (Title ?? string.Empty).Trim();
        }

        /// <summary>
        /// Resolves a loose lead against a partner (and, optionally, a contact person inside it), which
        /// flips IsLead false. Re-qualifying an already-qualified deal just moves it onto the given
        /// partner/contact. An invalid partner id is ignored.
        /// </summary>
        public void Qualify(long partnerId, long? contactId = null)
        {
            // Zero or a negative id leaves the deal untouched, so it stays a lead if it was one.
            if (partnerId <= 0)
                return;

            PartnerId = partnerId;

            // An omitted or non-positive contact keeps the current ContactId, so moving to a new
            // partner can leave the old partner's contact in place.
            if (contactId.HasValue && contactId.Value > 0)
                ContactId = contactId;
        }

        /// <summary>
        /// Records that this deal's sales order has been made and closes the deal as won at
        /// <paramref name="wonStage" />, the pipeline's terminal won stage. A no-op (returns false) if
        /// the document account is invalid or an order is already recorded. Doesn't commit.
        /// </summary>
        public bool RecordSalesOrder(long salesOrderAcct, Stage wonStage)
        {
            // The first recorded order wins; a second call never overwrites it and never re-closes
            // the deal.
            if (salesOrderAcct <= 0 || (SalesOrderAcct.HasValue && SalesOrderAcct.Value > 0))
                return false;

            // The account is stored even when CloseAsWon below does nothing, for example on a deal
            // already lost.
            SalesOrderAcct = salesOrderAcct;

            CloseAsWon(wonStage);

            return true;
        }

        /// <summary>
        /// Records that this deal's sale document has been made, closing the deal as won (see RecordSalesOrder).
        /// A no-op (returns false) if the document account is invalid or a sale is already recorded - what
        /// was first recorded is never overwritten. Doesn't commit.
        /// </summary>
        public bool RecordSale(long saleAcct, Stage wonStage)
        {
            // Checked separately from SalesOrderAcct, so a deal can hold both an order and a sale;
            // only the first call that finds the deal Open closes it.
            if (saleAcct <= 0 || (SaleAcct.HasValue && SaleAcct.Value > 0))
                return false;

            SaleAcct = saleAcct;

            CloseAsWon(wonStage);

            return true;
        }

        private void CloseAsWon(Stage wonStage)
        {
            // A deal that is already won or lost is never re-moved here, so its ClosedAt and
            // history stay as they were.
            if (Status != OpportunityStatus.Open || wonStage == null || !wonStage.IsWon)
                return; // already closed (won or lost), or no terminal won stage was given

            MoveToStage(wonStage); // updates StageId/PipelineId/Probability/Status consistently, and stages the stage-change record if the stage changed
        }

        // Single source of truth for moving an opportunity between pipeline stages: sets StageId,
        // keeps PipelineId/Probability in sync with the target stage, and keeps Status/ClosedAt/
        // LostReason consistent with the stage's terminal flags (reopening the deal if the target
        // stage is neither terminal). Only stages a history record when the stage actually changes;
        // nothing is committed to the database until CommitChanges.
        public void MoveToStage(Stage stage)
        {
            if (stage == null)
                return;

            // Moving to the current stage still resyncs PipelineId, Probability and Status but
            // stages no history record; a new record replaces any earlier uncommitted one.
            if (stage.Id != StageId)
                pendingChange = new StageChange
                                {
                                    FromStageId = StageId > 0 ? StageId : (long?)null,
                                    ToStageId = stage.Id,
                                    ChangedAt = DateTime.Now
                                };

            StageId = stage.Id;
            PipelineId = stage.PipelineId;
            // Probability always takes the stage's value, overwriting any value set by hand
            // earlier.
            Probability = stage.Probability;

            if (stage.IsWon)
            {
                Status = OpportunityStatus.Won;
                ClosedAt = DateTime.Now;
                // Won and open stages clear any lost reason; a lost stage keeps whatever
                // LostReason and LostReasonId the caller set.
                LostReason = null;
                LostReasonId = null;
            }
            else if (stage.IsLost)
            {
                Status = OpportunityStatus.Lost;
                // Every move onto a terminal stage refreshes ClosedAt, even when the deal was
                // already closed.
                ClosedAt = DateTime.Now;
            }
            else
            {
                Status = OpportunityStatus.Open;
                ClosedAt = null;
                LostReason = null;
                LostReasonId = null;
            }
        }

        // The stage-change history record staged by the last MoveToStage, awaiting persistence
        // at CommitChanges time. Stays null if MoveToStage was never called or the stage didn't change.
        private StageChange pendingChange;
        public StageChange PendingStageChange => pendingChange;

        // Persists this opportunity to the database (insert/update through the data access provider)
        // and, if a stage change was noted by MoveToStage, records it as a timestamped history entry.
        public Opportunity CommitChanges(long changedBy = 0)
        {
            // The opportunity is saved first so a new one has its Id before the history record is
            // stamped with it.
            BusinessDomain.DataAccessProvider.AddUpdateCrmOpportunity(this);

            if (pendingChange != null)
            {
                // Status is taken at commit time, so later changes before CommitChanges are
                // reflected in the history record.
                pendingChange.OpportunityId = Id;
                pendingChange.Status = Status;
                pendingChange.ChangedBy = changedBy;
                pendingChange.Commit();
                // Cleared only after a successful commit, so a failed commit leaves the change
                // staged for a retry.
                pendingChange = null;
            }

            return this;
        }

        public static LazyListModel<Opportunity> GetAll()
        {
            return BusinessDomain.DataAccessProvider.GetAllCrmOpportunities<Opportunity>();
        }

        public static LazyListModel<Opportunity> Find(long ownerUserId, long pipelineId, DateTime? from, DateTime? to, bool includeClosed)
        {
            return BusinessDomain.DataAccessProvider.FindCrmOpportunities<Opportunity>(ownerUserId, pipelineId, from, to, includeClosed);
        }

        public static Opportunity GetById(long id)
        {
            return BusinessDomain.DataAccessProvider.GetCrmOpportunityById<Opportunity>(id);
        }

        public static Opportunity GetByOfferAcct(long offerAcct)
        {
            // A non-positive account means no offer, so it returns null without querying.
            return offerAcct <= 0 ? null : BusinessDomain.DataAccessProvider.GetCrmOpportunityByOfferAcct<Opportunity>(offerAcct);
        }

        /// <summary>The opportunity whose SalesOrderAcct is this document account (the sales order recorded via RecordSalesOrder). null if none.</summary>
        public static Opportunity GetBySalesOrderAcct(long salesOrderAcct)
        {
            return salesOrderAcct <= 0 ? null : BusinessDomain.DataAccessProvider.GetCrmOpportunityBySalesOrderAcct<Opportunity>(salesOrderAcct);
        }

        public static DeletePermission RequestDelete(long id)
        {
            return BusinessDomain.DataAccessProvider.CanDeleteCrmOpportunity(id);
        }

        public static void Delete(long id)
        {
            BusinessDomain.DataAccessProvider.DeleteCrmOpportunity(id);
        }
    }
}
