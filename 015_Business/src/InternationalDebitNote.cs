/*
 * Specializes the debit note as its international variant: it shows a translated display name,
 * uses its own form name, marks itself as international and turns off the prompt before printing.
 */
using Mono.Addins;
using System.Data;
using System.Text;
using Warehouse.Business;
using Warehouse.Business.Documenting;
using Warehouse.Business.Documents;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Documents = Warehouse.AdvancedOperations.Business.Documents;

internal sealed class InternationalDebitNote : Documents.DebitNoteDocument
{
  public override string Name
  {
    get
    {
      return Translator.GetString(ResourceStrings.GetString(-936512908));
    }
  }

  public override string FormName
  {
    get
    {
      // Unlike Name, the form name is not passed through the translator.
      return ResourceStrings.GetString(-936512873);
    }
  }

  public override bool IsInternational
  {
    get
    {
      return true;
    }
  }

  public override bool CanAskUserBeforePrint
  {
    get
    {
      return false;
    }
  }
}
