using Warehouse.Business.Operations;

namespace Warehouse.Presentation.Preview
{
	/// <summary>The preview of a transfer: the locations it moved the goods from and to, its user and lines.</summary>
	public class PreviewTransfer : PreviewOperation<Transfer, TransferDetail>
	{
		public PreviewTransfer ()
		{
			PartnerVisible = false;
			DstLocationVisible = true;
			Show (null);
		}

		public override void LoadOperation (object shown)
		{
			Show ((Transfer) shown);
		}
	}
}
