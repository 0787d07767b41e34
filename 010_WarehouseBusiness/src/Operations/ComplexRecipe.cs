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
	public class ComplexRecipe : Operation<ComplexRecipeDetail>, ICacheableEntity<ComplexRecipe>
	{
		public static CacheEntityCollection<ComplexRecipe> Cache { get; } = new CacheEntityCollection<ComplexRecipe> ();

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

		public BindingList<ComplexRecipeDetail> Ingredients => details;

		public BindingList<ComplexRecipeDetail> Products => detailsProd;

		/// <summary>The recipe's name: that of the item it gives.</summary>
		public string Name { get; set; }

		public override OperationDetail AddNewAdditionalGenericDetail ()
		{
			return detailsProd.AddNew ();
		}

		public override void LoadDetails ()
		{
			details = LoadLines (MaterialType);
			detailsProd = LoadLines (ProductType);
		}

		/// <summary>Every recipe, with its lines.</summary>
		public static ComplexRecipe [] GetAll ()
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT Acct FROM operations WHERE OperType = @type ORDER BY Acct", new DbParam ("type", ProductType))
				.Select (GetById).ToArray ();
		}

		/// <summary>The recipe of the number with its lines, or null.</summary>
		public static ComplexRecipe GetById (long id)
		{
			return LoadById<ComplexRecipe> (id);
		}

		/// <summary>The products take the cost of the materials, shared by their quantities.</summary>
		public void RecalculatePrices ()
		{
			ComplexProduction.SpreadCost (details, detailsProd);
		}

		/// <summary>Saves the materials and the products, which move no stock; a new recipe gets its number.</summary>
		public void CommitChanges ()
		{
			CommitLines (MaterialType, 0, details, ProductType, 0, detailsProd);
		}

		/// <summary>The recipes that give the item, with their lines.</summary>
		public static ComplexRecipe [] GetAllByProductId (long itemId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND GoodID = @item ORDER BY Acct",
				new DbParam ("type", ProductType), new DbParam ("item", itemId))
				.Select (GetById).ToArray ();
		}
	}
}
