using System;
using System.Collections.Generic;
using System.Linq;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;

namespace Warehouse.Business.Restaurant.Combo
{
	/// <summary>
	/// Combo (package) cluster: validating a selection, pricing it, and building, replacing
	/// and removing the parent/child line tree on any detail-carrying operation.
	///
	/// The tree is stored as parent identity fields on each child detail line
	/// (ParentIdent, falling back to ParentDetailId).
	/// </summary>
	public static class ComboService
	{
		// ------------------------------------------------------------ availability

		/// <summary>
		/// True when every mandatory group currently has at least one orderable option for the
		/// location — a combo nothing can be chosen on must not be orderable at all.
		/// </summary>
		public static bool IsAvailable(ComboDefinition def, ISet<long> soldOut)
		{
			if (def == null || def.IsEmpty)
				return false;
			// Only mandatory groups decide this. A non-empty combo with no mandatory group is
			// always available, because All over no groups is true.
			return def.Groups.Where(g => g.Mandatory).All(g => g.Options.Any(o => OptionAvailable(o, soldOut)));
		}

		public static bool OptionAvailable(ComboOption option, ISet<long> soldOut)
		{
			// A null soldOut set means nothing is sold out. An option whose item is gone is never
			// available.
			return option != null && option.Item != null && (soldOut == null || !soldOut.Contains(option.ItemId));
		}

		// ---------------------------------------------------------------- selection

