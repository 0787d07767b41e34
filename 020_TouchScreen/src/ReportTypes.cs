/// <summary>
/// The reports an end-of-day button runs (EndOfDayReportDialog checks them, ReportPrinter prints
/// them); the custom end-of-day actions add their own Type numbers beside these. EndShift is 6:
/// the end-of-day run checks the operators' open orders for it.
/// </summary>
internal enum ReportTypes
{
	SalesBySalesOperators,
	PrintSalesByCustomPaymentType,
	PrintSalesByOperatorAndPaymentType,
	PrintSalesByLocation,
	PrintSalesByItem,
	PrintSalesByItemGroup,
	EndShift,
	PrintSalesByMainItemGroup,
	PrintCorrections,
	PrintDiscounts,
	XReport,
	ZReport
}
