/*
 * Lets the user tick booking folio item applications, treated as bit flags. The constructor
 * pre-ticks every flag fully contained in the given value. GetSelectedApplications ORs the ticked
 * flags back into one value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Warehouse.AdvancedOperations.Business.Operations;
using Warehouse.Business;
using Warehouse.Data;
using Warehouse.Presentation.Dialogs;

sealed class FolioItemApplicationChooser : ChooseCheckBoxesBase
{
	/// <summary>The flags of <paramref name="applications"/> start ticked.</summary>
	public FolioItemApplicationChooser(BookingFolioItemApplication applications)
		: base(Booking.GetAllFolioItemApplications().Select(item => (long)item.Key).Where(flag => ((long)applications & flag) == flag))
	{
	}

	public BookingFolioItemApplication GetSelectedApplications()
	{
		// Aggregate has no seed, so it throws InvalidOperationException on an empty selection.
		// Example: ticked flags 1 and 4 combine to 5.
		return SelectedValues //selected applications
			.Select(item => (BookingFolioItemApplication)item)
			.Aggregate((combined, application) => combined | application);
	}

	#region ChooseCheckBoxes Members

	protected override string Title
	{
		get { return Translator.GetString("Choose Booking Folio Item Application"); }
	}

	protected override string NoCheckBoxesSelectedMessage
	{
		get { return Translator.GetString("You must select at least one application!"); }
	}

	protected override IEnumerable<KeyValuePair<long, string>> GetAllValues()
	{
		// The list holds every known application, each as its numeric flag with its display text.
		return Booking.GetAllFolioItemApplications()
			.Select(item => new KeyValuePair<long, string>((long)item.Key, item.Value));
	}

	#endregion
}
