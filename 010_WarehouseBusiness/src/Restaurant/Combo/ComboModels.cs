using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Business.Restaurant.Combo
{
	/// <summary>
	/// What was chosen for a combo: one entry per selected option with a quantity (times).
	/// </summary>
	public sealed class ComboSelection
	{
		public long ItemId { get; set; }
		public List<ComboChoice> Choices { get; } = new List<ComboChoice>();

		public IEnumerable<long> OptionIds { get { return Choices.Select(c => c.OptionId); } }

		public bool Contains(long optionId)
		{
			return Choices.Any(c => c.OptionId == optionId);
		}

		/// <summary>
		/// Adding an option that is already chosen adds to its times instead of making a second
		/// entry, so each option id appears at most once. Returns the merged or new choice.
		/// </summary>
		public ComboChoice Add(long optionId, double times = 1)
		{
			ComboChoice existing = Choices.FirstOrDefault(c => c.OptionId == optionId);
			if (existing == null) {
				existing = new ComboChoice { OptionId = optionId, Times = times };
				Choices.Add(existing);
			} else
				existing.Times += times;
			return existing;
		}

		public void Remove(long optionId)
		{
			// Drops every choice for the option; an id not chosen is ignored.
			Choices.RemoveAll(c => c.OptionId == optionId);
		}

		/// <summary>
		/// Builds a selection from plain option ids: one choice each (times 1).
		/// </summary>
		public static ComboSelection FromOptionIds(long itemId, IEnumerable<long> optionIds)
		{
			var s = new ComboSelection { ItemId = itemId };
			// Null ids give an empty selection. Repeated ids merge, so [5, 5] becomes one choice
			// with times 2.
			foreach (long id in optionIds ?? Enumerable.Empty<long>())
				s.Add(id, 1);
			return s;
		}

		/// <summary>
		/// Deep copy: the choices are new objects, so changing times on the clone leaves this
		/// selection as it was.
		/// </summary>
		public ComboSelection Clone()
		{
			var s = new ComboSelection { ItemId = ItemId };
			s.Choices.AddRange(Choices.Select(c => new ComboChoice {
				OptionId = c.OptionId,
				Times = c.Times
			}));
			return s;
		}
	}

	/// <summary>
	/// One priced child line of a combo, used for the quote/preview and for building.
	/// </summary>
	public sealed class ComboQuoteLine
	{
		public long OptionId { get; set; }
		public long ItemId { get; set; }
		public string Name { get; set; } = string.Empty;
		public double Quantity { get; set; }
		public double UnitPrice { get; set; }   // SALE price WITH VAT (level price group)
		public ComboPriceMode Mode { get; set; }
		public bool Hidden { get; set; }

		/// <summary>
		/// For example, quantity 2 at 3.50 gives 7.00.
		/// </summary>
		public double Total { get { return Quantity * UnitPrice; } }
	}

	/// <summary>
	/// Full priced breakdown of a combo for a given price level and selection.
	/// </summary>
	public sealed class ComboQuote
	{
		public double BasePrice { get; set; }    // the combo item parent price
		public List<ComboQuoteLine> Lines { get; } = new List<ComboQuoteLine>();

		/// <summary>
		/// Price of one combo unit: the parent price plus every line total.
		/// </summary>
		public double UnitTotal { get { return BasePrice + Lines.Sum(l => l.Total); } }
	}
}
