/*
 * After deletes, runs one SQL statement taken from the string table against the provider, and logs
 * any failure instead of throwing it.
 */
using Warehouse.Business;
using Warehouse.Data;
using System;

internal sealed class PostDeleteDatabaseOptimizer : DataAccessExtender
{
  public override void OptimizeDatabaseAfterDelete()
  {
    try
    {
      Provider.ExecuteNonQuery(ResourceStrings.GetString(-936514407));
    }
    catch (Exception ex)
    {
      ErrorHandling.LogException(ex);
    }
  }
}
