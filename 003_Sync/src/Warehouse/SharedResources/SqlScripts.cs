namespace Warehouse.SharedResources
{
	/// <summary>
	/// SQLite statements the sync adapter runs on a replica for the tables it makes after the first load
	/// (the same tables as in the shipped schema, kept when they are there already).
	/// </summary>
	internal static class SqlScripts
	{
		public const string CreateOperationPropertyTable = @"CREATE TABLE IF NOT EXISTS operationproperties (
  ID INTEGER PRIMARY KEY AUTOINCREMENT, OperType INT NULL, OperationNumber BIGINT NULL,
  PropertyKey VARCHAR(255) NOT NULL DEFAULT '', StringValue TEXT NULL, Status INT NOT NULL DEFAULT 0)";

		public const string CreateRsGeWaybillTable = @"CREATE TABLE IF NOT EXISTS rsge_waybills (
  ID INTEGER PRIMARY KEY AUTOINCREMENT, OperType INT NOT NULL, Acct BIGINT NOT NULL, LocationID BIGINT NOT NULL DEFAULT 0,
  State INT NOT NULL DEFAULT 0, Action INT NOT NULL DEFAULT 0, Attempts INT NOT NULL DEFAULT 0, NextAttempt DATETIME NULL,
  LockedBy VARCHAR(255) NOT NULL DEFAULT '', LockedUntil DATETIME NULL, WaybillID BIGINT NOT NULL DEFAULT 0,
  WaybillNumber VARCHAR(255) NOT NULL DEFAULT '', LastError TEXT NULL, CreatedAt DATETIME NULL, UpdatedAt DATETIME NULL)";
	}
}
