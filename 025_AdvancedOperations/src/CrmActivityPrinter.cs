/*
 * Prints CRM activities for the operation printer extension point and chooses which configured
 * templates to use. Both entry points first require CRM activities to be enabled and sales access
 * to be granted. For exactly one id, the activity's type decides the documents. Named templates
 * are offered, a picker opens when there are several, and the choice is remembered per type. Then
 * one document is previewed, or several go to a multi-document dialog. Any other id count, or an
 * activity with no type or no named template, falls back to PrintWithDefaultDocuments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

[Extension("/Warehouse/Presentation/OperationPrinter")]
internal sealed class CrmActivityPrinter : IOperationPrinter
{
    public OperationType SupportedType => OperationType.CrmActivity;

    public bool CanPrintOperation(SourceItemId item)
    {
        if (!CrmActivityTypeManager.EnableCrmActivities)
        {
            return false;
        }

        return BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Business.Configuration.SalesAccessTree);
    }

    public bool PrintOperations(IEnumerable<long> documentIds)
    {
        if (!CrmActivityTypeManager.EnableCrmActivities)
        {
            return false;
        }

        if (!BusinessDomain.RestrictionTree.HasAccess(Warehouse.AdvancedOperations.Business.Configuration.SalesAccessTree))
        {
            return false;
        }

        // Materialised once, so the ids can be counted and indexed without enumerating the source
        // again.
        var documentIdsArray = documentIds.ToArray();

        if (documentIdsArray.Length == 1)
        {
            var activity = CrmActivity.GetById(documentIdsArray[0]);

            // An unknown id ends printing with false and shows no message.
            if (activity is null)
            {
                return false;
            }

            var activityTypeId = activity.ActivityTypeDefinition?.Id;

            if (activityTypeId is null)
            {
                return PrintWithDefaultDocuments(documentIdsArray);
            }

            // Only configs with a non-empty TemplateName count. For example, three configs with
            // one blank name leave two, which opens the picker.
            var printableDocuments = CrmActivityTypeManager.GetDocumentsForActivityType(activityTypeId.Value)
                .Where(o => !string.IsNullOrEmpty(o.TemplateName)).ToList();

            if (printableDocuments.Count == 0)
            {
                return PrintWithDefaultDocuments(documentIdsArray);
            }

            List<CrmActivityDocumentConfig> selectedDocuments;

            // A single template is used directly, with no picker, and the remembered selection is
            // left unchanged.
            if (printableDocuments.Count == 1)
            {
                selectedDocuments = printableDocuments;
            }
            else
            {
                // The last saved selection pre-selects entries in the picker. Cancelling or
                // choosing nothing returns false.
                var lastSelection = CrmActivityTypeManager.GetLastPrintSelection(activityTypeId.Value);
                using var chooser = new CrmActivityDocumentPicker(printableDocuments, lastSelection);

                if (chooser.Run() != ResponseType.Ok)
                {
                    return false;
                }

                selectedDocuments = chooser.GetSelectedConfigs().ToList();

                if (selectedDocuments.Count == 0)
                {
                    return false;
                }

                // Saved only after a non-empty OK choice, so cancelling keeps the previous
                // selection.
                CrmActivityTypeManager.SaveLastPrintSelection(activityTypeId.Value, selectedDocuments.Select(o => o.Id));
            }

            try
            {
                // Details are loaded before documents are built from the activity.
                activity.LoadDetails(false);

                // One document per chosen config, all built over the same activity.
                var docs = selectedDocuments.Select(d => (Document)new CrmActivityDocument(activity, d)).ToArray();

                if (docs.Length == 1)
                {
                    FormHelper.PrintPreviewObject(docs[0]);
                }
                else
                {
                    using var dialog = new PrintMultipleInvoicesDialog(docs);
                    dialog.Run();
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any failure while loading or building shows an error dialog and returns false
                // instead of propagating.
                MessageError.ShowDialog(
                    Translator.GetString("An error ocurred while generating document."),
                    ErrorSeverity.Error,
                    ex,
                    MessageButtons.Ok);

                return false;
            }
        }

        // Zero ids or several ids arrive here, and each is loaded and given its default document.
        return PrintWithDefaultDocuments(documentIdsArray);
    }

    private static bool PrintWithDefaultDocuments(long[] documentIds)
    {
        // Loading, the error text and the multi-document dialog are all handed to EntityPrinter,
        // which decides how missing activities are treated.
        return EntityPrinter.PrintOperations<CrmActivity>(
            documentIds,
            CrmActivity.GetById,
            CreateDefaultDocument,
            Translator.GetString("An error ocurred while generating document."),
            o => new PrintMultipleInvoicesDialog(o));
    }

    /// <summary>
    /// Uses the first config with a named template for the activity's type. Without a type or such
    /// a config, it builds a plain CrmActivityDocument.
    /// </summary>
    private static CrmActivityDocument CreateDefaultDocument(CrmActivity activity)
    {
        var activityTypeId = activity.ActivityTypeDefinition?.Id;

        if (activityTypeId is null)
        {
            return new CrmActivityDocument(activity);
        }

        var documents = CrmActivityTypeManager.GetDocumentsForActivityType(activityTypeId.Value);
        var config = documents?.FirstOrDefault(o => !string.IsNullOrEmpty(o.TemplateName));

        if (config is null)
        {
            return new CrmActivityDocument(activity);
        }

        return new CrmActivityDocument(activity, config);
    }
}
