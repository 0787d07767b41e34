using System;
using System.IO.Compression;
using Newtonsoft.Json;
using Warehouse.Data;

namespace Warehouse.Data.Backup
{
    /// <summary>
    /// Names the kind of value a backup entry holds, so restore can rebuild it as the right type.
    /// </summary>
    public enum BackupValueType
    {
        String,
        Int64,
        Double,
        Decimal,
        Boolean,
        DateTime,
        Bytes,
        Guid,
        TimeSpan,
        // Other names of the types above, with the same value.
        Int = Int64,
        Real = Double,
    }
}
