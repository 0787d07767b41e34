/*
 * Exchanger contract that reads operations from a file into an out array.
 */
using Warehouse.Business.Exchange;
using Warehouse.Business.Operations;

namespace Warehouse.Exchange.Exchangers
{
    internal interface IOperationImporter: IDataExchanger
    {
		void Import (string file, out Operation [] data);
    }
}
