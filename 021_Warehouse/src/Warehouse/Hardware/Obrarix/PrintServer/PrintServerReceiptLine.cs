/*
 * Empty abstract base that lets every receipt line type share one list.
 */
namespace Warehouse.Hardware.Obrarix.PrintServer
{
	public abstract class PrintServerReceiptLine
	{
		protected PrintServerReceiptLine()
		{
		}
	}
}
