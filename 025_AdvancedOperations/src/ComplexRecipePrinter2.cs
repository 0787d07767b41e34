using System.Collections.Generic;
using Mono.Addins;
using Warehouse.AdvancedOperations.Business;
using Warehouse.Business;
using Warehouse.Business.Documents;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Presentation;
using Warehouse.Presentation.Dialogs;

/// <summary>
/// Prints recipe protocols for complex recipe operations, as an operation printer extension.
/// </summary>
[Extension(Path = "/Warehouse/Presentation/OperationPrinter")]
internal sealed class ComplexRecipePrinter2 : IOperationPrinter
{
  /// <summary>
  /// Initializes a new instance of the recipe protocol printer class
  /// </summary>
  public ComplexRecipePrinter2()
  {
  }

  /// <summary>
  /// Gets the operation type which can be printed by the class.
  /// </summary>
  public OperationType SupportedType => OperationType.ComplexRecipeMaterial;

  /// <summary>
  /// Checks whether a specified operation can be printed by the printer.
  /// </summary>
  public bool CanPrintOperation(SourceItemId itm) => !PresentationDomain.CheckPurchasePricesDisabled()
                                                     && BusinessDomain.RestrictionTree.HasAccess(RecipeRestrictions.Print);

  /// <summary>
  /// Shows print operation dialog
  /// </summary>
  /// <param name="ids">Operation Ids to print</param>
  public bool PrintOperations(IEnumerable<long> ids)
  {
    // The same checks as in CanPrintOperation are repeated, so a direct call is refused when
    // purchase prices are hidden or the print right is missing.
    if (PresentationDomain.CheckPurchasePricesDisabled())
      return false;
    if (!BusinessDomain.RestrictionTree.HasAccess(RecipeRestrictions.Print))
      return false;

    return EntityPrinter.PrintOperations<ComplexRecipe>(ids, ComplexRecipe.GetById, item => new RecipeProtocol(item), Translator.GetString("Title.RecipeProtocols.Paluba"), items => new PrintMultipleRecipeProtocols(items));
  }
}
