/*
 * Provides a base for entity menu actions that work on bookings picked from a selection of rows.
 * It has two helpers. One cheaply tests whether any selected row is a booking operation. The other
 * turns the selection into loaded bookings that have at least one valid additional detail. Derived
 * actions supply the priority, label, availability test and execution, while the menu image is
 * shared.
 */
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
	/// Returns true at the first row from the operations table whose type converts to Booking and
	/// whose number is present. It skips rows from other tables and rows missing either field, and
	/// logs and skips rows whose type can't be converted. An empty list gives false.
	/// </summary>
	protected static bool AnyBookingSelected(List<SourceItemId> l)
	{
		foreach (SourceItemId row in l)
		{
			if(row.Table != DbTable.Operation)
			{
				continue;
			}

			// Both the operation and the document variant of each field are passed here, while
			// GetBookingsFromSelection reads only OperationType and OperationNumber.
			object operationType = row.GetValue(new[] { DataField.OperationType, DataField.DocumentOperationType });
			if (operationType == null)
			{
				continue;
			}
			
			object operationNumber = row.GetValue(new[] { DataField.OperationNumber, DataField.DocumentOperationNumber });
			if (operationNumber == null)
			{
				continue;
			}
			
			try
			{
				OperationType type = (OperationType)Enum.ToObject(typeof(OperationType), operationType);
				if (type != OperationType.Booking)
				{
					continue;
				}

				return true;
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// Loads each booking behind the selection once and keeps it only if at least one additional
	/// detail passes IsValidAdditionalDetail. Numbers of zero or less are skipped. A failure on one
	/// row is logged and the loop goes on, so the result can be shorter than the selection or
	/// empty.
	/// </summary>
	protected static List<E.Booking> GetBookingsFromSelection(List<SourceItemId> l) 
	{
		HashSet<long> seenNumbers = new HashSet<long>();
		List<E.Booking> bookings = new List<E.Booking>();
		// Grouping on the rows themselves keeps one row per equal SourceItemId, and seenNumbers
		// below also catches distinct rows that point to the same booking number.
		foreach (SourceItemId row in l.GroupBy(e => e).Select(es => es.Key))
		{
			DbTable? table = row.Table;
			if (!(table == DbTable.Operation))
			{
				continue;
			}

			object operationType = row[DataField.OperationType];
			if (operationType == null)
			{
				continue;
			}

			object operationNumber = row[DataField.OperationNumber];
			if (operationNumber == null)
			{
				continue;
			}

			try
			{
				OperationType ot = (OperationType)Enum.ToObject(typeof(OperationType), operationType);
				if (ot != OperationType.Booking)
				{
					continue;
				}

				long number = Convert.ToInt64(operationNumber);
				if (number <= 0 || seenNumbers.Contains(number))
				{
					continue;
				}
				seenNumbers.Add(number);

				E.Booking booking = E.Booking.GetById(number);
				if (booking == null)
				{
					continue;
				}
				// Details must be loaded here because AdditionalDetails is inspected on the next
				// line.
				booking.LoadDetails(false);
				if (booking.AdditionalDetails.Any(IsValidAdditionalDetail))
				{
					bookings.Add(booking);
				}
			}
			catch (Exception ex)
			{
				ErrorHandling.LogException(ex);
			}
		}

		return bookings;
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
