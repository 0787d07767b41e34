/*
 * Prints a waste operation as a protocol. The constructor sets the subtitle, fills the header,
 * company and location, derives the net, VAT and gross totals, and loads the lines into
 * ProtocolDetails. Whether purchase prices are shown depends on the logged-in user, both for the
 * lines and for TotalsPriceType.
 */
using System.Linq;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    public class WasteProtocol : Protocol
    {
        public WasteProtocol()
        {
            ProtocolSubTitle = Translator.GetString("premet za otpisivanje");
        }

        public WasteProtocol(Waste waste)
            : this()
        {
            this.FillGeneralProperties(waste);
            this.FillCompany();
            this.Location = waste.Location2;
            // Users who hide purchase prices get every line built with false here.
            bool showPurchasePrice = !BusinessDomain.LoggedInUser.HideItemsPurchasePrice;
            double vat = waste.VAT;
            // With VAT included, a Total of 120 and VAT of 20 give a net of 100 and a gross of
            // 120. Otherwise, a Total of 100 and VAT of 20 give the same figures.
            if (BusinessDomain.AppConfiguration.VATIncluded)
            {
                this.Total = waste.Total - vat;
                this.Vat = vat;
                this.TotalPlusVat = waste.Total;
            }
            else
            {
                this.Total = waste.Total;
                this.Vat = vat;
                this.TotalPlusVat = waste.Total + vat;
            }
            LoadProtocolDetails(waste.Details.Select(det => new ProtocolDetail(det, showPurchasePrice, 1, null, waste.LocationId)), ProtocolDetails);
        }

        public override string Name
        {
            get { return Translator.GetString("Procena optpisane robe"); }
        }

        public override string FormName
        {
            get { return "WasteProtocolReceipt"; }
        }

        /// <summary>
        /// Purchase price when the user may see it and sale price otherwise, matching the flag
        /// given to the lines.
        /// </summary>
        public override PriceType TotalsPriceType =>
             !BusinessDomain.LoggedInUser.HideItemsPurchasePrice ? PriceType.PurchasePrice : PriceType.SalePrice;
    }
}
