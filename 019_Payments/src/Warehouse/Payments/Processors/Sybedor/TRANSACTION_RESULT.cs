/*
 * Transaction outcomes numbered from zero, so an unset result reads as APPROVED.
 */
namespace Warehouse.Payments.Processors.Sybedor {

	public enum TRANSACTION_RESULT
	{
		APPROVED = 0,
		DECLINED = 1,
		ERROR = 2,
		TRY_OTHER_IF = 3,
		TRY_AGAIN = 4
	};
}
