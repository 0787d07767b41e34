/// <summary>
/// The SQL Server statements of the sync's change log: the table the tracked writes are logged
/// in (read back by tick count, the order they were made in).
/// </summary>
internal static class SyncSqlCreator
{
	public static string CreateSyncTable ()
	{
		return @"IF OBJECT_ID('change_log') IS NULL CREATE TABLE change_log (
  TickCount BIGINT IDENTITY(1,1) PRIMARY KEY, [Table] NVARCHAR(128) NOT NULL, ChangeType INT NOT NULL, IdValue NVARCHAR(64) NOT NULL)";
	}

	/// <summary>The procedure the tracked writes log a change through.</summary>
	public static string CreateSyncProcedures ()
	{
		return @"CREATE OR ALTER PROCEDURE sync_log_change @Table NVARCHAR(128), @ChangeType INT, @IdValue NVARCHAR(64)
AS INSERT INTO change_log ([Table], ChangeType, IdValue) VALUES (@Table, @ChangeType, @IdValue)";
	}
}
