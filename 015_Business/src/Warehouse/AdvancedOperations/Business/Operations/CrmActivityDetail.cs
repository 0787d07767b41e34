/*
 * Detail row type for CrmActivity. The second constructor fills a new detail from another detail
 * through Populate.
 */
using Warehouse.Data;
using Warehouse.Business.Operations;

namespace Warehouse.AdvancedOperations.Business.Operations
{
	public class CrmActivityDetail: OperationDetail
	{
		public CrmActivityDetail () : base ()
		{
		}

		public CrmActivityDetail (OperationDetail sourceDetail, bool fullCopy)
		{
			this.Populate (sourceDetail, fullCopy);
		}
	}
}
