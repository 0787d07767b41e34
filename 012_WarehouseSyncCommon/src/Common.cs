using System;
using Warehouse.Business;

namespace Warehouse.Sync.Common
{
    /// <summary>What a sync command tells of the program itself.</summary>
    public static class Common
    {
        /// <summary>The version of the running program.</summary>
        public static Version Version => BusinessDomain.ApplicationVersion;
    }
}
