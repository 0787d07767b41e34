/*
 * Keeps the no-UI process alive while ServerDomain reports any running servers.
 */
using Mono.Addins;
using Warehouse.Presentation;
using Warehouse.Server;

[Extension("/Warehouse/Presentation/NoUIKeepRunning")]
sealed class KeepRunningHandler : INoUIKeepRunningHandler
{
    public bool ShouldKeepRunning()
    {
        return ServerDomain.HasRunningServers;
    }
}
