/// <summary>
/// The keys of the errors of a Tanzania fiscal receipt printer that the bureau's finalizer acts
/// on, set in a device's <see cref="Warehouse.Business.Devices.ErrorState"/>.
/// </summary>
internal static class TzErrorState
{
	/// <summary>The printer lacks the VAT code of a receipt's line; a daily Z report sets it again.</summary>
	public const string MissingVatCode = "_ErrMissingVatCode_";

	/// <summary>The daily Z report ended with a warning or an error.</summary>
	public const string ZReportWarningOrError = "_ErrZReportWarningOrError_";
}
