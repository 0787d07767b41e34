/*
 * Describes a sale for listing, adding columns for a time range, a document number and date, and
 * profit to the sale's own data. GetAll adds partner and location filters to the query and then
 * asks the configured data provider extender for the rows. GetSale turns a loaded description back
 * into a plain Sale and drops its zero-quantity lines.
 */
namespace Warehouse.AdvancedOperations.Business.Operations
{
    using Warehouse.Business.Operations;
    using static Configuration;
    using Data;
    using Warehouse.Data;
    using Warehouse.Data.Model;
    using System;

    public class SaleDescription : Sale<SaleDescriptionDetail>
    {
        private DateTime startDateTime;

        private DateTime endDateTime;

        /// <summary>
        /// Has no setter of its own: it is filled only by the DocumentNumberString setter, as the
        /// parsed number.
        /// </summary>
        private long documentNumber;

        private string documentNumberString;

        private DateTime documentDate;

        private double profit;

        public SaleDescription()
        {
        }

        [DbColumn(DataField.StartDateTime, true)]
        public DateTime StartDateTime
        {
            get
            {
                return this.startDateTime;
            }
            set
            {
                this.startDateTime = value;
            }
        }

        [DbColumn(DataField.EndDateTime, true)]
        public DateTime EndDateTime
        {
            get
            {
                return this.endDateTime;
            }
            set
            {
                this.endDateTime = value;
            }
        }

        public long DocumentNumber
        {
            get
            {
                return this.documentNumber;
            }
        }

        [DbColumn(DataField.DocNumber, true)]
        public string DocumentNumberString
        {
            get
            {
                return this.documentNumberString;
            }
            set
            {
                this.documentNumberString = value;

                // TryParse stores 0 when the text is null, empty or not a whole number, so "00123"
                // gives 123 and "A-5" gives 0, while the string keeps the text as given.
                long.TryParse(value, out this.documentNumber);
            }
        }

        [DbColumn(DataField.Date, true)]
        public DateTime DocumentDate
        {
            get
            {
                return this.documentDate;
            }
            set
            {
                this.documentDate = value;
            }
        }

        [DbColumn(DataField.Profit, true)]
        public double Profit
        {
            get
            {
                return this.profit;
            }
            set
            {
                this.profit = value;
            }
        }

        /// <summary>
        /// The sale's total with its VAT, the amount its row in the database keeps.
        /// </summary>
        public double TotalDB => TotalPlusVAT;

        public static IManageableListModel<SaleDescription> GetAll(DataQuery dataQuery = null)
        {
            // The query is passed by reference, so the filter helper may replace the query object
            // as well as add to it before the provider reads it.
            Operation.AddPartnerLocationFilters(ref dataQuery, true, true);

            return Configuration.DataProviderExtender.GetAllSaleDescriptions<SaleDescription>(dataQuery);
        }

        public override Sale GetSale()
        {
            // The copy is a Sale with SaleDetail lines; the id and the receipt are then set on it
            // directly from this description.
            var sale = this.Clone<Sale, SaleDetail>();

            sale.Id = this.id;
            sale.Receipt = this.Receipt;

            // Walks the lines from the end so RemoveAt does not shift the lines still to be
            // visited: with three lines, removing index 1 leaves index 0 next, unchanged.
            for (int i = sale.Details.Count - 1; i >= 0; --i)
            {
                if (Number.IsZero(sale.Details[i].Quantity))
                {
                    sale.Details.RemoveAt(i);
                    continue;
                }
                // Every line that is kept gets a sign of 0.
                sale.Details[i].Sign = 0;
            }
            return sale;
        }
    }
}
