/*
 * Adapts the shared multiple-document print dialog to consignment protocols. Its overrides supply
 * the icon, the title, the generation error text and the default currency and locale, which the
 * base dialog reads and writes back.
 */
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.AdvancedOperations.Presentation.Dialogs
{
    internal sealed class DocumentsDialog : PrintMultipleDocuments
    {
        public DocumentsDialog(params Document[] documents)
            : base(documents)
        {}

        protected override Image GetDialogIcon()
        {
            // Uses LoadLocalImage, where the return receipt dialog uses LoadImage.
            return FormHelper.LoadLocalImage("printmultipledocuments.png");
        }

        protected override void SetDialogTitle()
        {
            DialogControl.Title = Translator.GetString("Print multiple consignment protocols");
        }

        protected override long GetDefaultCurrencyId()
        {
            // Reads the consignment protocol setting, which is kept apart from the return receipt
            // one, so each kind of document keeps its own default currency and locale.
            return Addin.PrintMultipleConsignmentProtocolsDefaultCurrencyId;
        }

        protected override void SetDefaultCurrencyId(long value)
        {
            Addin.PrintMultipleConsignmentProtocolsDefaultCurrencyId = value;
        }

        protected override string GetDefaultLocaleId()
        {
            return Addin.PrintMultipleConsignmentProtocolsDefaultLocaleId;
        }

        protected override void SetDefaultLocaleId(string value)
        {
            Addin.PrintMultipleConsignmentProtocolsDefaultLocaleId = value;
        }

        protected override string GetErrorWhileGeneratingMessage()
        {
            return Translator.GetString("An error has occurred during generation. Consignment protocols may be incomplete or invalid.");
        }
    }
}
