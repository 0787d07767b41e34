/*
 * Supplies global search results for bookings. When the base class accepts the term, it loads
 * every booking, filters them by the term over two properties and sorts them descending. The first
 * `limit` matches become result entries. Each entry carries an edit action that opens the booking
 * in the entity editor, and a description built lazily when it is requested.
 */
using System;
using System.Linq;
using Presentation = Warehouse.Presentation;
using AdvOperations = Warehouse.AdvancedOperations.Business.Operations;
using Data = Warehouse.Data;
using Business = Warehouse.Business;

internal sealed class BookingSearchProvider : Presentation.Search.SearchProviderBase
{
	public override Presentation.Search.SearchResult[] Search(string q, int limit)
	{
		if(!CanDoSearchForTerm(q))
			return Array.Empty<Presentation.Search.SearchResult>();

		// All rows are fetched so the search term filters every booking; the page size is applied
		// to the filtered, sorted results.
		var bookings = AdvOperations.Booking.GetAll(null, null, null, null, null, false, false, false);
		// The filter properties are registered before SetFilter, so the term is matched against
		// them.
		bookings.FilterProperties.Add(new[] { StringResolver.ResolveString(-1290937529), StringResolver.ResolveString(-1290956436) });
		bookings.SetFilter(q);
		// Sorting by the first filter property, descending, decides which matches survive
		// Take(limit).
		bookings.Sort(StringResolver.ResolveString(-1290937529), Data.SortDirection.Descending);
		return bookings.Take(limit).Select(o => new Presentation.Search.SearchResult(Business.Translator.GetString(StringResolver.ResolveString(-1290941362)) + StringResolver.ResolveString(-1290944155) + o.FormattedOperationNumber + StringResolver.ResolveString(-1290944155) + Business.BusinessDomain.GetFormattedDate(o.Date))
			.SetAction(Business.Translator.GetString(StringResolver.ResolveString(-1290944164)), () => Presentation.EntityEditor.EditOperation(Data.OperationType.Booking, o.Id))
			.SetDescription(() => {
				// Details are loaded only when this description delegate runs, not for every match
				// returned.
				o.LoadDetails();
				// The array alternates label and value. A missing arrival or departure shows a
				// fixed fallback string, and a partner or user absent from its cache yields a null
				// name.
				return new[]
				{
					Business.Translator.GetString(StringResolver.ResolveString(-1290997499)), Business.Entities.Currency.ToString(o.TotalPlusVATInBaseCurrency, o.TotalsPriceType),
					Business.Translator.GetString(StringResolver.ResolveString(-1290997479)), o.FormattedOperationNumber,
					Business.Translator.GetString(StringResolver.ResolveString(-1290956621), StringResolver.ResolveString(-1290941362)), o.Arrival.HasValue ? Business.BusinessDomain.GetFormattedDate(o.Arrival.Value) : StringResolver.ResolveString(-1290940752),
					Business.Translator.GetString(StringResolver.ResolveString(-1290956645), StringResolver.ResolveString(-1290941362)), o.Departure.HasValue ? Business.BusinessDomain.GetFormattedDate(o.Departure.Value) : StringResolver.ResolveString(-1290940752),
					Business.Translator.GetString(StringResolver.ResolveString(-1290956418)), Business.Entities.Partner.Cache.GetById(o.PartnerId)?.Name,
					Business.Translator.GetString(StringResolver.ResolveString(-1290992398)), Business.Entities.User.Cache.GetById(o.UserId)?.Name
				};
			})
		).ToArray();
	}
}
