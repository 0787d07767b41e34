using System.Linq;
using Warehouse.AdvancedOperations;
using Warehouse.Business.Entities;
using Warehouse.Business.Operations;
using Warehouse.Data;
using Xunit;
using Item = Warehouse.Business.Entities.Item;

namespace Warehouse.Tests
{
	/// <summary>025's related documents helper: the operations a transformation links an operation to, and the arrow its list shows.</summary>
	[Collection ("ModulesDatabase")]
	public class RelatedDocumentsTests
	{
		internal static Sale SavedSale ()
		{
			var sale = new Sale { PartnerId = new Partner { Name = "Client" }.CommitChanges ().Id };
			sale.Details.Add (new SaleDetail { ItemId = new Item { Name = "Tea" }.CommitChanges ().Id, ItemName = "Tea", Quantity = 1, PriceOut = 5 });
			sale.Commit ();
			return sale;
		}

		internal static void Transform (Operation from, Operation to) =>
			new Transformation { FromOperationId = from.Id, FromOperationType = from.OperationType, ToOperationId = to.Id, ToOperationType = to.OperationType }.CommitChanges ();

		[Theory]
		[InlineData ("SQLite")]
		[InlineData ("MySQL")]
		public void ASaleMadeFromAnotherShowsItsSourceAndItsChild (string kind) => BusinessServicesTests.Run (kind, provider => {
			Sale first = SavedSale (), second = SavedSale (), third = SavedSale (), alone = SavedSale ();
			Transform (first, second);
			Transform (second, third);
			// a transformation into an operation no longer there is left out
			new Transformation { FromOperationId = third.Id, FromOperationType = OperationType.Sale, ToOperationId = 999, ToOperationType = OperationType.Sale }.CommitChanges ();

			Assert.Equal (TransformationDirection.Child, RelatedDocumentsHelper.GetRelatedDocumentsDirection (OperationType.Sale, first.Id));
			Assert.Equal (TransformationDirection.Both, RelatedDocumentsHelper.GetRelatedDocumentsDirection (OperationType.Sale, second.Id));
			Assert.Equal (TransformationDirection.Source, RelatedDocumentsHelper.GetRelatedDocumentsDirection (OperationType.Sale, third.Id));
			Assert.Null (RelatedDocumentsHelper.GetRelatedDocumentsDirection (OperationType.Sale, alone.Id));

			var related = RelatedDocumentsHelper.GetRelatedDocuments (OperationType.Sale, second.Id).ToList ();
			Assert.Equal (new [] { (first.Id, TransformationDirection.Source), (third.Id, TransformationDirection.Child) },
				related.Select (o => (o.Id, o.TransformationDirection)));
			Assert.Equal (first.Date.Date, related [0].Date.Date);
			Assert.Equal ("<->", RelatedDocumentsHelper.GetArrowString (TransformationDirection.Both));
		});
	}
}
