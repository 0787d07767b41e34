/// <summary>
/// The translation keys of the driver texts; a key is looked up in the translations under its own name.
/// </summary>
internal static class TXT
{
    public const string KB_DRIVER_LicConTZFDMPLocalizedCPDesc = nameof (KB_DRIVER_LicConTZFDMPLocalizedCPDesc);
}
