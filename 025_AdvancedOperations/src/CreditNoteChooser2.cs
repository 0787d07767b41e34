/*
 * Specializes the shared invoice dialog for credit notes, built from a list of purchase returns,
 * from one existing credit note, or from a ready document with no operations list passed. The
 * overrides inspect the inherited operations list: any credit note there chooses the credit-note
 * title and counts as having sales, while any purchase return turns off adding sales.
 */
using System.Collections.Generic;
using System.Linq;
using Gtk;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Operations;
using Warehouse.Presentation;

internal sealed class CreditNoteChooser2 : InvoiceDialogBase
{
  public CreditNoteChooser2(IList<PurchaseReturn> purchaseReturns)
    : base(new CreditNoteDocument(purchaseReturns), purchaseReturns, false) {
  }

  public CreditNoteChooser2(CreditNote creditNote)
    : base(new CreditNoteDocument(creditNote), new List<Operation> { creditNote }, false) {
  }

  public CreditNoteChooser2(CreditNoteDocument document)
    : base(document, null, false) {
  }

  /// <summary>
  /// True exactly when at least one operation is a credit note.
  /// </summary>
  protected override bool HasSales {
    get {
    return operations.OfType<CreditNote>().Any();
    }
  }

  protected override bool HasOperations => operations.Count > 0;

  /// <summary>
  /// One purchase return anywhere in the list is enough to make this false, whatever else the list
  /// holds.
  /// </summary>
  protected override bool CanAddSales => !operations.OfType<PurchaseReturn>().Any();

  protected override Image LoadTitleImage() {
    return FormHelper.LoadLocalImage(StringResolver.ResolveString(-1290954188));
  }

  protected override void UpdateTitle() {
    // With operations present, a list holding only purchase returns gets the second title and any
    // list containing a credit note gets the first.
    if (HasOperations) {
      DialogControl.Title = operations.OfType<CreditNote>().Any() ?
        Translator.GetString(StringResolver.ResolveString(-1290974785)) :
        Translator.GetString(StringResolver.ResolveString(-1290975147));
      return;
    }

    DialogControl.Title = Translator.GetString(StringResolver.ResolveString(-1290974841));
  }

  protected override string GetDialogName() {
    return Translator.GetString(StringResolver.ResolveString(-1290974743));
  }
}
