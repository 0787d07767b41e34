namespace Warehouse.Presentation
{
	/// <summary>The restricted resources that gate whole sections of the program.</summary>
	public static class AccessRestrictionSection
	{
		/// <summary>Editing saved operations: the restriction of the Operations menu.</summary>
		public const string EditOperationsRestriction = "mnuOperations";
	}
}
