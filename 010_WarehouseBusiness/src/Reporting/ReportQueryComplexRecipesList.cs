/*
 * Sets up the recipes list report with a batch number range filter and find filters on recipe
 * number, product code and material code. It sorts by batch, complex and recipe number, then
 * distribution and item name. The built query goes to the data access provider's complex recipes
 * list report.
 */
using Warehouse.Data;
using Warehouse.Data.Model;

namespace Warehouse.Business.Reporting
{
	public class ReportQueryComplexRecipesList : ReportQueryBase
	{
		public ReportQueryComplexRecipesList()
		{
			AppendFilter(new FilterRange(true, true, DataFilterLabel.OperationNumber, DataColumn.Model.ProductionBatch.Number));
			// This is the only filter here created with constantVisibility set to false.
			AppendFilter(new FilterFind(false, true, DataFilterLabel.ProductionRecipes, DataColumn.Model.ProductionComplex.Number));
			AppendFilter(new FilterFind(true, true, DataFilterLabel.ProductionProduct, DataColumn.Model.Item.Code));
			AppendFilter(new FilterFind(true, true, DataFilterLabel.ProductionMat, DataColumn.Model.Item.Code));
			AppendOrder(new Order(DataColumn.Model.ProductionBatch.Number, DataColumn.Model.ProductionComplex.Number, DataColumn.Model.ProductionRecipe.Number, DataColumn.Model.ProductionBatch.Distribution, DataColumn.Model.Item.Name));
			Name = Translator.GetString("Recipes List Report");
		}

		public override DataQueryResult ExecuteReport(DataQuery dataQuery)
		{
			return BusinessDomain.DataAccessProvider.ReportComplexRecipesList(dataQuery);
		}
	}
}
