namespace Warehouse.AdvancedOperations.Resources
{
	/// <summary>
	/// The add-in's string resources (Warehouse.AdvancedOperations.Resources.Strings): each text is
	/// read by its name from the resources embedded in the assembly. The resource itself is not in
	/// the first commit and none is shipped, so a read stops with MissingManifestResourceException.
	/// </summary>
	internal static class Strings
	{
		static System.Resources.ResourceManager resourceManager;

		internal static System.Resources.ResourceManager ResourceManager =>
			resourceManager ?? (resourceManager = new System.Resources.ResourceManager ("Warehouse.AdvancedOperations.Resources.Strings", typeof (Strings).Assembly));

		static string Get (string name) => ResourceManager.GetString (name);

		internal static string Consignment => Get (nameof (Consignment));
		internal static string DebitNote => Get (nameof (DebitNote));
		internal static string DebitNoteDescription => Get (nameof (DebitNoteDescription));
		internal static string DebitNoteHelpFile => Get (nameof (DebitNoteHelpFile));
		internal static string DebitNoteInsufficientAvailability => Get (nameof (DebitNoteInsufficientAvailability));
		internal static string DebitNoteNoValidRows => Get (nameof (DebitNoteNoValidRows));
		internal static string Document => Get (nameof (Document));
		internal static string DocumentDate => Get (nameof (DocumentDate));
		internal static string EditDebitNote => Get (nameof (EditDebitNote));
		internal static string EditOperation => Get (nameof (EditOperation));
		internal static string NewDebitNote => Get (nameof (NewDebitNote));
		internal static string Print => Get (nameof (Print));
		internal static string RecordOfPrice => Get (nameof (RecordOfPrice));
		internal static string SellPriceWithVat => Get (nameof (SellPriceWithVat));
		internal static string UnableToProcessLoyaltyOperation => Get (nameof (UnableToProcessLoyaltyOperation));
	}
}
