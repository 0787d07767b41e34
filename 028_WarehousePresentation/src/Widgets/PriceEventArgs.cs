using System;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Widgets
{
	/// <summary>A price of a price group typed in the item editor.</summary>
	public class PriceEventArgs : EventArgs
	{
		public PriceGroup PriceGroup { get; set; }
		public double Value { get; set; }
	}
}
