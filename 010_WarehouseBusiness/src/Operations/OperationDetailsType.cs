namespace Warehouse.Business.Operations
{
	/// <summary>
	/// Which of an operation's two lists of lines a transformation takes: its details (a
	/// production's ingredients) or its additional details (a production's products).
	/// </summary>
	[Flags]
	public enum OperationDetailsType
	{
		None = 0,
		Details = 1,
		AdditionalDetails = 2,
		All = Details | AdditionalDetails,
		/// <summary>The lines of the operation as they are.</summary>
		Source = Details,
		Products = AdditionalDetails
	}
}