		/// <summary>
		/// Checks a selection against the current definition: every chosen option still exists,
		/// its item is orderable at the location, and per-group min/max constraints hold.
		/// Returns false with a user-facing <paramref name="error"/> on any violation.
		/// </summary>
		public static bool Validate(ComboDefinition def, ComboSelection selection, ISet<long> soldOut, out string error)
		{
			error = string.Empty;
			if (def == null || def.IsEmpty) {
				error = Translator.GetString("This item is not a combo any more.");
				return false;
			}
			// A null selection is checked as an empty one, so only group minimums can fail.
			List<ComboChoice> choices = selection?.Choices ?? new List<ComboChoice>();
			foreach (ComboChoice ch in choices) {
				ComboOption o = def.FindOption(ch.OptionId);
				if (o == null) {
					error = Translator.GetString("One of the chosen options is no longer offered.");
					return false;
				}
				// NaN <= 0 is false, so NaN needs its own test.
				if (ch.Times <= 0 || double.IsNaN(ch.Times)) {
					error = Translator.GetString("One of the chosen options has no quantity.");
					return false;
				}
				if (o.Item == null) {
					error = Translator.GetString("One of the chosen options does not exist any more.");
					return false;
				}
				if (soldOut != null && soldOut.Contains(o.ItemId)) {
					error = string.Format(Translator.GetString("{0} is sold out."), o.Item.Name);
					return false;
				}
			}
			foreach (ComboGroup group in def.Groups) {
				// counts are times-aware: each choice counts with its quantity
				List<ComboChoice> inGroup = choices.Where(c => group.Options.Any(o => o.Id == c.OptionId)).ToList();
				// Times add up: choices with times 2 and 1 count as 3 against the group limits.
				double count = inGroup.Sum(c => c.Times);
				if (group.Hidden) {
					// a hidden group allows up to its maximum, and at least one
					if (count > 0 && count > Math.Max(group.MaxSelect, 1)) {
						error = string.Format(Translator.GetString("Choose at most {0} in \"{1}\"."), group.MaxSelect, group.Name);
						return false;
					}
					// Hidden groups are never checked against MinSelect here.
					continue;
				}
				if (count < group.MinSelect) {
					error = group.MinSelect == 1
						? string.Format(Translator.GetString("Choose one in \"{0}\"."), group.Name)
						: string.Format(Translator.GetString("Choose at least {0} in \"{1}\"."), group.MinSelect, group.Name);
					return false;
				}
				// A MaxSelect of 0 or less sets no upper limit on a visible group.
				if (group.MaxSelect > 0 && count > group.MaxSelect) {
					error = string.Format(Translator.GetString("Choose at most {0} in \"{1}\"."), group.MaxSelect, group.Name);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Auto-selects the default option of every hidden group that has none chosen, so modifier
		/// reads, recalls and repricing stay consistent with the mandatory components.
		/// </summary>
		public static ComboSelection Normalize(ComboDefinition def, ComboSelection selection)
		{
			// Works on a clone, so the caller's selection stays unchanged. ItemId always comes
			// from the definition, and def must not be null.
			ComboSelection ret = selection?.Clone() ?? new ComboSelection();
			ret.ItemId = def.ItemId;
			foreach (ComboGroup g in def.HiddenGroups) {
				// Any chosen option satisfies the group. Otherwise the default is added with times
				// 1. A group with no default stays empty.
				if (g.Options.Any(o => ret.Contains(o.Id)))
					continue;
				ComboOption d = g.DefaultOption;
				if (d != null)
					ret.Add(d.Id);
			}
			return ret;
		}

		// ---------------------------------------------------------------- pricing

		/// <summary>
		/// Computes the full price breakdown of a combo at a price level. The base parent price
		/// is the item's level price with VAT; each chosen option contributes its mode-resolved
		/// price with VAT.
		/// </summary>
		public static ComboQuote Quote(ComboDefinition def, ComboSelection selection, PriceGroup priceGroup)
		{
			var ret = new ComboQuote();
			if (def == null)
				return ret;
			Item parent = Item.Cache.GetById(def.ItemId);
			// An unknown parent item leaves BasePrice at 0, but the lines are still priced.
			if (parent != null)
				ret.BasePrice = parent.GetPriceWithVAT(parent.GetPriceGroupPrice(priceGroup), PriceType.Sale);
			// Normalized first, so hidden defaults are priced like chosen options.
			ComboSelection sel = Normalize(def, selection);
			foreach (ComboChoice ch in sel.Choices) {
				ComboOption option = def.FindOption(ch.OptionId);
				Item item = option?.Item;
				if (item == null)
					continue;
				ComboGroup group = def.GroupOf(option);
				// Quantity is per combo: option quantity 0.5 chosen 2 times gives 1.
				ret.Lines.Add(new ComboQuoteLine {
					OptionId = option.Id,
					ItemId = item.Id,
					Name = item.Name,
					Quantity = option.Quantity * ch.Times,
					UnitPrice = item.GetPriceWithVAT(option.PriceFor(priceGroup), PriceType.Sale),
					Mode = option.PriceMode,
					Hidden = group != null && group.Hidden
				});
			}
			return ret;
		}

		// ------------------------------------------------------- build / replace / remove

		/// <summary>
		/// Appends a combo parent plus its selected option children to any detail-carrying
		/// operation. Children carry ParentIdent = parent.OperationDetailIdent and
		/// ComboOptionId. Returns the created parent line.
		/// </summary>
		/// <remarks>
		/// <paramref name="unitQuantity"/> is the parent quantity; its absolute value is used.
		/// </remarks>
		public static T Build<T>(Operation<T> operation, Item combo, ComboDefinition def, ComboSelection selection,
			PriceGroup priceGroup, int locationId, double unitQuantity, string note, int insertAt = -1)
			where T : OperationDetail
		{
			T parent = operation.AddNewDetail();
			parent.LocationId = locationId;
			Item item = parent.AssignItem(combo);
			// A negative quantity is made positive, so Build never creates a negative parent.
			parent.UnitQuantity = Math.Abs(unitQuantity);
			parent.Note = note ?? string.Empty;
			parent.SetVATExempt(false);
			// PriceOut is per base unit, so divide out the line's own unit ratio
			parent.PriceIn = parent.GetItemPriceIn(item);
			parent.PriceOut = combo.GetPriceGroupPrice(priceGroup) / parent.UnitRatio;
			parent.VATEvaluate();
			parent.PriceOutEvaluate();
			parent.TotalEvaluate();
			int index = insertAt;
			// relocate: re-append at the desired index by moving the collection entry
			if (index >= 0 && index < operation.Details.Count - 1) {
				operation.Details.Remove(parent);
				operation.Details.Insert(index, parent);
				index++; // children go right after the parent
			} else
				index = -1;
			AddChildren(operation, parent, def, selection, priceGroup, ref index);
			return parent;
		}

		/// <summary>
		/// Replaces a combo parent's child lines with lines for a new selection, placed right
		/// after the parent, and marks the parent's modifiers as changed.
		/// </summary>
		public static void Replace<T>(Operation<T> operation, T parent, ComboDefinition def, ComboSelection selection,
			PriceGroup priceGroup)
			where T : OperationDetail
		{
			// Removal comes first because dropping unsaved children shifts the parent's index.
			// Saved children stay in the list with quantity 0 and still point to this parent.
			RemoveChildren(operation, parent, true);
			int index = operation.Details.IndexOf(parent) + 1;
			AddChildren(operation, parent, def, selection, priceGroup, ref index);
			parent.IsDirtyModifier = true;
		}

		private static void AddChildren<T>(Operation<T> operation, T parent, ComboDefinition def,
			ComboSelection selection, PriceGroup priceGroup, ref int index)
			where T : OperationDetail
		{
			ComboSelection sel = Normalize(def, selection);
			foreach (ComboChoice ch in sel.Choices) {
				ComboOption option = def.FindOption(ch.OptionId);
				Item item = option?.Item;
				if (item == null)
					continue;
				// The child is appended, then moved only when index is 0 or more.
				T child = operation.AddNewDetail() as T;
				child.LocationId = parent.LocationId;
				Item itemCopy = child.AssignItem(item);
				child.Note = string.Empty;
				child.SetVATExempt(false);
				child.PriceIn = child.GetItemPriceIn(itemCopy);
				// PriceOut is per base unit, so divide out the child's own unit ratio
				child.PriceOut = option.PriceFor(priceGroup) / child.UnitRatio;
				child.VATEvaluate();
				child.PriceOutEvaluate();
				child.TotalEvaluate();
				// Only catalog-priced options leave the sale price non-manual.
				child.ManualSalePrice = option.PriceMode != ComboPriceMode.CatalogPrice;
				// Both the ident and the object link are set. A line that has not been saved has
				// no positive DetailId, so it can only be found through these.
				child.ParentIdent = parent.OperationDetailIdent;
				child.ParentDetail = parent;
				child.ComboOptionId = option.Id;
				// For example, 2 combos × option quantity 0.5 × times 3 gives 3.
				child.Quantity = parent.Quantity * option.Quantity * ch.Times;
				child.TimeStamp = parent.TimeStamp;
				if (index >= 0) {
					operation.Details.Remove(child);
					operation.Details.Insert(index, child);
					index++;
				}
			}
		}

		/// <summary>
		/// Fully removes a combo parent and every direct child line.
		/// </summary>
		public static void Remove<T>(Operation<T> operation, T parent, bool logChange = true)
			where T : OperationDetail
		{
			// Children go first, then the parent.
			RemoveChildren(operation, parent, logChange);
			RemoveLine(operation, parent, logChange);
		}

		private static void RemoveChildren<T>(Operation<T> operation, T parent, bool logChange = true)
			where T : OperationDetail
		{
			foreach (T child in Children(operation.Details, parent).ToList())
				RemoveLine(operation, child, logChange);
		}

		private static void RemoveLine<T>(Operation<T> operation, T line, bool logChange)
			where T : OperationDetail
		{
			int i = operation.Details.IndexOf(line);
			if (i < 0)
				return;
			// A negative DetailId is dropped from the list. Zero or positive ones are zeroed and
			// stay in the list.
			if (line.DetailId < 0)
				operation.RemoveDetail(i, logChange); // a line never saved is dropped outright
			else
				line.Quantity = 0; // a saved line is zeroed instead of removed
		}

		// ------------------------------------------------------------------- helpers

		/// <summary>
		/// Recomputes every child's quantity after the parent's quantity changed, preserving
		/// the per-parent proportions.
		/// </summary>
		public static void SetParentQuantity<T>(Operation<T> operation, T parent, double unitQuantity)
			where T : OperationDetail
		{
			// Shares are read before the parent changes, because they are ratios to the old
			// quantity. Parent 2 with child 3 gives a share of 1.5, so a new parent quantity of 4
			// makes the child 6.
			Dictionary<T, double> share = new Dictionary<T, double>();
			foreach (T child in Children(operation.Details, parent)) {
				// a parent with no quantity gives no fraction: read the child back per combo
				share[child] = Warehouse.Data.Number.IsZero(parent.Quantity)
					? PerComboQuantity(child)
					: child.Quantity / parent.Quantity;
			}
			parent.UnitQuantity = unitQuantity;
			foreach (KeyValuePair<T, double> kv in share)
				kv.Key.Quantity = parent.Quantity * kv.Value;
		}

		/// <summary>
		/// A child's quantity per one combo taken from its option (the component quantity,
		/// or 1 when the option no longer exists).
		/// </summary>
		private static double PerComboQuantity(OperationDetail child)
		{
			if (child.ComboOptionId > 0) {
				// Returns the quantity from the first cached definition that holds this option id.
				foreach (ComboDefinition def in ComboDefinition.Cache.All().Values) {
					ComboOption option = def.FindOption(child.ComboOptionId);
					if (option != null)
						return option.Quantity;
				}
			}
			return 1;
		}

		/// <summary>
		/// The direct child lines of a combo parent.
		/// </summary>
		public static IEnumerable<T> Children<T>(IEnumerable<T> details, OperationDetail parent)
			where T : OperationDetail
		{
			if (parent == null)
				return Enumerable.Empty<T>();
			Guid ident = parent.OperationDetailIdent;
			long id = parent.DetailId;
			return details.Where(d => !ReferenceEquals(d, parent) && IsChildOf(d, ident, id));
		}

		private static bool IsChildOf(OperationDetail d, Guid parentIdent, long parentId)
		{
			// A non-empty ParentIdent decides on its own. ParentDetailId is used only when there
			// is no ident, and only for a saved parent (id > 0).
			if (d.ParentIdent != Guid.Empty)
				return d.ParentIdent == parentIdent;
			return parentId > 0 && d.ParentDetailId == parentId;
		}

		/// <summary>
		/// The parent line of a combo child: its linked parent when present in the details,
		/// else the line matching its ParentIdent (or ParentDetailId when it has no ident).
		/// </summary>
		public static T ParentOf<T>(IEnumerable<T> details, OperationDetail child)
			where T : OperationDetail
		{
			if (child == null || !child.IsComboChild)
				return null;
			T linked = child.ParentDetail as T;
			// The object link counts only while that line is still in these details. Otherwise the
			// lookup falls back to the ident or id.
			if (linked != null && details.Contains(linked))
				return linked;
			return details.FirstOrDefault(d => !ReferenceEquals(d, child) &&
				(child.ParentIdent != Guid.Empty
					? d.OperationDetailIdent == child.ParentIdent
					: child.ParentDetailId > 0 && d.DetailId == child.ParentDetailId));
		}

		public static bool HasChildren<T>(IEnumerable<T> details, OperationDetail line)
			where T : OperationDetail
		{
			return Children(details, line).Any();
		}

		public static bool IsComboLine<T>(IEnumerable<T> details, OperationDetail line)
			where T : OperationDetail
		{
			return line != null && (line.IsComboChild || HasChildren(details, line));
		}

		/// <summary>
		/// The idents of every line that is the parent of a combo child in the details.
		/// </summary>
		public static HashSet<Guid> ParentIdents<T>(IEnumerable<T> details)
			where T : OperationDetail
		{
			List<T> all = details.ToList();
			HashSet<Guid> ret = new HashSet<Guid>();
			foreach (T d in all) {
				if (!d.IsComboChild)
					continue;
				T parent = ParentOf(all, d);
				if (parent != null)
					ret.Add(parent.OperationDetailIdent);
			}
			return ret;
		}

		/// <summary>
		/// Re-links every combo child to its parent line, found by ParentIdent or else by
		/// ParentDetailId, and refreshes the child's parent fields from that line.
		/// </summary>
		public static void LinkComboLines<T>(IEnumerable<T> details)
			where T : OperationDetail
		{
			List<T> all = details.ToList();
			if (all.Count == 0)
				return;
			Dictionary<Guid, T> byIdent = new Dictionary<Guid, T>();
			Dictionary<long, T> byId = new Dictionary<long, T>();
			foreach (T d in all) {
				// With duplicate idents, the later line wins.
				byIdent[d.OperationDetailIdent] = d;
				if (d.DetailId > 0)
					byId[d.DetailId] = d;
			}
			foreach (T d in all) {
				if (!d.IsComboChild)
					continue;
				T parent = null;
				if (d.ParentIdent != Guid.Empty)
					byIdent.TryGetValue(d.ParentIdent, out parent);
				if (parent == null && d.ParentDetailId > 0)
					byId.TryGetValue(d.ParentDetailId, out parent);
				// A child pointing at itself is left as it is. The ident is rewritten to the
				// parent's, and ParentDetailId becomes 0 for an unsaved parent.
				if (parent != null && parent != d) {
					d.ParentDetail = parent;
					d.ParentIdent = parent.OperationDetailIdent;
					d.ParentDetailId = parent.DetailId > 0 ? parent.DetailId : 0;
				}
			}
		}

		/// <summary>
		/// Points each copied child at the copy of its source parent. For a source listed twice,
		/// the first pair wins. A child whose parent has no copy, or whose parent's copy is the
		/// child itself, loses its ParentDetail but keeps its other parent fields.
		/// </summary>
		public static void LinkCopies<TSource, TCopy>(IEnumerable<TSource> sources,
			IList<KeyValuePair<TSource, TCopy>> pairs)
			where TSource : OperationDetail
			where TCopy : OperationDetail
		{
			List<TSource> sourceTree = sources.ToList();
			Dictionary<TSource, TCopy> copyOf = new Dictionary<TSource, TCopy>();
			foreach (KeyValuePair<TSource, TCopy> pair in pairs)
				if (!copyOf.ContainsKey(pair.Key))
					copyOf[pair.Key] = pair.Value;
			foreach (KeyValuePair<TSource, TCopy> pair in pairs) {
				TSource source = pair.Key;
				TCopy copy = pair.Value;
				if (!source.IsComboChild)
					continue;
				TSource parent = ParentOf(sourceTree, source);
				TCopy copyParent;
				if (parent == null || !copyOf.TryGetValue(parent, out copyParent) || copyParent == copy) {
					copy.ParentDetail = null;
					continue;
				}
				copy.ParentDetail = copyParent;
				copy.ParentIdent = copyParent.OperationDetailIdent;
				copy.ParentDetailId = copyParent.DetailId > 0 ? copyParent.DetailId : 0;
			}
		}

		public static ComboSelection InferSelection<T>(ComboDefinition def, IEnumerable<T> details, T parent)
			where T : OperationDetail
		{
			// Works back from the child lines: times = child quantity / parent quantity / option
			// quantity. Child 6, parent 2 and option 1.5 give times 2. The result is rounded to 3
			// places and never goes below 1.
			ComboSelection sel = new ComboSelection { ItemId = def.ItemId };
			HashSet<long> consumed = new HashSet<long>();
			double parentQty = Warehouse.Data.Number.IsZero(parent.Quantity) ? 1 : parent.Quantity;
			foreach (T child in Children(details, parent)) {
				// Zeroed children, such as removed saved lines, add nothing.
				if (Warehouse.Data.Number.IsZero(child.Quantity))
					continue;
				ComboOption option = child.ComboOptionId > 0 ? def.FindOption(child.ComboOptionId) : null;
				if (option == null) {
					// This handles children without an option id, matched by item. Options from
					// single-choice groups are marked consumed, so a second child with the same
					// item matches a later option.
					option = def.Groups.SelectMany(g => g.Options).FirstOrDefault(o => o.ItemId == child.ItemId && !consumed.Contains(o.Id));
				}
				if (option == null)
					continue;
				double perCombo = option.Quantity > 0 ? child.Quantity / parentQty / option.Quantity : 1;
				sel.Add(option.Id, Math.Max(1, Math.Round(perCombo, 3)));
				ComboGroup selected = def.GroupOf(option);
				if (selected != null && selected.MaxSelect == 1)
					consumed.Add(option.Id);
			}
			return sel;
		}

		/// <summary>
		/// Human summary of a combo's children for printouts ("2 × Name, Name"), with the
		/// parent's quantity factored out. Pass the already-enumerated and filtered details.
		/// </summary>
		public static string ComponentsText<T>(IEnumerable<T> details, T parent, bool includeHidden = true)
			where T : OperationDetail
		{
			List<string> parts = new List<string>();
			foreach (T child in Children(details, parent)) {
				if (Warehouse.Data.Number.IsZero(child.Quantity))
					continue;
				// Quantities are shown per combo: parent 2 with child 4 gives "2 × Name", and
				// exactly 1 shows the name alone. With a zero parent, the child quantity is used
				// as it stands.
				double per = Warehouse.Data.Number.IsZero(parent.Quantity) ? child.Quantity : child.Quantity / parent.Quantity;
				string name = child.UnitItemName;
				parts.Add(Warehouse.Data.Number.IsEqualTo(per, 1) ? name : Quantity.ToString(per) + " × " + name);
			}
			return string.Join(", ", parts);
		}
	}
}
