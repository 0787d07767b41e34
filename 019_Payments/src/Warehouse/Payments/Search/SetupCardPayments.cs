/*
 * A setup card, registered as an add-in extension under the search setup-cards path, that offers
 * to configure POS devices for payments. It is available only for business types that take
 * payments, and only while no payment processor exists yet. Running it shows an assistant that
 * starts at ProcessorSetupStep, disposes the assistant, requests a refresh and reports whether the
 * user confirmed.
 */
using System.Linq;
using System.Text;
using Mono.Addins;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Presentation;
using Warehouse.Presentation.Search;
using Warehouse.Presentation.SetupAssistant;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;


namespace Warehouse.Payments.Search
{
    [Extension("/Warehouse/Presentation/Search/SetupCards")]
    public class SetupCardPayments : SetupCardBase
    {
        public override string Id
        { get { return "SetupPayments"; } }

        public override string Title
        { get { return Translator.GetString("Payments"); } }

        public override string Description
        { get { return Translator.GetString("Setup your POS devices for payments"); } }

        public override string ActionText
        { get { return Translator.GetString("Setup"); } }

        public override Gdk.Pixbuf Icon
        { get { return FormHelper.LoadLocalImage("config_icons/setup_payments.png").Pixbuf; } }

        public override int Order
        { get { return 9; } }

        public override bool IsAvailable()
        {
            BusinessType bt = BusinessDomain.AppConfiguration.BusinessType;

            // do wee need payments in this case?
            if (bt == BusinessType.None)
                return false;
            // These business types never get the payment setup card, whatever processors exist.
            if (bt == BusinessType.ProductionHouse ||
                bt == BusinessType.PublicTransport || bt == BusinessType.ParkingLot)
                return false;

            // do we have configured payment processors
            return !PaymentProcessor.GetAll().Any();
        }

        public override bool Execute()
        {
            bool ret;

            Assistant assistant = new Assistant(new ProcessorSetupStep());
            try
			{
                // Only an OK response counts as success; any other response returns false.
                ret = assistant.Run() == Gtk.ResponseType.Ok;
			}
            finally { assistant.Dispose(); }
            
            // The refresh is raised even when the user cancelled. If Run throws, the exception
            // passes through the finally and the refresh is skipped.
            RaiseRequestRefresh();
            return ret;
        }
    }
}
