using System;
using Warehouse.Data;

namespace Warehouse.Business.Contracts
{
    /// <summary>
    /// A row of one agreement and the rate it guarantees for one item — together with
    /// the currency and activation of the agreement it came out of.
    /// </summary>
    public class ContractTariff
    {
        [DbColumn(DataField.ctContractLine)]
        public long LineId { get; set; }

        [DbColumn(DataField.ctContractLineContractID)]
        public long ContractId { get; set; }

        [DbColumn(DataField.ctContractCode, 50)]
        public string ContractCode { get; set; } = string.Empty;

        [DbColumn(DataField.ctContractLineGoodID)]
        public long? GoodId { get; set; }

        [DbColumn(DataField.ctContractLinePrice)]
        public decimal Price { get; set; }

        [DbColumn(DataField.ctContractLineDiscount)]
        public double Discount { get; set; }

        [DbColumn(DataField.ctContractLineMinQuantity)]
        public double MinQuantity { get; set; }

        [DbColumn(DataField.ctContractCurrencyID)]
        public long CurrencyId { get; set; }

        /// <summary>Whether the row says anything about the price at all — not
        /// every row of an agreement carries a rate.</summary>
        public bool SaysSomething => Price > decimal.Zero || Discount > 0;

        [DbColumn(DataField.ctContractActivatedAt)]
        public DateTime? ActivatedAt { get; set; }
    }
}
