/*
 * Add-in extension whose Launch passes true, true to ClientSessionHelper.TryManagerOperation.
 */
using Mono.Addins;
using Warehouse.Licensing;

[Extension("/Warehouse/Licensing/LicenseInstaller")]
internal sealed class LicenseInstaller : ILicenseInstaller {
    public bool Launch() => ClientSessionHelper.TryManagerOperation(true, true);
}
