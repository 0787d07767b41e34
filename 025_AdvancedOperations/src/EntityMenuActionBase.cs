using System;
using System.Collections.Generic;

using Warehouse.Data;
using Warehouse.Business;
using Warehouse.Presentation;
using Warehouse.Business.Operations;
using Warehouse.Component.Printing;
using Warehouse.Component;
using Warehouse.Business.Entities;
using System.Linq;

using E = Warehouse.AdvancedOperations.Business.Operations;

abstract partial class EntityMenuActionBase : IEntityMenuAction
{
	/// <summary>
	/// True if any selected operation row is a booking. Rows with an unreadable type are logged and
	/// skipped.
	/// </summary>
	protected static bool AnyBookingSelected(List<SourceItemId> l)
	{
		foreach (SourceItemId w in l)
		{
			if(w.Table != DbTable.Operation)
			{
				continue;
			}

			// Reads the operation or document field, whichever one the row has.
			object t = w.GetValue(new[] { DataField.OperationType, DataField.DocumentOperationType });
			if (t == null)
			{
				continue;
			}
			
			object i = w.GetValue(new[] { DataField.OperationNumber, DataField.DocumentOperationNumber });
			if (i == null)
			{
				continue;
			}
			
			try
			{
				OperationType r = (OperationType)Enum.ToObject(typeof(OperationType), t);
				if (r != OperationType.Booking)
				{
					continue;
				}

				return true;
			}
			catch (Exception x1)
			{
				ErrorHandling.LogException(x1);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Returns each selected booking at most once, loaded with its details, and only if at least
	/// one additional detail passes IsValidAdditionalDetail.
	/// </summary>
	protected static List<E.Booking> GetBookingsFromSelection(List<SourceItemId> l) 
	{
		HashSet<long> h = new HashSet<long>();
		List<E.Booking> r = new List<E.Booking>();
		// Drops selection entries that are equal before any lookup.
		foreach (SourceItemId z in l.GroupBy(e => e).Select(es => es.Key))
		{
			DbTable? t = z.Table;
			if (!(t == DbTable.Operation))
			{
				continue;
			}

			object i = z[DataField.OperationType];
			if (i == null)
			{
				continue;
			}

			object n = z[DataField.OperationNumber];
			if (n == null)
			{
				continue;
			}

			try
			{
				OperationType ot = (OperationType)Enum.ToObject(typeof(OperationType), i);
				if (ot != OperationType.Booking)
				{
					continue;
				}

				long m = Convert.ToInt64(n);
				// Non-positive numbers are skipped, and numbers already seen are skipped, so the
				// same booking is not loaded twice.
				if (m <= 0 || h.Contains(m))
				{
					continue;
				}
				h.Add(m);

				E.Booking x = E.Booking.GetById(m);
				if (x == null)
				{
					continue;
				}
				// Details must be loaded before the additional-detail filter can see them.
				x.LoadDetails(false);
				if (x.AdditionalDetails.Any(IsValidAdditionalDetail))
				{
					r.Add(x);
				}
			}
			catch (Exception x1)
			{
				// A failure on one row is logged and does not stop processing of the other rows.
				ErrorHandling.LogException(x1);
			}
		}

		return r;
	}
	
	#region IEntityMenuAction implementation

	public abstract int Priority { get; }

	public Gtk.Widget GetMenuImage()
	{
		return FormHelper.LoadImage("AdvancedOperations.Resources.Images.Icons.entity-menu-sales-orders-16.png");
	}

	public abstract string MenuLabel { get; }

	public abstract bool AvailableForSelection(System.Collections.Generic.List<Warehouse.Data.SourceItemId> list);

	public abstract EntityMenuActionResult Execute(System.Collections.Generic.List<Warehouse.Data.SourceItemId> list, string windowLabel);

	#endregion
}
