using Mono.Addins;

using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Component;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;

[Mono.Addins.Extension("/Warehouse/Presentation/OperationPrinter")]
sealed class ComplexRecipePrinter : IOperationPrinter
{
    public bool CanPrintOperation(SourceItemId source)
    {
        // Printing needs purchase prices to be visible and ComplexRecipe access. PrintOperations
        // checks both again, because it can be called on its own.
        return !PresentationDomain.CheckPurchasePricesDisabled()
            && BusinessDomain.RestrictionTree.HasAccess(RestrictionTree.ComplexRecipe);
    }

    public bool PrintOperations(System.Collections.Generic.IEnumerable<long> ids)
    {
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;
        if (!BusinessDomain.RestrictionTree.HasAccess(RestrictionTree.ComplexRecipe))
            return false;

        return EntityPrinter.PrintOperations<ComplexRecipe>(ids, ComplexRecipe.GetById, (@as) => new RecipeProtocol(@as),
            Translator.GetString("ComplexRecipe"), (o) => new PrintMultipleRecipeProtocols(o));
    }
    public OperationType SupportedType { get { return OperationType.ComplexRecipe; } }
}

static class OperationRules
{
    public static bool IsDetailFilteredOut(OperationDetail item, OperationProperty source, WbpOperationBase wbp, long locId)
    {
        // With lot management on, no detail is filtered out.
        if (BusinessDomain.AppConfiguration.ItemsManagementUseLots)
        {
            return false;
        }

        // Lines with a non-negative DetailId are always kept; only negative ids go through the
        // source and location checks below.
        if (item.DetailId >= 0)
            return false;
        // A line with no source property is filtered out.
        if (source == null)
            return true;

        // A null wbp or operation gives location -1.
        var wbpLoc = GetOperationLocationId(wbp?.Operation);

        // Kept only when the item matches the source value and locId equals the operation's
        // location.
        if (source.IntValue == item.ItemId && locId == wbpLoc)
            return false;

        return true;
    }

    public static long GetOperationLocationId(Operation operation)
    {
        // For a transfer the source location counts. Otherwise the operation's LocationId is used,
        // and -1 when there is no operation.
        return (operation as Transfer)?.SourceLocationId ?? (operation?.LocationId ?? - 1);
    }
}
