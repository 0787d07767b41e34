/*
 * Describes one item line of a waybill: name, unit, barcode, tax code, quantity, price and line
 * total. RsGeVatType translates between the stored tax code and a VAT type name.
 */
using System;

namespace Warehouse.Sync.Common.RsGe
{
    public class RsGeWaybillDetailDescription
    {
        private String _ItemName;
        private String _ItemUnit;
        private String _ItemBarcode;
        private String _TaxCode;
        private Decimal _Quantity;
        private Decimal _Price;
        private Decimal _Total;

        public RsGeWaybillDetailDescription()
        {
        }

        public String ItemName

        {
            get
            { return _ItemName; }
            set
            { _ItemName = value; }
        }

        public String ItemUnit

        {
            get
            { return _ItemUnit; }
            set
            { _ItemUnit = value; }
        }

        public String ItemBarcode

        {
            get
            { return _ItemBarcode; }
            set
            { _ItemBarcode = value; }
        }

        public String TaxCode

        {
            get
            { return _TaxCode; }
            set
            { _TaxCode = value; }
        }

        /// <summary>
        /// Computed from TaxCode with no field of its own: I01 maps to DEFAULT, I02 to NON_TAXABLE,
        /// and anything else, null included, to ZERO_TARIFF.
        /// </summary>
        public String RsGeVatType

        {
            get
            {
                if (TaxCode == "I01")
                    return "DEFAULT";

                if (TaxCode == "I02")

                { return "NON_TAXABLE"; }

                else

                { return "ZERO_TARIFF"; }
            }
            set
            {
                // DEFAULT stores I01 and NON_TAXABLE stores I02. Any other value stores the text
                // ZERO_TARIFF as TaxCode, which the getter still reads back as ZERO_TARIFF. All
                // comparisons are exact and case-sensitive.
                if (value == "DEFAULT") TaxCode = "I01";

                else if (value == "NON_TAXABLE") TaxCode = "I02";

                else TaxCode = "ZERO_TARIFF";
            }
        }

        public Decimal Quantity

        {
            get
            { return _Quantity; }
            set
            { _Quantity = value; }
        }

        public Decimal Price

        {
            get
            { return _Price; }
            set
            { _Price = value; }
        }

        /// <summary>
        /// Not derived from Quantity and Price: with Quantity 2 and Price 5, Total stays at
        /// whatever was last assigned.
        /// </summary>
        public Decimal Total

        {
            get
            { return _Total; }
            set
            { _Total = value; }
        }
    }
}
