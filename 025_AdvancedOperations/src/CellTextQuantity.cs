using Warehouse.Component.ListView;

/// <summary>
/// The read-only quantity cell of the consignment pages: what remains consigned on the line
/// (<c>RemainingConsignedQuantity</c>), the most that may still be sold or returned.
/// </summary>
class CellTextQuantity : CellTextNumber
{
	public CellTextQuantity (int fixedDigits)
		: base ("RemainingConsignedQuantity")
	{
		FixedDigits = fixedDigits;
	}

	/// <summary>A cell whose column is marked by the picture named (pictures that are missing are left blank).</summary>
	public CellTextQuantity (string image)
		: this (-1)
	{
	}
}
