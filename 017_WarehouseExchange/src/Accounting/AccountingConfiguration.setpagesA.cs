using System.Linq;
using Warehouse.Business;
using Warehouse.Business.Entities;

namespace Warehouse.Exchange.Accounting
{
	partial class AccountingConfiguration
	{
		/// <summary>The stored accounting category map of this workstation, or null.</summary>
		static CustomConfig GetAccountingCategoryItemsGroupConfigData ()
		{
			long workstation = BusinessDomain.CurrentWorkstation.Id;
			return CustomConfig.Get ("accounting", string.Empty, string.Empty, "categoryItemMap").FirstOrDefault (config => config.WorkstationId == workstation);
		}
	}
}
