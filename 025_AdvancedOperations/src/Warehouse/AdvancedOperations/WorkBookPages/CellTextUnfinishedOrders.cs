/*
 * Right-aligned text cell that shows a double only when it is positive, formatted through
 * Quantity.ToString, and paints such cells blue in the normal state; zero, negative or non-double
 * values show empty text in the default style.
 */
using System;
using Warehouse.Business;
using Warehouse.Business.Entities;
using Warehouse.Component;
using Warehouse.Component.ListView;

namespace Warehouse.AdvancedOperations.WorkBookPages
{
	public class CellTextUnfinishedOrders : CellText
	{
		/// <summary>
		/// One shared style instance is reused for every cell.
		/// </summary>
		static readonly PangoStyle activeStyle = new PangoStyle { Color = Colors.Blue };
		public CellTextUnfinishedOrders(string propertyName) : base(propertyName)
		{
			Alignment = Pango.Alignment.Right;
		}

		public override string ObjectToString(CellPosition position, object obj)
		{
			if (obj is double)
			{
				var doubleObj = (double)obj;
				if (doubleObj > 0)
				{
					return Quantity.ToString(doubleObj);
				}
			}
			return String.Empty;
		}

		public override void GetCellStyle(object sender, CellStyleQueryEventArgs args)
		{
			if (args.State == Gtk.StateType.Normal)
			{
				// Colours by boundObject only, and leaves the style alone in any state other than
				// Normal.
				if (boundObject is double)
				{
					var doubleObj = (double)boundObject;
					if (doubleObj > 0)
					{
						args.Style = activeStyle;
					}
				}
			}
			base.GetCellStyle(sender, args);
		}
	}
}
