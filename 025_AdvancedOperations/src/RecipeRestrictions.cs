/// <summary>The restriction names (the main menu's items) the recipe printers check.</summary>
internal static class RecipeRestrictions
{
	public const string Print = "mnuOperProductionComplexRecipes";
}
