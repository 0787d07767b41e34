using System;
using System.Collections.Generic;

namespace Warehouse.Sync.Common
{
    /// <summary>
    /// Handles a custom synchronization command.
    /// </summary>
    public interface ISyncCommandHandler
    {
        /// <summary>Name of the handled command.</summary>
        string CommandName { get; }

        /// <summary>Executes the command.</summary>
        string Execute(Dictionary<string, object> pars, Action<double> progressHandler);
    }
}
