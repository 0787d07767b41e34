/// <summary>The keys of the values an operation line keeps for the property editors' columns.</summary>
static class DefinedCommandArgumentKey
{
	/// <summary>The production date of the line's lot.</summary>
	public const string ProductionDate = "ProductionDate";
}
