/// <summary>
/// Transaction kinds with explicit codes; values run 49 to 57, then jump to 65, so they are not
/// consecutive.
/// </summary>
internal enum MessageKind2
{
	Sale = 49,
	CashBack = 50,
	SalePlusCashBack = 51,
	SaleWithCardholderId = 52,
	CashBackWithCardholderId = 53,
	SalePlusCashBackWithCardholderId = 54,
	SalePlusPointsWithCardholderId = 55,
	SalePlusCashBackPlusPointsWithCardholderId = 56,
	PointsWithCardholderId = 57,
	PayWithPointsWithCardholderId = 65,
	PayWithPointsAsCashWithCardholderId = 66,
	ClosePeriod = 67,
	Installment = 68
}
