using Warehouse.Business.Entities;

namespace Warehouse.Presentation
{
	public abstract partial class WbpBase
	{
		/// <summary>The stored look of the page, kept under a name; null when the page has none.</summary>
		public virtual ViewProfile ViewProfile
		{
			get { return null; }
		}
	}
}
