/*
 * Registers a complex-recipe printer at the operation-printer extension point. Printing is offered
 * only when purchase prices are not disabled and the user has complex-recipe access. Printing
 * hands the ids to the shared entity printer, which loads each recipe by id and builds a recipe
 * protocol or a multiple-protocol document.
 */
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
        return !PresentationDomain.CheckPurchasePricesDisabled()
            && BusinessDomain.RestrictionTree.HasAccess(RestrictionTree.ComplexRecipe);
    }

    public bool PrintOperations(System.Collections.Generic.IEnumerable<long> ids)
    {
        // Both checks are repeated here, so a direct print call is refused even when
        // CanPrintOperation was not asked first.
        if (PresentationDomain.CheckPurchasePricesDisabled())
            return false;
        if (!BusinessDomain.RestrictionTree.HasAccess(RestrictionTree.ComplexRecipe))
            return false;

        return EntityPrinter.PrintOperations<ComplexRecipe>(ids, ComplexRecipe.GetById, (@as) => new RecipeProtocol(@as),
            Translator.GetString("ComplexRecipe"), (o) => new PrintMultipleRecipeProtocols(o));
    }
    public OperationType SupportedType { get { return OperationType.ComplexRecipe; } }
}
