using Warehouse.Business.Operations;

namespace Warehouse.Business.Documents
{
	/// <summary>The protocol of a recipe: the materials it takes and the products it gives, at their purchase prices.</summary>
	public class RecipeProtocol : ProductionProtocol
	{
		public RecipeProtocol ()
		{
		}

		public RecipeProtocol (ComplexRecipe recipe)
		{
			Fill (recipe, recipe.DetailsMat, recipe.DetailsProd);
		}

		public override string Name => Translator.GetString ("Recipe Protocol");

		public override string FormName => "RecipeProtocol";
	}
}
