using System;
using System.Linq;

using Warehouse.Data;

/// <summary>
/// What a database copy takes (DatabaseCloner): the kinds of data chosen, the target database's
/// name, the operations' date span and how the copy is made; the cloner keeps the providers it
/// opened on it. With no dates set every operation is taken.
/// </summary>
internal sealed class SyncOptions
{
	EntityKind [] selectedTables = new EntityKind [0];
	string serverName;
	string databaseName;
	bool isFullSync;
	bool isIncremental;
	DateTime fromDate = DateTime.MinValue;
	DateTime toDate = DateTime.MaxValue;
	DataProvider sourceProvider;
	DataProvider targetProvider;

	/// <summary>Every kind of data there is.</summary>
	public static EntityKind [] GetAllTables () => Enum.GetValues (typeof (EntityKind)).Cast<EntityKind> ().ToArray ();

	public EntityKind [] GetSelectedTables () => selectedTables;
	public void SetSelectedTables (EntityKind [] value) => selectedTables = value ?? new EntityKind [0];

	/// <summary>The name of the database the copy goes to.</summary>
	public string GetServerName () => serverName;
	public void SetServerName (string value) => serverName = value;

	/// <summary>The temporary database a full sync copies into before the databases swap names.</summary>
	public string GetDatabaseName () => databaseName;
	public void SetDatabaseName (string value) => databaseName = value;

	/// <summary>Whether the current database is archived under the copy's name and the copy takes its place.</summary>
	public bool GetIsFullSync () => isFullSync;
	public void SetIsFullSync (bool value) => isFullSync = value;

	public bool GetIsIncremental () => isIncremental;
	public void SetIsIncremental (bool value) => isIncremental = value;

	public DateTime GetFromDate () => fromDate;
	public void SetFromDate (DateTime value) => fromDate = value;

	public DateTime GetToDate () => toDate;
	public void SetToDate (DateTime value) => toDate = value;

	public DataProvider GetSourceProvider () => sourceProvider;
	public void SetSourceProvider (DataProvider value) => sourceProvider = value;

	public DataProvider GetTargetProvider () => targetProvider;
	public void SetTargetProvider (DataProvider value) => targetProvider = value;
}
