/*
 * Represents an other-expenses operation whose total is the sum of its detail totals, rounded once
 * as a purchase price. It can be created empty, or seeded from a ComplexProduction's location,
 * partner, user and logged-user fields. CommitChanges sets a time stamp if none is set and gives
 * new operations an id. It then writes the header and details inside one DbTransaction.
 * ClearDetails and CommitChanges work as a pair: an operation that is already saved keeps its
 * detail rows with quantity 0, and the next commit then deletes the operation id.
 */
using System;
using System.Linq;
using Warehouse.Data;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Operations
{
    /// <summary>
    /// OtherExpenses class describes the other expenses  of the firm.
    /// </summary>
    public class OtherExpenses : Operation<OtherExpensesDetail>, IPersistableEntity<OtherExpenses>, IStrongEntity
    {
        /// <summary>
        /// The total value of the other expenses operation.
        /// </summary>
        public override double Total
        {
            get
            {
                // The details are summed first and only the sum is rounded, so the individual
                // detail totals are never rounded here.
                return Currency.Round(details.Sum(t => t.Total), PriceType.Purchase);
            }
        }

        /// <summary>
        /// The type of the total value of the operation.
        /// </summary>
        public override PriceType TotalsPriceType
        {
            get
            {
                return PriceType.PurchaseTotal;
            }
        }

        public OtherExpenses()
        {
            // Both ids start at 1; the production constructor overwrites them after chaining here.
            partnerId = 1;
            locationId = 1;
            operationType = OperationType.OtherExpenses;
        }

        public OtherExpenses(ComplexProduction production)
            : this()
        {
            // The chained default constructor has already set operationType. Only header fields
            // are copied from the production, not its details.
            this.locationId = production.LocationId;
            this.location = production.Location;
            this.location2 = production.Location2;
            this.partnerId = production.PartnerId;
            this.partnerName = production.PartnerName;
            this.partnerName2 = production.PartnerName2;
            this.userId = production.UserId;
            this.userName = production.UserName;
            this.userName2 = production.UserName2;
            this.loggedUserId = production.LoggedUserId;
            this.loggedUserName = production.LoggedUserName;
            this.loggedUserName2 = production.LoggedUserName2;
        }

        public override void Commit()
        {
            this.CommitChanges();
        }

        public OtherExpenses CommitChanges()
        {
            // The stamp is set only while it is still DateTime.MinValue, so committing again keeps
            // the first time.
            if (TimeStamp.Equals(DateTime.MinValue))
            {
                TimeStamp = BusinessDomain.Now;
            }

            // This flag stays true when the operation already had an id and turns false when this
            // call creates one. Both the zero-quantity delete and the catch block depend on it.
            bool opOriginalState = true;

            try
            {
                using (var transaction = new DbTransaction(BusinessDomain.DataAccessProvider))
                {
                    // TemporaryNew and New both get a fresh id before the write, so the details
                    // are stored under that id.
                    if (State == SaveState.TemporaryNew || State == SaveState.New)
                    {
                        this.id = CreateNewId();
                        opOriginalState = false;
                    }

                    BusinessDomain.DataAccessProvider.AddUpdateOtherExpenses(this, details.ToArray());

                    // This applies only to an existing operation whose detail quantities sum to 0,
                    // for example after ClearDetails. Its operation id is deleted in the same
                    // transaction. A new operation never takes this branch.
                    if (opOriginalState &&
                        details.Sum(d => d.Quantity) == 0)
                    {
                        BusinessDomain.DataAccessProvider.DeleteOperationId(this.OperationType, this.Id);
                    }

                    transaction.Complete();
                }
            }
            catch
            {
                // Only an id created in this call is reset to -1, so a failed insert leaves the
                // instance unsaved. An existing id is kept, and the exception is rethrown
                // unchanged.
                if (!opOriginalState)
                {
                    id = -1;
                }
                throw;
            }

            return this;
        }

        #region AbstractOperation Members

        public override void ClearDetails(bool logChange = true)
        {
            // A negative id means the operation was never saved, so its rows are simply dropped.
            // Saved operations keep their rows with quantity 0 so that CommitChanges can detect
            // the cleared state.
            if (id < 0)
            {
                details.Clear();
            }
            else
            {
                foreach (OtherExpensesDetail detail in details)
                {
                    detail.Quantity = 0;
                }
            }
        }

        public override OtherExpensesDetail AddNewDetail()
        {
            return (OtherExpensesDetail)Details.AddNew();
        }

        #endregion

        /// <summary>
        /// Gets an OtherExpenses instance by the reference (Source) document number.
        /// </summary>
        public static OtherExpenses GetByReferenceId(long srcDocID)
        {
            var expense = BusinessDomain.DataAccessProvider.GetOtherExpenseByReferenceId<OtherExpenses>(srcDocID);
            // A freshly loaded expense is marked clean. Null is returned unchanged when nothing
            // matches.
            if (expense != null)
                expense.IsDirty = false;
            return expense;
        }

        protected override long CreateNewId()
        {
            return BusinessDomain.DataAccessProvider.CreateNewOperationId(this.OperationType, 0, State);
        }

        public override bool Validate(ValidateCallback callback, StateHolder state)
        {
            // Beyond the null check nothing is validated, so any non-null callback yields true.
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }


            return true;
        }
    }
}
