using Warehouse.Data;

namespace Warehouse.Business.Entities
{
	public partial class ViewProfile
	{
		[DbColumn ("ShowTabs")]
		public bool ShowTabs { get; set; } = true;
	}
}
