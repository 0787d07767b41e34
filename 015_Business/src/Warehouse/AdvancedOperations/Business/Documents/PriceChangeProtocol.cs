using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.DataBinding;

namespace Warehouse.AdvancedOperations.Business.Documents
{
    /// <summary>
    /// Represents price change protocol document
    /// </summary>
    public class PriceChangeProtocol : Protocol
    {
        private string priceGroup;
        /// <summary>
        /// Readonly and filled in by LoadProtocolDetails, so the form binding always reads the same
        /// list instance.
        /// </summary>
        private readonly BindList<PriceChangeProtocolDetail> priceChangeProtocolDetails = new BindList<PriceChangeProtocolDetail>();

        /// <summary>
        /// Instantiates a new <see cref="PriceChangeProtocol"/> object
        /// </summary>
        public PriceChangeProtocol()
        {
            // The subtitle is set here, so even an instance from the parameterless constructor
            // carries it.
            ProtocolSubTitle = Translator.GetString("certificateOfPriceChange");
        }

        /// <summary>
        /// Instantiates a new <see cref="PriceChangeProtocol"/> object
        /// </summary>
        /// <param name="priceChange">Price change to create document for</param>
        public PriceChangeProtocol(PriceChange priceChange) : this()
        {
            FillGeneralProperties(priceChange);
            FillCompany();
            // Only the name of the price group is kept for printing, not its identifier.
            PriceGroup = Currency.GetPriceGroupName(priceChange.PriceGroup);

            // Each price change detail becomes one protocol row with its old price, added to the
            // list bound as priceChangeProtocolDetails.
            LoadProtocolDetails(priceChange.Details.Select(d => new PriceChangeProtocolDetail(d)), PriceChangeProtocolDetails);
        }

        /// <summary>
        /// Gets or sets the price group
        /// </summary>
        [FormMemberMapping("priceGroup", FormMemberType.Constant)]
        public string PriceGroup
        {
            get { return priceGroup; }
            set { priceGroup = value; }
        }

        /// <summary>
        /// Gets the price group format
        /// </summary>
        [FormMemberMapping("priceGroupFormat", FormMemberType.Member)]
        public static string PriceGroupFormat
        {
            // Mapped as a member, not a constant like the other labels, so the form takes it as a
            // format for the price group rather than as fixed text.
            get { return Translator.GetString("priceGroupFormat"); }
        }

        /// <inheritdoc/>
        public override string Name
        {
            get { return Translator.GetString("priceChangeProtocolDocument"); }
        }

        /// <inheritdoc/>
        public override string FormName
        {
            get { return "priceChangeProtocol"; }
        }

        /// <summary>
        /// Gets the detail header "OldPrice"
        /// </summary>
        [FormMemberMapping("detailHeaderOldPrice", FormMemberType.Constant)]
        public static string DetailHeaderOldPrice
        {
            get { return Translator.GetString("priceChangeOldDetailSummary"); }
        }

        /// <summary>
        /// Gets the detail header "NewPrice"
        /// </summary>
        [FormMemberMapping("detailHeaderNewPrice", FormMemberType.Constant)]
        public static string DetailHeaderNewPrice
        {
            get { return Translator.GetString("priceChangeNewDetailSummary"); }
        }

        /// <inheritdoc cref="FiscalReceipt.Details" />
        [FormMemberMapping("priceChangeProtocolDetails", FormMemberType.Constant)]
        public BindList<PriceChangeProtocolDetail> PriceChangeProtocolDetails
        {
            get { return priceChangeProtocolDetails; }
        }
    }
}
