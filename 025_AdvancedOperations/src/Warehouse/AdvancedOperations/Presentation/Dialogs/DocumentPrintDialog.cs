/*
 * Adapts the shared multiple-document print dialog to return receipts. The base class takes the
 * documents, and these overrides give it the icon, the title, the generation error text and the
 * remembered default currency and locale.
 */
using Gtk;
using static Warehouse.AdvancedOperations.Business.Configuration;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

namespace Warehouse.AdvancedOperations.Presentation.Dialogs
{
    internal sealed class DocumentPrintDialog : PrintMultipleDocuments
    {
        public DocumentPrintDialog(params Document[] documents)
            : base(documents)
        {}

        protected override Image GetDialogIcon()
        {
            return FormHelper.LoadImage("document-print.png");
        }

        protected override void SetDialogTitle()
        {
            DialogControl.Title = Translator.GetString("Print multiple return receipts");
        }

        protected override long GetDefaultCurrencyId()
        {
            // Reads a default kept in add-in configuration under this dialog's own setting, so
            // return receipts and consignment protocols remember separate choices.
            return Addin.PrintMultipleReturnReceiptsDefaultCurrencyId;
        }

        protected override void SetDefaultCurrencyId(long value)
        {
            // Storing the chosen value here makes it the default the next time this dialog opens.
            Addin.PrintMultipleReturnReceiptsDefaultCurrencyId = value;
        }

        protected override string GetDefaultLocaleId()
        {
            return Addin.PrintMultipleReturnReceiptsDefaultLocaleId;
        }

        protected override void SetDefaultLocaleId(string value)
        {
            Addin.PrintMultipleReturnReceiptsDefaultLocaleId = value;
        }

        protected override string GetErrorWhileGeneratingMessage()
        {
            return Translator.GetString("An error has occurred during generation. Return receipts may be incomplete or invalid.");
        }
    }
}
