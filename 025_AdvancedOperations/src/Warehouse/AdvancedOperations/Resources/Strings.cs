namespace Warehouse.AdvancedOperations.Resources
{
	/// <summary>
	/// The add-in's string resources (Warehouse.AdvancedOperations.Resources.Strings): each text is
	/// read by its name from the resources embedded in the assembly (the consignment sale page
	/// reads them as CRTranslator). The resource itself is not
	/// shipped, so a read stops with MissingManifestResourceException.
	/// </summary>
	internal static class Strings
	{
		static System.Resources.ResourceManager resourceManager;

		internal static System.Resources.ResourceManager ResourceManager =>
			resourceManager ?? (resourceManager = new System.Resources.ResourceManager ("Warehouse.AdvancedOperations.Resources.Strings", typeof (Strings).Assembly));

		static string Get (string name) => ResourceManager.GetString (name);

		internal static string BookingPrintPreview => Get (nameof (BookingPrintPreview));
		internal static string ConfirmSaveEditedConsignment => Get (nameof (ConfirmSaveEditedConsignment));
		internal static string ConfirmSaveNewConsignment => Get (nameof (ConfirmSaveNewConsignment));
		internal static string Consignment => Get (nameof (Consignment));
		internal static string ConsignmentSaleAdd => Get (nameof (ConsignmentSaleAdd));
		internal static string ConsignmentCardTitle => Get (nameof (ConsignmentCardTitle));
		internal static string ContinueWorkOnOperation => Get (nameof (ContinueWorkOnOperation));
		internal static string CreateNewConsignmentSale => Get (nameof (CreateNewConsignmentSale));
		internal static string DebitNote => Get (nameof (DebitNote));
		internal static string DebitNoteDescription => Get (nameof (DebitNoteDescription));
		internal static string DebitNoteHelpFile => Get (nameof (DebitNoteHelpFile));
		internal static string DebitNoteInsufficientAvailability => Get (nameof (DebitNoteInsufficientAvailability));
		internal static string DebitNoteNoValidRows => Get (nameof (DebitNoteNoValidRows));
		internal static string Document => Get (nameof (Document));
		internal static string DocumentDate => Get (nameof (DocumentDate));
		internal static string EditDebitNote => Get (nameof (EditDebitNote));
		internal static string EditOperation => Get (nameof (EditOperation));
		internal static string FailedToPrintWhileLoadingFromServer => Get (nameof (FailedToPrintWhileLoadingFromServer));
		internal static string InsufficientAvailability => Get (nameof (InsufficientAvailability));
		internal static string NewDebitNote => Get (nameof (NewDebitNote));
		internal static string OperationEmpty => Get (nameof (OperationEmpty));
		internal static string Print => Get (nameof (Print));
		internal static string RecordOfPrice => Get (nameof (RecordOfPrice));
		internal static string SellPriceWithVat => Get (nameof (SellPriceWithVat));
		internal static string Stock => Get (nameof (Stock));
		internal static string TestWarningMessageText1 => Get (nameof (TestWarningMessageText1));
		internal static string TestWarningMessageText2 => Get (nameof (TestWarningMessageText2));
		internal static string UnableToProcessLoyaltyOperation => Get (nameof (UnableToProcessLoyaltyOperation));
		internal static string WarnOperationConsignmentHasNoRows => Get (nameof (WarnOperationConsignmentHasNoRows));
		internal static string WarnSaveEditedConsignment => Get (nameof (WarnSaveEditedConsignment));
		internal static string WarnSaveNewConsignment => Get (nameof (WarnSaveNewConsignment));
	}
}
