/*
 * Turns one or more existing operations into a new operation of a chosen type and opens it in an
 * editing page. GetOperationTypes builds and caches the selectable types. OpenOperationPage clones
 * the sources and runs start-of-transformation price rules. It then picks a page, either from the
 * built-in switch or from an add-in creator, and builds one operation from the last clone plus the
 * merged details. It can reprice that operation before loading it into the page.
 * SetTransformationRules then hooks the page's OperationSaved event, so a later save either annuls
 * the sources or records a Transformation link. CRM activities take a separate path through
 * TransformCrmActivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mono.Addins;
using Warehouse.AdvancedOperations;
using Warehouse.AdvancedOperations.Business.CRM;
using Warehouse.AdvancedOperations.Presentation.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Data.Utils;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;
using PriceGroup = Warehouse.Business.Entities.PriceGroup;

// ReSharper disable once CheckNamespace
internal static class OperationPageFactory
{
    #region Properties

    /// <summary>
    /// Filled on the first GetOperationTypes call and never rebuilt afterwards. Later changes to
    /// add-ins or active CRM activity types are therefore not reflected while the process runs.
    /// </summary>
    private static IList<KeyValuePair<OperationType, string>> operationTypes;

    #endregion

    #region Methods

    /// <summary>
    /// Built-in types come first, then one entry per add-in creator. CrmActivity is added only when
    /// CRM activities are enabled and at least one activity type is active.
    /// </summary>
    public static IList<KeyValuePair<OperationType, string>> GetOperationTypes()
    {
        if (operationTypes == null)
        {
            var types = new List<KeyValuePair<OperationType, string>>
            {
                new KeyValuePair<OperationType, string>(OperationType.Sale,
                    Translator.GetOperationTypeGlobalName(OperationType.Sale)),
                new KeyValuePair<OperationType, string>(OperationType.Purchase,
                    Translator.GetOperationTypeGlobalName(OperationType.Purchase)),
                new KeyValuePair<OperationType, string>(OperationType.StockTaking,
                    Translator.GetOperationTypeGlobalName(OperationType.StockTaking)),
                new KeyValuePair<OperationType, string>(OperationType.Transfer,
                    Translator.GetOperationTypeGlobalName(OperationType.Transfer)),
                new KeyValuePair<OperationType, string>(OperationType.Waste,
                    Translator.GetOperationTypeGlobalName(OperationType.Waste)),
                new KeyValuePair<OperationType, string>(OperationType.Production,
                    Translator.GetOperationTypeGlobalName(OperationType.Production)),
                new KeyValuePair<OperationType, string>(OperationType.CreditNote,
                    Translator.GetOperationTypeGlobalName(OperationType.CreditNote)),
                new KeyValuePair<OperationType, string>(OperationType.DebitNote,
                    Translator.GetOperationTypeGlobalName(OperationType.DebitNote)),
                new KeyValuePair<OperationType, string>(OperationType.Return,
                    Translator.GetOperationTypeGlobalName(OperationType.Return)),
                new KeyValuePair<OperationType, string>(OperationType.ProformaInvoice,
                    Translator.GetOperationTypeGlobalName(OperationType.ProformaInvoice)),
                new KeyValuePair<OperationType, string>(OperationType.Offer,
                    Translator.GetOperationTypeGlobalName(OperationType.Offer)),
                new KeyValuePair<OperationType, string>(OperationType.SalesOrder,
                    Translator.GetOperationTypeGlobalName(OperationType.SalesOrder)),
                new KeyValuePair<OperationType, string>(OperationType.PurchaseOrder,
                    Translator.GetOperationTypeGlobalName(OperationType.PurchaseOrder)),
                new KeyValuePair<OperationType, string>(OperationType.PurchaseReturn,
                    Translator.GetOperationTypeGlobalName(OperationType.PurchaseReturn)),
                new KeyValuePair<OperationType, string>(OperationType.WarrantyCard,
                    Translator.GetOperationTypeGlobalName(OperationType.WarrantyCard)),
                new KeyValuePair<OperationType, string>(OperationType.WriteOff,
                    Translator.GetOperationTypeGlobalName(OperationType.WriteOff)),
                new KeyValuePair<OperationType, string>(OperationType.Promotion,
                    Translator.GetOperationTypeGlobalName(OperationType.Promotion)),
                new KeyValuePair<OperationType, string>(OperationType.PriceChange,
                    Translator.GetOperationTypeGlobalName(OperationType.PriceChange))
            };

            // Each creator registered at the operations extension point adds its own type,
            // labelled through the same translator as the built-in ones.
            types.AddRange(AddinManager.GetExtensionObjects<IOperationPageCreator>(Constants.OperationsExtensionPointPath)
                .Select(o => new KeyValuePair<OperationType, string>(o.OperationType, Translator.GetOperationTypeGlobalName(o.OperationType))));

            if (CrmActivityTypeManager.EnableCrmActivities && CrmActivityTypeManager.GetAll().Any(o => o.IsActive))
            {
                types.Add(new KeyValuePair<OperationType, string>(
                    OperationType.CrmActivity, Translator.GetString("Activities")));
            }

            // Sorts by the translated label using culture-sensitive string.Compare, so the order
            // depends on the current language.
            types.Sort((o, p) => string.Compare(o.Value, p.Value));
            operationTypes = types;
        }

        return operationTypes;
    }

    /// <summary>
    /// Returns false when a price rule refuses the start, or when a CRM activity is cancelled;
    /// otherwise returns the result of adding the page. The transform and positiveType flags select
    /// which lists are copied. For example, with transform = Details and positiveType =
    /// AdditionalDetails, the new operation's details are all the sources' additional details, and
    /// its additional-details list is empty.
    /// </summary>
    public static bool OpenOperationPage(IEnumerable<Operation> sourceOperations, OperationType operationType,
        OperationDetailsType positiveType, OperationDetailsType transform, bool annulSources, bool keepDate,
        bool keepPrices, bool keepUser)
    {
        // The clones, not the passed-in operations, are the objects that go through price rules
        // and are later annulled or finished.
        var operations = sourceOperations.Select(krj => (Operation)krj.Clone()).ToList();
        foreach (Operation krr in operations)
        {
            // Stops at the first operation whose rule declines. No page is opened, and any rules
            // already run on earlier clones are not undone here.
            if (!PriceRule.ApplyOnTransformationStarted(krr, operationType))
            {
                return false;
            }
        }

        // CRM activities skip the page switch, the detail merging and the repricing.
        if (operationType == OperationType.CrmActivity)
        {
            return TransformCrmActivity(operations, annulSources);
        }

        // Only an add-in creator can change this, so built-in pages always get their save hook
        // linked.
        bool canSave = true;
        WbpOperationBase workPage;
        switch (operationType)
        {
            case OperationType.Purchase:
                workPage = new WbpPurchase();
                break;
            case OperationType.Sale:
                workPage = new WbpSale();
                break;
            case OperationType.Waste:
                workPage = new OperationEditPage();
                break;
            case OperationType.StockTaking:
                workPage = new WbpStockTaking();
                break;
            case OperationType.Production:
                workPage = new WbpProduction();
                break;
            case OperationType.Transfer:
                workPage = new WbpTransfer();
                break;
            case OperationType.DebitNote:
                workPage = new DebitNotePage();
                break;
            case OperationType.CreditNote:
                workPage = new CreditNotePage();
                break;
            case OperationType.Return:
                // The return page receives the first Sale among the sources, or null when none is
                // a Sale.
                workPage = new ReturnPage(default,
                    operations.OfType<Sale>().FirstOrDefault());
                break;
            case OperationType.ProformaInvoice:
                workPage = new PageSix();
                break;
            case OperationType.Offer:
                workPage = new OfferOperationPage();
                break;
            case OperationType.SalesOrder:
                workPage = new SalesOrderPage();
                break;
            case OperationType.PurchaseOrder:
                workPage = new PurchaseOrderPage();
                break;
            case OperationType.PurchaseReturn:
                workPage = new PurchaseReturnPage();
                break;
            case OperationType.WarrantyCard:
                workPage = new WarrantyCardPage();
                break;
            case OperationType.WriteOff:
                workPage = new BlankDocumentPage();
                break;
            case OperationType.ConsignmentSale:
                workPage = new ConsignmentSalePage();
                break;
            case OperationType.ConsignmentReturn:
                workPage = new ConsignmentReturnPage();
                break;
            case OperationType.Promotion:
                workPage = new PromotionPage();
                break;
            case OperationType.PriceChange:
                workPage = new PriceChangePage();
                break;
            default:
                // Types without a built-in page are looked up among add-in creators; an unknown
                // type throws ArgumentOutOfRangeException.
                IOperationPageCreator creator = AddinManager
                    .GetExtensionObjects<IOperationPageCreator>(Constants.OperationsExtensionPointPath).FirstOrDefault(o => o.OperationType == operationType);
                if (creator == null)
                {
                    throw new ArgumentOutOfRangeException();
                }

                workPage = creator.GetWorkPage();
                // Later passed as linkOperations, so a creator reporting CanSave false opens a
                // page with no save hook.
                canSave = creator.CanSave;
                break;
        }

        // Header fields come from the last source, so at least one source operation is required;
        // an empty sequence makes Last() throw.
        Operation transformation = (Operation)operations.Last().Clone();
        // A non-positive partner or location id is replaced by the default, before repricing reads
        // those ids.
        if (transformation.PartnerId <= 0)
        {
            transformation.PartnerId = Partner.GetDefaultId();
        }

        if (transformation.LocationId <= 0)
        {
            transformation.LocationId = Location.GetDefaultId();
        }

        if (!keepDate)
        {
            transformation.Date = BusinessDomain.Today;
        }

        if (!keepUser)
        {
            transformation.UserId = BusinessDomain.LoggedInUser.Id;
        }

        var operationDetails = new List<OperationDetail>();
        // Details are concatenated in source order. A source contributes either its details or its
        // additional details, depending on positiveType.
        if ((transform & OperationDetailsType.Details) != 0)
        {
            foreach (Operation op in operations)
            {
                operationDetails.AddRange((positiveType & OperationDetailsType.Details) != 0
                    ? op.DetailsBase
                    : op.AdditionalDetailsBase);
            }
        }
        // Assigned even when the flag is clear, which replaces the cloned details with an empty
        // list.
        transformation.DetailsBase = operationDetails;

        var additionalOperationDetails = new List<OperationDetail>();
        if ((transform & OperationDetailsType.AdditionalDetails) != 0)
        {
            foreach (Operation op in operations)
            {
                additionalOperationDetails.AddRange((positiveType & OperationDetailsType.AdditionalDetails) != 0
                    ? op.AdditionalDetailsBase
                    : op.DetailsBase);
            }
        }
        // Same rule as above for the additional list, with the roles of the two lists swapped.
        transformation.AdditionalDetailsBase = additionalOperationDetails;

        if (!keepPrices)
        {
            // Runs after the partner and location defaults are applied, so prices use the final
            // ids.
            ApplyPriceTypes(transformation, operationType);
        }

        workPage.LoadOperation(transformation);

        if (workPage is WbpStockTaking stockTaking)
        {
            // The availability refresh is scheduled through SafeTimeout with zero delay instead of
            // running inline after LoadOperation.
            ComponentHelper.SafeTimeout(() => stockTaking.RefreshAvailability(), 0);
        }

        // Linked after loading, and canSave decides whether the save hook is attached at all.
        SetTransformationRules(workPage, operations, transformation, operationType, annulSources, canSave);

        return PresentationDomain.MainForm.AddNewPage(workPage);
    }

    /// <summary>
    /// Only the first operation is loaded into the activity page, but all sources are passed on for
    /// price completion and annulling. Fails with an error dialog when no activity type is active,
    /// picks the type directly when exactly one is active, and otherwise asks the user.
    /// </summary>
    private static bool TransformCrmActivity(List<Operation> operations, bool annulSources)
    {
        Operation op = operations.First();
        var list = CrmActivityTypeManager.GetAll().Where(o => o.IsActive).ToList();
        if (list.Count == 0)
        {
            MessageError.ShowDialog(Translator.GetString("ActivityTypeAdvice"), ErrorSeverity.Error);
            return false;
        }

        CrmActivityTypeDefinition type;
        if (list.Count == 1)
        {
            type = list[0];
        }
        else
        {
            using (var dialog = new MessageComboBox(Translator.GetString("Activities"),
                "activityTypeIcon.png", Translator.GetString("SelectActivityType"), "combobox1"))
            {
                dialog.ComboBox.Load(list, "combolistViewText1", "idColumn", true);
                dialog.ComboBox.SetSelection(0);
                // Any response other than OK cancels, and no page is opened.
                if (dialog.Run() != Gtk.ResponseType.Ok)
                {
                    return false;
                }

                // The combo's selected value is cast to Guid and matched back to the active type
                // with that id.
                Guid selectedItemId = (Guid)dialog.ComboBox.GetSelectedValue();
                type = list.First(o => o.Id == selectedItemId);
            }
        }
        CrmActivityPage wbpActivity = new CrmActivityPage(type);
        wbpActivity.LoadOperation(op);

        // linkOperations keeps its default of true, so the activity page is always hooked.
        SetTransformationRules(wbpActivity, operations, op, OperationType.CrmActivity, annulSources);
        return PresentationDomain.MainForm.AddNewPage(wbpActivity);
    }

    /// <summary>
    /// Attaches a handler that runs on the page's next OperationSaved. It applies completion price
    /// rules to every source. Then it either annuls each source or records a single Transformation
    /// linking the root operation to the saved one.
    /// </summary>
    private static void SetTransformationRules(ITransformTarget currentPage, List<Operation> operations,
        Operation rootOperation, OperationType newOperationType, bool annulSources, bool linkOperations = true)
    {
        // Declared before assignment so the lambda can refer to itself and unsubscribe.
        EventHandler<OperationSavedEventArgs> pageTransformed = null;

        pageTransformed = (sender, e) =>
        {
            // Unsubscribes first, so the handler runs at most once even if the page saves again.
            currentPage.OperationSaved -= pageTransformed;
            foreach (Operation op in operations)
            {
                PriceRule.ApplyOnTransformationCompleted(op, newOperationType);
            }
            if (annulSources)
            {
                foreach (Operation op in operations)
                {
                    try
                    {
                        if (op is Sale sop)
                        {
                            // Sales are annulled through the workflow manager, which also prints;
                            // other operations annul themselves.
                            PresentationDomain.WorkflowManager.AnnulSaleAndPrint(sop);
                        }
                        else
                        {
                            op?.Annul();
                        }
                    }
                    catch (InsufficientItemAvailabilityException iiaEx)
                    {
                        MessageError.ShowDialog(
                            string.Format(
                                Translator.GetString("CannotAnnulSourceOperation_InsufficientStockForItem_Message"),
                                iiaEx.ItemName), ErrorSeverity.Error, iiaEx);
                    }
                }
            }
            else
            {
                Operation newOperation = e.Operation;
                // When the sender is a WbpOperationBase and the wait reports failure, no
                // transformation is recorded.
                if (sender is WbpOperationBase wbpOperationBase &&
                    !(wbpOperationBase.WaitForPendingOperationCompletion(newOperation, e.LocationId)))
                {
                    return;
                }

                // Root and From both point to the same root operation, which records a single step
                // from it to the saved operation.
                BusinessDomain.OnTransformationAdded(new Transformation
                {
                    RootOperationId = rootOperation.Id,
                    RootOperationType = rootOperation.OperationType,
                    FromOperationId = rootOperation.Id,
                    FromOperationType = rootOperation.OperationType,
                    ToOperationId = newOperation.Id,
                    ToOperationType = newOperation.OperationType,
                    UserId = BusinessDomain.LoggedInUser.Id
                }.CommitChanges(), rootOperation, newOperation);
            }
        };

        currentPage.OperationSaved -= pageTransformed;
        if (linkOperations)
        {
            // Without this subscription, a save triggers no completion rules, no annulling and no
            // link.
            currentPage.OperationSaved += pageTransformed;
        }
    }

    /// <summary>
    /// Each message from CheckCanTransform is shown as an error dialog; the method returns its
    /// result unchanged.
    /// </summary>
    public static bool CanTransformOperation(Operation operation)
    {
        return operation.CheckCanTransform(o =>
            MessageError.ShowDialog(o, ErrorSeverity.Error));
    }

    /// <summary>
    /// A partner or location that is missing from the cache, or has no price group, counts as
    /// RetailPrice. Operation.GetPriceGroup then combines the two groups into the group used for
    /// sale prices.
    /// </summary>
    private static void ApplyPriceTypes(Operation operation, OperationType operationType)
    {
        PriceGroup partner = Partner.Cache.GetById(operation.PartnerId)?.PriceGroup ?? PriceGroup.RetailPrice;
        PriceGroup location = Location.Cache.GetById(operation.LocationId)?.PriceGroup ?? PriceGroup.RetailPrice;
        var newGroup = Operation.GetPriceGroup(partner, location);
        ApplyPriceTypesToDetails(operation.DetailsBase, operation.LocationId, newGroup);
        ApplyPriceTypesToDetails(operation.AdditionalDetailsBase, operation.LocationId, newGroup);
    }

    private static void ApplyPriceTypesToDetails(
        IEnumerable<OperationDetail> details, long locationId, PriceGroup newGroup)
    {
        foreach (OperationDetail od in details)
        {
            // Prefers the item already attached to the detail. A detail whose item cannot be found
            // in the cache keeps its old prices.
            Item item = od.Item ?? Item.Cache.GetById(od.ItemId);
            if (item == null)
            {
                continue;
            }
            // Under ByStore management the incoming price is the item's price for this location;
            // otherwise it is the item's cost.
            double price = BusinessDomain.AppConfiguration.ItemsManagementType == ItemsManagementType.ByStore
                ? item.GetStorePriceIn(locationId)
                : item.Cost;

            od.OriginalPriceInEvaluate(price);
            od.OriginalPriceOut = item.GetPriceGroupPrice(newGroup, false, 0, locationId);
            // Discount and the manual flags are cleared, so no discount or manual price override
            // from the source survives repricing.
            od.Discount = 0;
            od.ManualDiscount = false;
            od.ManualPurchasePrice = false;
            od.ManualSalePrice = false;
        }
    }

    #endregion
}
