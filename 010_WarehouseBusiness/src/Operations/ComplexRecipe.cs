using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class ComplexRecipeDetail : OperationDetail
	{
	}

	/// <summary>
	/// What a production takes and gives: its materials are the rows of type 22 and its products
	/// the rows of type 23 under the recipe's number. A recipe moves no stock.
	/// </summary>
	public class ComplexRecipe : Operation<ComplexRecipeDetail>
	{
		public const int MaterialType = 22;
		public const int ProductType = 23;

		private BindingList<ComplexRecipeDetail> detailsProd = new BindingList<ComplexRecipeDetail> ();

		public ComplexRecipe ()
		{
			operationType = OperationType.ComplexRecipe;
		}

		/// <summary>The materials.</summary>
		public BindingList<ComplexRecipeDetail> DetailsMat => details;

		/// <summary>The products.</summary>
		public BindingList<ComplexRecipeDetail> DetailsProd => detailsProd;

		public override void LoadDetails ()
		{
			details = LoadLines (MaterialType);
			detailsProd = LoadLines (ProductType);
		}

		private BindingList<ComplexRecipeDetail> LoadLines (int type)
		{
			return new BindingList<ComplexRecipeDetail> (BusinessDomain.DataAccessProvider.ExecuteList<ComplexRecipeDetail> (
				"SELECT ID AS Id, GoodID AS ItemId, Qtty AS Quantity, PriceIn, PriceOut, Note FROM operations WHERE OperType = @type AND Acct = @id ORDER BY ID",
				new DbParam ("type", type), new DbParam ("id", id)));
		}

		/// <summary>The recipes that give the item, with their lines.</summary>
		public static ComplexRecipe [] GetAllByProductId (long itemId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND GoodID = @item ORDER BY Acct",
				new DbParam ("type", ProductType), new DbParam ("item", itemId))
				.Select (acct => {
					var recipe = new ComplexRecipe { Id = acct };
					recipe.LoadDetails ();
					return recipe;
				}).ToArray ();
		}
	}
}
