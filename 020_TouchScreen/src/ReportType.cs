/// <summary>
/// The reports an end-of-day report runs, by the number kept in its list (CustomEndOfDayReport's
/// ReportIds); numbers past these go to the add-ins' end-of-day actions.
/// </summary>
internal enum ReportType
{
	SalesByUser,
	TurnoverByUserAndPaymentMethod,
	TurnoverAndQuantityByPaymentMethod,
	SalesByRestaurantLocations,
	SalesByItems,
	SalesByItemsForOneLocation,
	SalesByMainItemsGroups,
	CorrectionsTotal,
	SalesByDiscount,
	DailyXReport,
	DailyZReport
}
