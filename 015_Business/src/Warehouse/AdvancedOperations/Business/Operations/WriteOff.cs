/*
 * Defines a write-off operation, registered as an add-in extension, that takes stock out through
 * WriteOffDetail lines. Commit may first run automatic production, gives new write-offs an id and
 * evaluates lots for all lines. It then saves with the availability settings from the app
 * configuration, all in one database transaction. The totals and each line's pricing both depend
 * on whether the purchase price is in use.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using Mono.Addins;
    using Warehouse.Business;
    using Warehouse.Business.Entities;
    using System.Linq;
    using static Configuration;
    using Data;
    using Warehouse.Data;
    using Warehouse.Data.Model;
    using System;
    using System.Transactions;
    using Newtonsoft.Json;
    using System.Xml.Serialization;

    [Extension("/Warehouse/Business/Operations")]
    public class WriteOff : OperationWithPropertiesBase<WriteOffDetail>, IAdditionalOperation
    {
        public WriteOff()
        {
            this.OperationType = OperationType.WriteOff;
        }

        public override PriceType TotalsPriceType
        {
            get
            {
                // Totals use purchase prices when GetUsePriceIn is true and retail prices
                // otherwise.
                return this.GetUsePriceIn() ? PriceType.Purchase : PriceType.Retail;
            }
        }

        [JsonIgnore, XmlIgnore]
        public override DateTime CreatedAt
        {
            get
            {
                // The earliest creation time among the lines: lines created at 10:00 and 09:30
                // give 09:30, and with no lines the operation date is used.
                return this.details.Count > 0 ? this.details.Min(detail => detail.CreatedAt) : this.Date;
            }
        }

        public OperationType Type
        {
            get
            {
                return this.OperationType;
            }
        }

        public override bool GetUsePriceIn()
        {
            // An explicit usePriceIn wins; when it is null, the logged-in user's setting for
            // hiding purchase prices decides.
            return this.usePriceIn ?? !BusinessDomain.LoggedInUser.HideItemsPurchasePrice;
        }

        public static new IManageableListModel<WriteOff> GetAll(DataQuery dataQuery)
        {
            // Adds no partner or location filters before the provider call.
            return Configuration.DataProviderExtender.GetAllWriteOffs<WriteOff>(dataQuery);
        }

        public static new WriteOff GetById(long operationId)
        {
            var output = BusinessDomain.DataAccessProvider.GetOperationWithPartnerById<WriteOff>(OperationType.WriteOff, operationId);

            if (output != null)
            {
                output.LoadDetails();
                output.IsDirty = false;
            }
            return output;
        }

        public static new WriteOff GetPending(long pId, long lId, long? refDocId)
        {
            var output = BusinessDomain.DataAccessProvider.GetPendingOperationWithPartner<WriteOff>(OperationType.WriteOff, pId, lId);

            if (output != null)
            {
                output.LoadDetails(false, refDocId);
                output.IsDirty = false;
            }
            return output;
        }

        public Operation GetByOperationId(long operationId)
        {
            return GetById(operationId);
        }

        public Operation GetPendingOperation(long pId, long lId, long? refDocId)
        {
            return GetPending(pId, lId, refDocId);
        }

        public override void Commit()
        {
            if (this.isPendingEdit && BusinessDomain.RequestOperationEdit(this))
            {
                return;
            }

            using (var tr = new DbTransaction(BusinessDomain.DataAccessProvider))
            {
                tr.SnapshotObject(this);

                var config = BusinessDomain.AppConfiguration;

                // Automatic production runs before the id is assigned and before lots are
                // evaluated.
                if (config.AutoProduction)
                {
                    AutomaticProduction();
                }

                bool entryExists = true;

                // There is no default branch: a write-off in any other state keeps its id and
                // counts as stored.
                switch (this.State)
                {
                    case OperationState.NewForEdit:
                    case OperationState.Pending:
                    case OperationState.New:
                        this.id = this.CreateNewId();
                        entryExists = false;
                        break;
                }

                // Lots are evaluated for every line before the save, whether or not the write-off
                // is new.
                this.LotsEvaluate(this.Details);

                // Properties are loaded only for a write-off that is already stored.
                if (entryExists)
                {
                    LoadAllProperties();
                }
                // Passes the settings for restaurant orders, items management type and negative
                // availability on to the save.
                BusinessDomain.DataAccessProvider.AddUpdateOperation(this, this.details, config.SubtractRestaurantOrdersFromAvailability, config.ItemsManagementType, config.AllowNegativeAvailability);

                this.CommitPropertiesAndFinalize(entryExists);

                this.AfterOperationSaved(entryExists);

                tr.Complete();
            }
        }
    }
}
