using System.ComponentModel;
using Warehouse.Business.Entities;
using Warehouse.Data;

namespace Warehouse.Business.Operations
{
	public class ComplexProductionDetail : OperationDetail
	{
		/// <summary>The recipe the line came from; its other lines follow the line's quantity.</summary>
		public ComplexRecipe SourceRecipe { get; set; }

		/// <summary>
		/// Sets the quantity; a line from a recipe brings the production's other lines of that
		/// recipe to the same proportion of the recipe.
		/// </summary>
		public void QuantityEvaluate (double quantity, ComplexProduction production)
		{
			ComplexRecipe recipe = SourceRecipe;
			double recipeQuantity = recipe == null ? 0 : RecipeQuantity (recipe, production, this);
			Quantity = quantity;
			if (recipeQuantity <= 0)
				return;

			double factor = quantity / recipeQuantity;
			foreach (ComplexProductionDetail line in production.DetailsMat.Concat (production.DetailsProd))
				if (!ReferenceEquals (line, this) && ReferenceEquals (line.SourceRecipe, recipe))
					line.Quantity = Number.Round (RecipeQuantity (recipe, production, line) * factor, 4);
		}

		/// <summary>What the recipe has of the line's item, among its products or its materials as the line is.</summary>
		private static double RecipeQuantity (ComplexRecipe recipe, ComplexProduction production, ComplexProductionDetail line)
		{
			var lines = production.DetailsProd.Contains (line) ? recipe.DetailsProd : recipe.DetailsMat;
			return lines.Where (l => l.ItemId == line.ItemId).Sum (l => l.Quantity);
		}
	}

	/// <summary>
	/// Materials turned into products at a location: the materials leave the stock as rows of type
	/// 24 and the products enter it as rows of type 25, under the production's number.
	/// </summary>
	public class ComplexProduction : Operation<ComplexProductionDetail>
	{
		public const int MaterialType = 24;
		public const int ProductType = 25;

		private BindingList<ComplexProductionDetail> detailsProd = new BindingList<ComplexProductionDetail> ();

		public ComplexProduction ()
		{
			operationType = OperationType.ComplexProduction;
		}

		/// <summary>The materials; AddNewDetail adds to them.</summary>
		public BindingList<ComplexProductionDetail> DetailsMat => details;

		public BindingList<ComplexProductionDetail> DetailsProd => detailsProd;

		public override OperationDetail AddNewAdditionalGenericDetail ()
		{
			return detailsProd.AddNew ();
		}

		/// <summary>The products.</summary>
		public override IEnumerable<OperationDetail> AdditionalDetailsBase
		{
			get => detailsProd;
			set => detailsProd = new BindingList<ComplexProductionDetail> (value.Select (d => d as ComplexProductionDetail ?? CopyProduct (d)).ToList ());
		}

		private static ComplexProductionDetail CopyProduct (OperationDetail detail)
		{
			var product = new ComplexProductionDetail ();
			product.PopulateFrom (detail, true);
			return product;
		}

		public override void LoadDetails ()
		{
			details = LoadLines (MaterialType);
			detailsProd = LoadLines (ProductType);
		}

		/// <summary>The production of the number with its lines, or null.</summary>
		/// <summary>The complexproductions that the query lets through, without their lines.</summary>
		public static Warehouse.Data.Model.LazyListModel<ComplexProduction> GetAll (DataQuery query)
		{
			return GetAll<ComplexProduction> (OperationType.ComplexProduction, query);
		}

		public static ComplexProduction GetById (long id)
		{
			return LoadById<ComplexProduction> (id);
		}

		/// <summary>The productions that give the item, with their lines.</summary>
		public static ComplexProduction [] GetAllByProductId (long itemId)
		{
			return BusinessDomain.DataAccessProvider.ExecuteList<long> (
				"SELECT DISTINCT Acct FROM operations WHERE OperType = @type AND GoodID = @item ORDER BY Acct",
				new DbParam ("type", ProductType), new DbParam ("item", itemId))
				.Select (GetById).ToArray ();
		}

		/// <summary>Adds the recipe's materials and products, priced at the group; at the index, or at the end with -1.</summary>
		public void AddRecipe (ComplexRecipe recipe, PriceGroup priceGroup, int index)
		{
			AddLines (recipe.DetailsMat, details, recipe, priceGroup, index);
			AddLines (recipe.DetailsProd, detailsProd, recipe, priceGroup, index);
		}

		private static void AddLines (IEnumerable<ComplexRecipeDetail> from, BindingList<ComplexProductionDetail> to, ComplexRecipe recipe, PriceGroup priceGroup, int index)
		{
			int position = index < 0 || index > to.Count ? to.Count : index;
			foreach (ComplexRecipeDetail line in from) {
				var detail = new ComplexProductionDetail { SourceRecipe = recipe };
				if (!detail.ItemEvaluate (Item.Cache.GetById (line.ItemId), priceGroup))
					continue;
				detail.Quantity = line.Quantity;
				to.Insert (position++, detail);
			}
		}

		/// <summary>The products take the cost of the materials, shared by their quantities.</summary>
		public void RecalculatePrices ()
		{
			SpreadCost (details, detailsProd);
		}

		/// <summary>Each product takes the cost of the materials, shared by the products' quantities.</summary>
		internal static void SpreadCost (IEnumerable<OperationDetail> materials, IEnumerable<OperationDetail> products)
		{
			double cost = materials.Sum (d => d.Quantity * d.PriceIn);
			double produced = products.Sum (d => d.Quantity);
			if (produced <= 0)
				return;

			foreach (OperationDetail product in products) {
				product.PriceIn = Currency.Round (cost / produced, PriceType.Purchase);
				product.PriceInEvaluate ();
			}
		}

		/// <summary>Saves the materials and the products in one transaction; a new production gets its number.</summary>
		public override void Commit ()
		{
			CommitLines (MaterialType, -1, details, ProductType, 1, detailsProd);
		}
	}
}
