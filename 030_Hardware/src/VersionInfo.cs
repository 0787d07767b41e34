/// <summary>
/// Holds the product version string that the assembly version attributes use.
/// </summary>
static class VersionInfo
{
    public const string PRODUCT_VERSION = "1.10.12.8";
}
