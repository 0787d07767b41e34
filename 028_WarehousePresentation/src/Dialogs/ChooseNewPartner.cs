using System.Linq;
using Warehouse.Business.Entities;

namespace Warehouse.Presentation.Dialogs
{
	/// <summary>The partners to pick one from, the given one selected at first.</summary>
	public class ChooseNewPartner : ChooseEditPartner
	{
		public ChooseNewPartner (Partner partner) : base (true, string.Empty)
		{
			selectedId = partner?.Id;
			ReinitializeGrid (false, null);
		}

		public Partner Selected => SelectedItems.FirstOrDefault ();
	}
}
