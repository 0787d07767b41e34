/*
 * Builds search results for debit notes. A term that passes the base class check is applied as a
 * filter over a row-limited query of debit notes, and each match becomes a result titled with its
 * number and date. Each result gets two lambdas that capture the note: one opens it in a dialog,
 * and one builds its labelled description.
 */
using System;
using System.Linq;
using Warehouse.AdvancedOperations.Business.Documents;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Warehouse.Data.Model;
using Warehouse.Presentation.Search;

#nullable disable

internal sealed class DebitNoteSearchProvider : SearchProviderBase
{
  public DebitNoteSearchProvider()
  {
  }

  public override SearchResult[] Search(string term, int limit)
  {
    // Terms the base class rejects return an empty array and never reach the database.
    if (!SearchProviderBase.CanDoSearchForTerm(term))
      return Array.Empty<SearchResult>();
    DataQuery dataQuery = ReportProvider.CreateDataQuery();
    // The limit is set on the query before the lazy list is built from it.
    dataQuery.RowsLimit = new int?(limit);
    LazyListModel<DebitNote> all = DebitNote.GetAll(dataQuery);
    // The property is registered before SetFilter so that the term is matched against it. The same
    // key is used for sorting two lines below.
    all.FilterProperties.Add(StringResolver.ResolveString(-1290953828), StringResolver.ResolveString(-1290956436));
    all.SetFilter(term);
    all.Sort(StringResolver.ResolveString(-1290953828), SortDirection.Descending);
    return all.Select<DebitNote, SearchResult>(new Func<DebitNote, SearchResult>(DebitNoteSearchProvider.BuildDebitNoteResult)).ToArray<SearchResult>();
  }

  private static void OpenDebitNoteDocument(DebitNote debitNote)
  {
    using (DebitNoteDialog dialog = new DebitNoteDialog(DebitNoteDocument.GetById(debitNote.Id)))
      dialog.Run();
  }

  private static string[] GetDebitNoteDescription(DebitNote debitNote)
  {
    // The array holds five pairs, each a translated label followed by its value. The partner name
    // is null when the partner id is not found in the cache.
    return new string[]
    {
      Translator.GetString(StringResolver.ResolveString(-1290997499)),
      Currency.ToString(debitNote.TotalPlusVATInBaseCurrency, debitNote.TotalsPriceType),
      Translator.GetString(StringResolver.ResolveString(-1290953745)),
      debitNote.NumberString,
      Translator.GetString(StringResolver.ResolveString(-1290933161)),
      BusinessDomain.GetFormattedDate(debitNote.Date),
      Translator.GetString(StringResolver.ResolveString(-1290956418)),
      Partner.Cache.GetById(debitNote.PartnerId)?.Name,
      Translator.GetString(StringResolver.ResolveString(-1290940784)),
      debitNote.Location
    };
  }

  private static SearchResult BuildDebitNoteResult(DebitNote debitNote)
  {
    // The title is a translated prefix, then the number, then the formatted date, with the same
    // separator string between each part.
    return new SearchResult(Translator.GetString(StringResolver.ResolveString(-1290978900)) + StringResolver.ResolveString(-1290944155) + debitNote.NumberString + StringResolver.ResolveString(-1290944155) + BusinessDomain.GetFormattedDate(debitNote.Date)).SetAction(Translator.GetString(StringResolver.ResolveString(-1290969582)), () => DebitNoteSearchProvider.OpenDebitNoteDocument(debitNote)).SetDescription(() => DebitNoteSearchProvider.GetDebitNoteDescription(debitNote));
  }
}
