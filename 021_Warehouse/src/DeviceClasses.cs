/// <summary>
/// The kinds of device that drivers list in place of a manufacturer beside their models.
/// </summary>
internal static class DeviceClasses
{
    public const string FiscalRegistrar = "Fiscal registrar";
    public const string ElectronicScale = "Electronic scale";
}
